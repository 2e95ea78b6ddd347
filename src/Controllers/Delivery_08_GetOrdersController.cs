/*
 * Handles a POST that sends a token to the Delivery_08_GetOrders stored procedure and returns the
 * orders it reports as JSON. WS_GetOrders opens its own connection and reads status columns plus
 * an Orden column holding JSON text. It patches zero placeholders in that text, parses it into a
 * JArray and returns it with the status in a ResponseMenu. Any exception is reported in the same
 * shape with Activo 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;


namespace APIDelivery.Controllers
{
    public class Delivery_08_GetOrdersController : ApiController
    {

        #region <Conexion a BD>

        public System.Data.SqlClient.SqlConnection cnn;

        /// <summary>
        /// Read from configuration when the controller is constructed. It feeds OpenCon, while the
        /// action reads the same entry through CadenaConnectionBD.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
        /// <summary>
        /// Replaces cnn with a newly opened connection, and CloseCon is the matching call that
        /// releases it.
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
        #endregion

        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_00_GetOrderController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.ResponseMenu> WS_GetOrders([FromBody] RequestPGO request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.ResponseMenu response = new APIDelivery.Models.ResponseMenu();

            JArray jsonArrayx = new JArray();
            string result = "";
            string result2 = "";
            string result3 = "";
            string result4 = "";
            string result5 = "";

            try
            {
                connection.Open();
                Command.CommandText = "Delivery_08_GetOrders";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                Command.Parameters.Add(new SqlParameter("@Token", System.Data.SqlDbType.VarChar)).Value = request.token;
                using (SqlDataReader reader = Command.ExecuteReader())
                {
                    // Each row overwrites the status and data fields, so with several rows the
                    // last one decides the response.
                    while (reader.Read())
                    {
                        response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                        response.Message = Convert.ToString(reader["Message"]);
                        response.Activo = Convert.ToInt32(reader["Activo"]);
                        result = Convert.ToString(reader["Orden"]);

                        // The Orden JSON can hold 0 where a list or an object is expected. These
                        // replacements turn, for example, "paquetes":0 into "paquetes":[] and
                        // "repartidorAsignado":0 into "repartidorAsignado":null before parsing.
                        // Only those exact spellings, with no space after the colon, are matched.
                        result2 = result.Replace("\"paquetes\":0", "\"paquetes\":[]");
                        result3 = result2.Replace("\"complementos\":0", "\"complementos\":[]");
                        result4 = result3.Replace("\"productos_u\":0", "\"productos_u\":[]");
                        result5 = result4.Replace("\"repartidorAsignado\":0", "\"repartidorAsignado\":null");
                        dynamic obj = JsonConvert.DeserializeObject(result5);
                        // The parsed value has to be a JSON array. Any other shape makes this
                        // dynamic assignment throw, and the catch below reports it.
                        jsonArrayx = obj;
                        response.data = jsonArrayx;
                    }
                    connection.Close();
                }
                return Json(response);
            }
            catch (Exception s)
            {
                // ResponseCode receives the exception's HResult as decimal text instead of a
                // status from the procedure.
                response.ResponseCode = s.HResult.ToString();
                response.Message = s.Message;
                response.Activo = 0;
                return Json(response);
            }
            finally
            {
                // Runs after either return. Closing a connection that was already closed in the
                // try block is allowed.
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestPGO
        {
            public string token { get; set; }
        }
        #endregion
    }
}
