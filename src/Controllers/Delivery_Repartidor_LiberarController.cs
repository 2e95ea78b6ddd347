/*
 * Sends a token to the Delivery_Repartidor_Liberar stored procedure and returns the status row it
 * reports as a ResponseMenu. WS_Liberar opens and closes its own connection per request, separate
 * from the cnn field that OpenCon and CloseCon manage. Any exception becomes an Activo 0 response.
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
    public class Delivery_Repartidor_LiberarController : ApiController
    {

        public System.Data.SqlClient.SqlConnection cnn;

        /// <summary>
        /// Initialized from configuration when the controller is created. If the "Connection" entry
        /// is missing, ConnectionStrings returns null and construction fails before the action
        /// runs.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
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
        [System.Web.Http.Route("api/[Delivery_Repartidor_LiberarController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.ResponseMenu> WS_Liberar([FromBody] RequestDRL request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.ResponseMenu response = new APIDelivery.Models.ResponseMenu();
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_Repartidor_Liberar";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                // Only the token is sent, and this action never fills the data field of the
                // response.
                Command.Parameters.Add(new SqlParameter("@TOKEN", System.Data.SqlDbType.VarChar)).Value = request.token;
                using (SqlDataReader reader = Command.ExecuteReader())
                {
                    // Activo is read with Convert.ToInt32, so a NULL in that column throws
                    // InvalidCastException and the catch reports it.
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
                // The error response mirrors the success shape, so clients tell outcomes apart by
                // Activo, which is 0 here.
                response.ResponseCode = s.HResult.ToString();
                response.Message = s.Message;
                response.Activo = 0;
                return Json(response);
            }
            finally
            {
                // Closing again after the using block is allowed. This line also covers the path
                // where opening or executing throws.
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestDRL
        {
            public string token { get; set; }
        }
        #endregion
    }
}
