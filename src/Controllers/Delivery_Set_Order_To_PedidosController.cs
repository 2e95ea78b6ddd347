/*
 * Sends a delivery order id to the Delivery_Set_Order_To_Pedidos stored procedure and confirms
 * with a fixed message when the procedure returns a row. A connection is opened per request and
 * closed in finally. Exceptions become an Activo 0 Response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_Set_Order_To_PedidosController : ApiController
    {
        private string CadenaConnectionBD()
        {
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connectionString;
        }


        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_Set_Order_To_PedidosController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.Response> WS_Set_OTP([FromBody] RequestSPTP request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.Response response = new APIDelivery.Models.Response();
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_Set_Order_To_Pedidos";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                // The request's id_orden is bound to @id_orden_delivery as an int, and a missing
                // value binds as 0.
                Command.Parameters.Add(new SqlParameter("@id_orden_delivery", System.Data.SqlDbType.Int)).Value = request.id_orden;
                SqlDataReader reader = Command.ExecuteReader();
                // The row's values are not read. Any first row gives "En proceso" without the
                // trailing space used by the call-center endpoint, and no row leaves the fields
                // unset.
                if (reader.Read())
                {
                    response.ResponseCode = "En proceso";
                    response.Message = "Su orden fue enviada";
                    response.Activo = 1;
                }
                return Json(response);
            }
            catch (Exception ee)

            {
                // All exception types land here and are reported the same way, with HResult as the
                // code.
                if (ee is SqlException || ee is NullReferenceException || ee is Exception)
                {
                    response.ResponseCode = ee.HResult.ToString();
                    response.Message = ee.Message;
                    response.Activo = 0;
                }
                return Json(response);
            }
            finally
            {
                // Runs on both return paths so the connection is released after an error too.
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestSPTP
        {
            public int id_orden { get; set; }
        }
        #endregion
    }
}
