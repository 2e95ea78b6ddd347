/*
 * Passes a token and an order id to the Delivery_Repartidor_Asignacion_Orden stored procedure and
 * returns the ResponseCode, Message and Activo it reports. The action opens and closes its own
 * connection per call. OpenCon and CloseCon manage the separate cnn field with the same connection
 * string. Exceptions are reported through the same ResponseMenu with Activo 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_Repartidor_Asignacion_OrdenController : ApiController
    {

        public System.Data.SqlClient.SqlConnection cnn;

        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
        /// <summary>
        /// Each call replaces cnn with a newly opened connection. CloseCon closes whichever one cnn
        /// holds at that time.
        /// </summary>
        public void OpenCon()
        {
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }


        /// cerrar conexion 
        public void CloseCon()
        {
            if (cnn != null)
                cnn.Close();
        }

        /// obtencion de cadena de conexion 
        private string CadenaConnectionBD()
        {
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connectionString;
        }



        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_Repartidor_Asignacion_OrdenController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.ResponseMenu> WS_Asignacion_Orden([FromBody] RequestDRAO request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.ResponseMenu response = new APIDelivery.Models.ResponseMenu();
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_Repartidor_Asignacion_Orden";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                Command.Parameters.Add(new SqlParameter("@TOKEN", System.Data.SqlDbType.VarChar)).Value = request.token;
                // id_orden binds as an int, so a body without it sends 0.
                Command.Parameters.Add(new SqlParameter("@id_orden", System.Data.SqlDbType.Int)).Value = request.id_orden;
                using (SqlDataReader reader = Command.ExecuteReader())
                {
                    // Every row rewrites the three status fields, so the last row wins. With no
                    // rows they keep their initial values.
                    while (reader.Read())
                    {
                        response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                        response.Message = Convert.ToString(reader["Message"]);
                        response.Activo = Convert.ToInt32(reader["Activo"]);
                    }
                    connection.Close();
                }
                return Json(response);
            }
            catch (Exception s)
            {
                // ResponseCode receives the HResult as decimal text instead of a status from the
                // procedure.
                response.ResponseCode = s.HResult.ToString();
                response.Message = s.Message;
                response.Activo = 0;
                return Json(response);
            }
            finally
            {
                // Also runs after the close inside the using block, and a second Close is allowed.
                // This covers the path where ExecuteReader throws.
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestDRAO
        {
            public string token { get; set; }
            public int id_orden { get; set; }
        }
        #endregion
    }
}
