/*
 * Exposes a POST endpoint that sends a token and a colonia id to the Delivery_33_Eliminar_Zonas
 * stored procedure. The procedure's first result row supplies ResponseCode, Message and Activo for
 * a plain Response. Any exception becomes an error response with Activo 0, and the connection is
 * closed in finally.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.Web.Script.Serialization;
using APIDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_33_Eliminar_ZonasController : ApiController
    {
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
        public SqlConnection cnn;

        //url de conexion desde el WEBCONFIG
        private string CadenaConnectionBD()
        {
            string strConexion = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return strConexion;
        }

        [HttpPost]
        [Route("api/[Delivery_33_Eliminar_ZonasController]/Find")] 
        public System.Web.Http.Results.JsonResult<Response> Eliminar_Zona([FromBody] Request33 request)
        {            
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            SqlCommand command = new SqlCommand();           
            Response response = new Response();
            try
            {
                cnn.Open();
                command.CommandText = "Delivery_33_Eliminar_Zonas";
                command.Connection = cnn;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;

                command.Parameters.Add(@"@TOKEN", SqlDbType.VarChar).Value = request.token;
                // id_colonia defaults to 0 when the body omits it, so the procedure still runs
                // with id 0.
                command.Parameters.Add(@"@IDC", SqlDbType.Int).Value = request.id_colonia;

                SqlDataReader reader = command.ExecuteReader();

                // Only the first row is read; if the procedure returns none, the response goes
                // back as newly constructed.
                if (reader.Read())
                {
                    response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    response.Message = Convert.ToString(reader["Message"]);
                    response.Activo = Convert.ToInt32(reader["Activo"]);
                }

                return Json(response);
            }
            catch (Exception tle)
            {
                if (tle is SqlException || tle is NullReferenceException || tle is Exception)
                {
                    // HResult becomes the response code, so a database error reports a numeric
                    // code instead of one set by the procedure.
                    response.ResponseCode = tle.HResult.ToString();
                    response.Message = tle.Message;
                    response.Activo = 0;
                }
                return Json(response);
            }
            finally
            {
                // Closes the connection whether the action returned normally or from the catch
                // block.
                cnn.Close();
            }
        }

        public class Request33
        {
            public string token { get; set; }
            public int id_colonia { get; set; }                                	          
        }
    }
}
