/*
 * Exposes a POST endpoint that runs the Delivery_32_Get_Ingredientes stored procedure for a token
 * and returns its status fields and an ingredient list as JSON. Rows with several columns hold
 * status fields directly, while single-column rows hold an Ingredientes JSON array whose items
 * carry their own status fields and a data list. The action parses those layers into the response
 * and turns any exception into an error response with an empty data array.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web.Http;
using APIDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_32_Get_IngredientesController : ApiController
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
        [Route("api/[Delivery_32_Get_IngredientesController]/Find")] 
        public System.Web.Http.Results.JsonResult<ResponseMenu> WS_Ingredients([FromBody] RequestIngredientes request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            SqlCommand command = new SqlCommand();
            ResponseMenu responseOption = new ResponseMenu();
            string Ingredientes = "";
            try
            {
                cnn.Open();
                command.CommandText = "Delivery_32_Get_Ingredientes";
                command.Connection = cnn;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;
              
                // This procedure takes the token as @TKN, not @TOKEN as the other delivery
                // endpoints here do.
                command.Parameters.Add(@"@TKN", SqlDbType.VarChar).Value = request.token;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A status row is told apart from a data row by having more than one
                        // column.
                        if (reader.FieldCount > 1)
                        {
                            responseOption.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                            responseOption.Message = Convert.ToString(reader["Message"]);
                            responseOption.Activo = Convert.ToInt32(reader["Activo"]);
                        }
                        else
                        {
                            Ingredientes = Convert.ToString(reader["Ingredientes"]);
                            Object varItemModifiers = JsonConvert.DeserializeObject(Ingredientes);
                            JArray jsonVarItemModifiers = JArray.FromObject(varItemModifiers);
                            
                            // Each item overwrites the status fields and data, so with several
                            // items only the last one's values remain; e.g. items with 4 and 2
                            // ingredients leave data with the 2.
                            for (int i = 0; i < jsonVarItemModifiers.Count; i++)
                            {
                                
                                    responseOption.ResponseCode = Convert.ToString(jsonVarItemModifiers[i]["ResponseCode"]);
                                    responseOption.Message = Convert.ToString(jsonVarItemModifiers[i]["Message"]);
                                    responseOption.Activo = Convert.ToInt32(jsonVarItemModifiers[i]["Activo"]);

                                    JArray jsonItemModifiers = new JArray();
                                    // Calling ToString and parsing again accepts data either as a
                                    // nested array or as a string holding JSON text; if it is
                                    // neither, FromObject throws and the catch block runs.
                                    Object itemModifiers = JsonConvert.DeserializeObject(jsonVarItemModifiers[i]["data"].ToString());
                                    jsonItemModifiers = JArray.FromObject(itemModifiers);                           

                                
                                responseOption.data = jsonItemModifiers;
                            }
                        }
                    }

                    cnn.Close();
                }

                return Json(responseOption);
            }
            catch (Exception ex)
            {
                responseOption.ResponseCode = ex.HResult.ToString();
                responseOption.Message = ex.Message;
                responseOption.Activo = 0;
                // Resetting data drops any ingredients parsed before the failure, so an error
                // response carries no partial results.
                responseOption.data = new JArray();
                return Json(responseOption);
            }
            finally 
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// Bound from the POST body; token is the only input.
        /// </summary>
        public class RequestIngredientes
        {
            public string token { get; set; }
        }
    }
}
