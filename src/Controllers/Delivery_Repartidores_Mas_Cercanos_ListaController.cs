/*
 * Lists the nearest delivery drivers for a given token by calling the
 * Delivery_Repartidores_MasCercanos stored procedure. The procedure's Repa column holds JSON text,
 * which is parsed into an array and returned as the data field. ResponseCode, Message and Activo
 * are fixed values here and are set only when a row arrives. Errors return the exception's HResult
 * and message with Activo 0.
 */
using System;
using System.Configuration;
using System.Data;
using APIDelivery.Models;
using System.Data.SqlClient;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Web.Http.Results;
using Newtonsoft.Json.Linq;



namespace APIDelivery.Controllers
{
    public class Delivery_Repartidores_Mas_Cercanos_ListaController : ApiController
    {

        /// <summary>
        /// Connection slot used only by OpenCon and CloseCon; the action builds its own connection.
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

        public class RequestRMCL
        {
            public string token { get; set; }
        }

        [HttpPost, Route("api/[Delivery_Repartidores_Mas_Cercanos_ListaController]/Find")]
        public JsonResult<ResponseMenu> WS_Repartidores_Mas_Cercanos([FromBody] RequestRMCL request)
        {

            SqlConnection connection = new SqlConnection(CadenaConnectionBD());
            //Declaramos el SqlCommand
            SqlCommand command = new SqlCommand();
            //declaramos  el objeto de respose
            ResponseMenu response = new ResponseMenu();
            //Para el manejo de Json
            JArray myobj = new JArray();


            //AGREGAMOS LAS VARIABLES
            string data = "";


            try
            {
                //Abrimos la conexión
                connection.Open();

                //Creamos el comand 
                command.CommandText = "Delivery_Repartidores_MasCercanos";
                command.Connection = connection;            //conectamos la conexion
                command.CommandType = CommandType.StoredProcedure;            //Ponemos la propiedad
                command.CommandTimeout = 600;       //600 Segundos Equivalen 10 minutos.


                command.Parameters.Add(new SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = request.token;


                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Each row resets the fixed success fields and replaces data with that row's
                    // array, so the last row wins; with no rows the response goes back without any
                    // of these fields being set here.
                    while (reader.Read())
                    {


                        response.ResponseCode = "OK";
                        response.Message = "Lista de repartidores mas cercanos";
                        response.Activo = 1;


                        data = Convert.ToString(reader["Repa"]);

                        var deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject(data);
                        // The Repa text must parse to a JSON array; an object or scalar makes the
                        // cast throw InvalidCastException, which the catch handles.
                        JArray json1 = (JArray)deserializedData;
                        myobj = json1;
                        response.data = myobj;

                    }

                    connection.Close();

                    return Json(response);
                }// Fin del USING

            }
            catch (Exception e)
            {
                // data is not reset here, so an array stored from an earlier row before the
                // failure stays in the reply.
                response.ResponseCode = Convert.ToString(e.HResult);
                response.Message = e.Message;
                response.Activo = 0;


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
