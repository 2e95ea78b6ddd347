/*
 * Cancels an order by id through the Delivery_Cancelacion_CC_Callero stored procedure and reports
 * the outcome as a Response. One connection is opened per call and closed in finally. A returned
 * row means success, and exceptions become an Activo 0 response.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_Cancelacion_CC_ZPController : ApiController
    {
        private string CadenaConnectionBD()
        {
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connectionString;
        }


        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_Cancelacion_CC_ZPController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.Response> WS_Cancelacion_CC_ZP([FromBody] RequestCCZP request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.Response response = new APIDelivery.Models.Response();
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_Cancelacion_CC_Callero";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                // id_pedido is an int, so a body without it binds to 0 and that value is sent. If
                // the body is missing altogether, request is null, this line throws and the catch
                // reports it.
                Command.Parameters.Add(new SqlParameter("@id_pedido", System.Data.SqlDbType.Int)).Value = request.id_pedido;
                SqlDataReader reader = Command.ExecuteReader();
                // The row's contents are ignored, and its presence alone yields "OK" / "Orden
                // Cancelada" with Activo 1. An empty result leaves those fields unset.
                if (reader.Read())
                {
                    response.ResponseCode = "OK";
                    response.Message = "Orden Cancelada";
                    response.Activo = 1;
                }
                return Json(response);
            }
            catch (Exception ee)

            {
                if (ee is SqlException || ee is NullReferenceException || ee is Exception)
                {
                    // HResult and Message of whatever was thrown, such as a SqlException from the
                    // procedure, are copied into the response.
                    response.ResponseCode = ee.HResult.ToString();
                    response.Message = ee.Message;
                    response.Activo = 0;
                }
                return Json(response);
            }
            finally
            {
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestCCZP
        {
            public int id_pedido { get; set; }
        }
        #endregion
    }
}
