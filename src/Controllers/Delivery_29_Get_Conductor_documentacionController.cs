/*
 * Fetches driver documentation for a token from the Delivery_29_Get_Conductor_documentacion stored
 * procedure. The procedure can answer in two row shapes: a multi-column status row, or a single
 * column holding a JSON array as text. For the second shape the JSON is parsed, and each element
 * supplies the status fields plus a nested "data" value, which is parsed again into a JArray for
 * the ResponseMenu's data. The last row and last element processed decide the result. Errors
 * become a ResponseMenu with the exception's HResult and message.
 */
using APIDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;

namespace APIDelivery.Controllers
{
    public class Delivery_29_Get_Conductor_documentacionController : ApiController
    {
        /// <summary>
        /// From the "Connection" config entry; the action reads the same entry through
        /// CadenaConnectionBD instead.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public SqlConnection cnn;

        private string CadenaConnectionBD()
        {
            string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return ConnectionString;
        }


        [System.Web.Http.Route("api/[Delivery_29_Get_Conductor_documentacionController]/Find")]
        [System.Web.Http.HttpPost]
        public JsonResult<ResponseMenu> Get_Documentacion([FromBody] Request29 request)
        {
            SqlConnection cnDB = new SqlConnection(CadenaConnectionBD());


            SqlCommand cmd = new SqlCommand();
            ResponseMenu response = new ResponseMenu();
            
            

            try
            {
                cnDB.Open();
                cmd.CommandText = "Delivery_29_Get_Conductor_documentacion";
                cmd.Connection = cnDB;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                // The parameter here is named @TKN, not @TOKEN as in the sibling endpoints.
                cmd.Parameters.Add(new SqlParameter("@TKN", SqlDbType.VarChar)).Value = request.token;



                string documentacion = "";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The column count selects the shape: more than one column means a plain
                        // status row, exactly one means the documentacion JSON column.
                        if (reader.FieldCount > 1)
                        {
                            response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                            response.Message = Convert.ToString(reader["Message"]);
                            response.Activo = Convert.ToInt32(reader["Activo"]);
                        }
                        else
                        {
                            documentacion = Convert.ToString(reader["documentacion"]);

                            // Parsed as dynamic; assigning the result to a JArray throws at run
                            // time if the top-level JSON is an object rather than an array, and
                            // the catch reports it.
                            dynamic array = JsonConvert.DeserializeObject(documentacion);

                            JArray array64 = new JArray();

                            array64 = array;
                            
                            // Each element overwrites the status fields and data, so for elements
                            // A then B the response carries B's ResponseCode and B's parsed data.
                            for (int i = 0; i < array64.Count; i++)
                            {
                                response.ResponseCode = Convert.ToString(array64[i]["ResponseCode"]);
                                response.Message = Convert.ToString(array64[i]["Message"]);
                                response.Activo = Convert.ToInt32(array64[i]["Activo"]);

                                JArray array64Image = new JArray();

                                // ToString gives parseable text whether "data" holds JSON inside a
                                // string or an embedded array; a missing "data" key yields null
                                // here and throws NullReferenceException.
                                dynamic arrayImage = JsonConvert.DeserializeObject(
                                    array64[i]["data"].ToString()
                                    );

                                array64Image = arrayImage;

                                response.data = array64Image;

                            }

                        }



                    }

                    // The connection is closed again in finally; a second Close on a SqlConnection
                    // has no effect.
                    cnDB.Close();
                }
                return Json(response);
            }
            catch (Exception e)
            {
                if (e is SqlException ||
                    e is NullReferenceException ||
                    e is Exception)
                {
                    // Every exception lands here, leaving data as it was when the error occurred.
                    response.ResponseCode = e.HResult.ToString();
                    response.Message = e.Message;
                    response.Activo = 0;
                }

                return Json(response);
            }
            finally
            {
                cnDB.Close();
            }

        }

        public class Request29
        {
            public string token { get; set; }

            
        }
    }
}
