/*
 * Returns neighbourhood data for a token from the Delivery_colonias_prueba stored procedure,
 * passing the request's @Switch flag through. Get_Colonias reads each result row in one of two
 * shapes. A row with several columns carries only status. A single-column row carries a JSON array
 * of zones whose nested colonias and location values are themselves parsed from text. The colonias
 * of all zones are gathered into one JArray sent as data, and any exception becomes an Activo 0
 * response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_Colonias_PruebasController : ApiController
    {

        #region <Conexion a BD>

        public System.Data.SqlClient.SqlConnection cnn;

        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        private string CadenaConnectionBD()
        {
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connectionString;
        }

        #endregion

        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_Colonias_PruebasController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.ResponseMenu> Get_Colonias([FromBody] RequestCP request)
        {

            var connection = new SqlConnection(CadenaConnectionBD());
            JArray jsonArray = new JArray();
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.ResponseMenu ResponseColonias = new APIDelivery.Models.ResponseMenu();
            string result3 = "";
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_colonias_prueba";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                Command.Parameters.Add(new SqlParameter("@TOKEN", System.Data.SqlDbType.VarChar)).Value = request.token;
                // The boolean from the body goes out as a SQL bit, and a body without swiitch
                // sends false.
                Command.Parameters.Add(new SqlParameter("@Switch", System.Data.SqlDbType.Bit)).Value = request.swiitch;
                using (SqlDataReader reader = Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The column count tells the two row shapes apart. More than one column
                        // means ResponseCode, Message and Activo columns; exactly one means the
                        // zonas column.
                        if (reader.FieldCount > 1)
                        {
                            ResponseColonias.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                            ResponseColonias.Message = Convert.ToString(reader["Message"]);
                            ResponseColonias.Activo = Convert.ToInt32(reader["Activo"]);
                        }
                        else
                        {
                            result3 = Convert.ToString(reader["zonas"]);
                            dynamic objArr = JsonConvert.DeserializeObject(result3);
                            JArray jsonarrz = new JArray();
                            jsonarrz = objArr;
                            // Each zone overwrites the status fields, so the last zone's
                            // ResponseCode, Message and Activo are what the caller gets.
                            for (var i = 0; i < jsonarrz.Count; i++)
                            {
                                ResponseColonias.ResponseCode = Convert.ToString(jsonarrz[i]["ResponseCode"]);
                                ResponseColonias.Message = Convert.ToString(jsonarrz[i]["Message"]);
                                ResponseColonias.Activo = Convert.ToInt32(jsonarrz[i]["Activo"]);
                                JArray ObjLoops1 = new JArray();
                                // colonias may be stored either as JSON text or as an array.
                                // Converting the token to a string and parsing it again yields an
                                // array in both cases. A missing colonias key makes this line
                                // throw.
                                dynamic objArr22 = JsonConvert.DeserializeObject(jsonarrz[i]["colonias"].ToString());
                                ObjLoops1 = objArr22;
                                for (var h = 0; h < ObjLoops1.Count; h++)
                                {
                                    JArray ObjLoops2 = new JArray();
                                    dynamic objArr33 = JsonConvert.DeserializeObject(ObjLoops1[h]["location"].ToString());
                                    ObjLoops2 = objArr33;
                                    // Each location is parsed the same way and put back as an
                                    // array, so the client receives nested JSON rather than a
                                    // quoted string.
                                    ObjLoops1[h]["location"] = ObjLoops2;
                                }
                                // Merge with default settings appends. With two zones of 3 and 2
                                // colonias, data ends up holding 5 items in zone order.
                                jsonArray.Merge(ObjLoops1);
                                ResponseColonias.data = jsonArray;
                            }

                        }
                    }
                    connection.Close();
                }
                return Json(ResponseColonias);
            }
            catch (Exception ee)
            {
                // ee is never null inside a catch, so this test holds for every failure and all
                // are reported alike.
                if (ee is SqlException || ee is NullReferenceException || ee != null)
                {
                    ResponseColonias.ResponseCode = ee.HResult.ToString();
                    ResponseColonias.Message = ee.Message;
                    ResponseColonias.Activo = 0;
                }
                return Json(ResponseColonias);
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
        public class RequestCP
        {
            public string token { get; set; }
            public Boolean swiitch { get; set; }
        }
        #endregion
    }
}
