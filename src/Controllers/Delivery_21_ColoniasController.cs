/*
 * Exposes a POST endpoint that runs the Delivery_colonias_prueba stored procedure with a token and
 * a bit switch, and returns the colonias it describes as one flat JSON array. Rows with several
 * columns carry only status fields; single-column rows carry a zonas JSON array, each zone holding
 * status fields and a colonias list whose location values are themselves JSON. The action parses
 * those nested layers, collects every colonia from every zone into one array, and maps any
 * exception to an error response.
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
    public class Delivery_21_ColoniasController : ApiController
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
        [Route("api/[Delivery_21_Colonias_Controller]/Find")]
        public System.Web.Http.Results.JsonResult<ResponseMenu> Get_Colonias([FromBody] Request21 request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JArray colonias = new JArray();
            SqlCommand command = new SqlCommand();
            ResponseMenu responseOption = new ResponseMenu();
            string descripcionCategory = "";

            try
            {
                cnn.Open();
                command.CommandText = "Delivery_colonias_prueba";
                command.Connection = cnn;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;

                command.Parameters.Add(@"@TOKEN", SqlDbType.VarChar).Value = request.token;
                // The bool swiitch maps to @Switch as a bit, true to 1 and false to 0.
                command.Parameters.Add(@"@Switch", SqlDbType.Bit).Value = request.swiitch;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column count tells the two row shapes apart: status rows have more than
                        // one column, data rows only the zonas column.
                        if (reader.FieldCount > 1)
                        {
                            responseOption.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                            responseOption.Message = Convert.ToString(reader["Message"]);
                            responseOption.Activo = Convert.ToInt32(reader["Activo"]);
                        }
                        else
                        {
                            descripcionCategory = Convert.ToString(reader["zonas"]);
                            Object varcat = JsonConvert.DeserializeObject(descripcionCategory);
                            JArray jsoncat = JArray.FromObject(varcat);

                            // Status fields are overwritten per zone, so the response ends with
                            // the last zone's ResponseCode, Message and Activo.
                            for (int i = 0; i < jsoncat.Count; i++)
                            {
                                
                                    responseOption.ResponseCode = Convert.ToString(jsoncat[i]["ResponseCode"]);
                                    responseOption.Message = Convert.ToString(jsoncat[i]["Message"]);
                                    responseOption.Activo = Convert.ToInt32(jsoncat[i]["Activo"]);
                                    
                                    JArray valores = new JArray();
                                    // Calling ToString and parsing again accepts colonias either
                                    // as a nested array or as a string holding JSON text; both
                                    // yield the same JArray.
                                    Object vardet = JsonConvert.DeserializeObject(jsoncat[i]["colonias"].ToString());
                                    valores = JArray.FromObject(vardet);
                                    
                                    for (int j = 0; j < valores.Count; j++)
                                    {
                                        JArray valores2 = new JArray();
                                        // Each colonia's location is replaced in place with its
                                        // parsed array, so clients receive structured JSON instead
                                        // of text.
                                        Object vardet2 = JsonConvert.DeserializeObject(valores[j]["location"].ToString());
                                        valores2 = JArray.FromObject(vardet2);
                                        valores[j]["location"] = valores2;
                                    }
                                    // Merge appends to colonias, so results accumulate across
                                    // zones and rows; e.g. zones with 2 and 3 colonias give data 5
                                    // entries.
                                    colonias.Merge(valores);
                                    responseOption.data = colonias;                            
                            }
                        }
                    }
                    cnn.Close();
                }
                return Json(responseOption);
            }
            catch (Exception tle)
            {
                if (tle is SqlException || tle is NullReferenceException || tle is Exception)
                {
                    // data is not reset here, so colonias merged before the failure can still be
                    // returned alongside the error code.
                    responseOption.ResponseCode = tle.HResult.ToString();
                    responseOption.Message = tle.Message;
                    responseOption.Activo = 0;
                }
                return Json(responseOption);
            }
            finally
            {
                cnn.Close();
            }
        }
        public class Request21
        {
            public string token { get; set; }
            public bool swiitch { get; set; }            
        }
    }
}
