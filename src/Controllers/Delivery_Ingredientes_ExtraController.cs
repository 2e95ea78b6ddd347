/*
 * Returns the extra ingredients for a branch by calling the Delivery_Ingredientes_Extra stored
 * procedure with the SUC code and parsing its complementos column into a JSON array. The procedure
 * also supplies ResponseCode, Message and Activo, which are copied into the response as they are.
 * Before parsing, the column text is patched so that a producto value of 0 becomes an empty array.
 * The connection is opened on each call and closed in finally; any error becomes Activo 0 with an
 * empty data array.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.Script.Serialization;
using APIDelivery.Models;
using System.Net;
using Newtonsoft.Json;
using static System.Net.WebRequestMethods;

namespace APIDelivery.Controllers
{
    public class Delivery_Ingredientes_ExtraController : ApiController
    {
        /// <summary>
        /// Connection slot used only by OpenCon and CloseCon; the action below creates its own
        /// connection.
        /// </summary>
        public SqlConnection cnn;

        /// <summary>
        /// Read at construction; a missing Connection entry makes construction fail with
        /// NullReferenceException.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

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

        //method Cadena de Conexion
        private string CadenaConnectionBD()
        {
            string cn = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return cn;
        }

        public class RequestIE
        {
            public string SUC { get; set; }
        }

        [HttpPost, Route("api/[Delivery_Ingredientes_ExtraController]/Find")]
        public JsonResult<ResponseMenu> WS_Ingredientes_Extra([FromBody] RequestIE request)
        {

            SqlConnection connection = new SqlConnection(CadenaConnectionBD());
            //Declaramos el SqlCommand
            SqlCommand command = new SqlCommand();
            //declaramos  el objeto de respose
            ResponseMenu response = new ResponseMenu();


            //AGREGAMOS LAS VARIABLES
            string data = "";
            string dataal = "";


            try
            {
                //Abrimos la conexión
                connection.Open();

                //Creamos el comand 
                command.CommandText = "Delivery_Ingredientes_Extra";
                command.Connection = connection;            //conectamos la conexion
                command.CommandType = CommandType.StoredProcedure;            //Ponemos la propiedad
                command.CommandTimeout = 600;       //600 Segundos Equivalen 10 minutos.

                command.Parameters.Add(new SqlParameter("@SUC", SqlDbType.VarChar)).Value = request.SUC;


                // The using block disposes the reader when the return leaves it, so the reader is
                // closed before finally closes the connection.
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Each row overwrites every response field, so with several rows the last one
                    // wins; with no rows the response is returned without these fields being set
                    // here.
                    while (reader.Read())
                    {

                        response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                        response.Message = Convert.ToString(reader["Message"]);
                        response.Activo = Convert.ToInt32(reader["Activo"]);

                        data = Convert.ToString(reader["complementos"]);

                        // Only the exact text "producto":0, with no spaces, is replaced; for
                        // example, {"id":1,"producto":0} becomes {"id":1,"producto":[]}.
                        dataal = data.Replace("\"producto\":0", "\"producto\":[]");

                        var deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject(dataal);
                        // The cast requires the column to hold a JSON array; an object or scalar
                        // throws InvalidCastException, which is reported through the catch.
                        Newtonsoft.Json.Linq.JArray json1 = (Newtonsoft.Json.Linq.JArray)deserializedData;

                        response.data = json1;

                    }

                    // finally closes the connection again; closing an already closed SqlConnection
                    // has no effect.
                    connection.Close();

                    return Json(response);
                }// Fin del USING

            }
            catch (Exception e)
            {
                response.ResponseCode = Convert.ToString(e.HResult);
                response.Message = e.Message;
                response.Activo = 0;
                response.data = new Newtonsoft.Json.Linq.JArray();

                return Json(response);


            }
            finally
            {
                //nos aseguramos que cerramos el reader y la conexión
                connection.Close();
            }






        }
    }
}
