/*
 * Exposes a POST endpoint that runs the Delivery_19_getCompaniesData stored procedure with a
 * token, a mode and two coordinates, and returns its status fields plus a parsed menu as JSON. The
 * action opens its own connection, copies each result row into one ResponseMenu, and turns the
 * Menu column's JSON text into a JArray. The connection is closed in finally, and any exception
 * becomes an error response instead of propagating.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web.Http;
using System.Web.Script.Serialization;
using APIDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_19_getCompaniesDataController : ApiController
    {
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
        public SqlConnection cnn;

        public void OpenCon()
        {
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }
        public void CloseCon()
        {
            if (cnn != null)
                cnn.Close();
        }
        //url de conexion desde el WEBCONFIG
        private string CadenaConnectionBD()
        {
            string strConexion = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return strConexion;
        }

        [HttpPost]
        [Route("api/[Delivery_19_getCompaniesDataController]/Find")] 
        public System.Web.Http.Results.JsonResult<ResponseMenu> WS_getCompaniesData([FromBody] Request19 request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            SqlCommand command = new SqlCommand();
            ResponseMenu responseOption = new ResponseMenu();
            string consulta = "";
            string menujson = "";
            try
            {
                cnn.Open();
                command.CommandText = "Delivery_19_getCompaniesData";
                command.Connection = cnn;
                command.CommandType = CommandType.StoredProcedure;
                // 600 seconds, so a slow procedure gets ten minutes before the call times out.
                command.CommandTimeout = 600;
              
                command.Parameters.Add(@"@TOKEN", SqlDbType.VarChar).Value = request.token;
                command.Parameters.Add(@"@Modo", SqlDbType.Int).Value = request.modo;
                command.Parameters.Add(@"@lat_usuario", SqlDbType.Float).Value = request.lat_susario;
                command.Parameters.Add(@"@long_usuario", SqlDbType.Float).Value = request.long_usuario;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Each row overwrites every field, so with several rows only the last one is
                    // returned; with no rows the response stays as newly constructed.
                    while (reader.Read())
                    {
                        responseOption.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                        responseOption.Message = Convert.ToString(reader["Message"]);
                        responseOption.Activo = Convert.ToInt32(reader["Activo"]);
                        menujson = Convert.ToString(reader["Menu"]);
                        // Turns a zero placeholder into an empty array, e.g. {"producto":0}
                        // becomes {"producto":[]}, so clients get a list for that key instead of a
                        // number. The match is on exact text, so "producto": 0 with a space is
                        // left unchanged.
                        consulta = menujson.Replace("\"producto\":0", "\"producto\":[]");
                        Object varcatmenu = JsonConvert.DeserializeObject(consulta);
                        
                        // The Menu text must parse to a JSON array; an object or other value makes
                        // FromObject throw, and the catch block reports it.
                        JArray jsoncatmenu = JArray.FromObject(varcatmenu);
                        responseOption.data = jsoncatmenu;
                    }

                    cnn.Close();
                }
                return Json(responseOption);
            }
            catch (Exception ex)
            {
                // The exception's HResult becomes the response code, Activo 0 marks failure, and
                // data is reset to an empty array so the shape matches a success.
                responseOption.ResponseCode = ex.HResult.ToString();
                responseOption.Message = ex.Message;
                responseOption.Activo = 0;
                responseOption.data = new JArray();
                return Json(responseOption);
            }
            finally 
            {
                cnn.Close();
            }
        }
        public class Request19
        {
            public string token { get; set; }
            public int modo { get; set; }
            public float lat_susario { get; set; }
            public float long_usuario { get; set; }
        }
    }
}
