/*
 * Sends a call-center order id with a latitude and longitude to the Delivery_CallCenter_To_Callero
 * stored procedure and answers with a fixed confirmation. The action opens a connection per
 * request, binds the three request values as parameters and treats any returned row as success.
 * Exceptions are turned into an error response with Activo 0.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_CallCenter_To_CalleroController : ApiController
    {
        private string CadenaConnectionBD()
        {
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connectionString;
        }


        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_CallCenter_To_CalleroController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.Response> WS_CallCenter_To_Callero([FromBody] RequestCCTC request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.Response response = new APIDelivery.Models.Response();
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_CallCenter_To_Callero";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                // id_orden from the request is bound to @id_pedido_cc. lat and lon travel as text,
                // not numbers, so their format is whatever the client sends.
                Command.Parameters.Add(new SqlParameter("@id_pedido_cc", System.Data.SqlDbType.Int)).Value = request.id_orden;
                Command.Parameters.Add(new SqlParameter("@lat_cc", System.Data.SqlDbType.NVarChar)).Value = request.lat;
                Command.Parameters.Add(new SqlParameter("@lon_cc", System.Data.SqlDbType.NVarChar)).Value = request.lon;
                SqlDataReader reader = Command.ExecuteReader();
                // Only the first row is checked and its columns are not read. Any row yields the
                // fixed "En proceso " message with its trailing space, while no row leaves the
                // response fields unset.
                if (reader.Read())
                {
                    response.ResponseCode = "En proceso ";
                    response.Message = "Su orden fue enviada";
                    response.Activo = 1;
                }
                return Json(response);
            }
            catch (Exception ee)

            {
                // Every caught exception satisfies this test, since each is an Exception, so all
                // failures are reported the same way.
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
                // Releases the connection on both the success and the error return paths.
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestCCTC
        {
            public int id_orden { get; set; }
            public string lat { get; set; }
            public string lon { get; set; }
        }
        #endregion
    }
}
