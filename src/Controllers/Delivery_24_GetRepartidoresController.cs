/*
 * Lists delivery drivers. The action passes a token to the Delivery_24_GetRepartidores stored
 * procedure and walks every returned row. From each row it takes the status fields and, when that
 * row's Activo is 1, a Repartidor built from the name, status, id and coordinates. Drivers collect
 * in a JsonArray placed in the Response's data, while the status fields end up holding the last
 * row's values. An exception becomes a Response with its HResult and message, and the connection
 * is closed in finally.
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
    public class Delivery_24_GetRepartidoresController : ApiController
    {
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public SqlConnection cnn;

        #region ABRIR/CERRAR CONEXIÓN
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
        #endregion
        private string CadenaConnectionBD()
        {
            string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return ConnectionString;
        }

        [System.Web.Http.Route("api/[Delivery_24_GetRepartidoresController]/Find")]
        [System.Web.Http.HttpPost]
        public JsonResult<Response> GetRepartidores([FromBody] Request24 request)
        {
            

            SqlConnection cnDB = new SqlConnection(CadenaConnectionBD());
            SqlCommand cmd = new SqlCommand();
            JsonArray Json_result = new JsonArray();

            Response respuesta = new Response();
            Models.Repartidor repartidor = new Models.Repartidor();

            try
            {
                cnDB.Open();
                cmd.CommandText = "Delivery_24_GetRepartidores";
                cmd.Connection = cnDB;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;

                cmd.Parameters.Add(new SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = request.token;

                SqlDataReader reader = cmd.ExecuteReader();


                // Every row must carry ResponseCode, Message and Activo, and rows with Activo 1
                // must also carry the driver columns; e.g. rows with Activo 1, 1, 0 give two
                // drivers in data and a final Activo of 0.
                while (reader.Read())
                {
                    respuesta.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    respuesta.Message = Convert.ToString(reader["Message"]);
                    respuesta.Activo = Convert.ToInt32(reader["Activo"]);

                    if (respuesta.Activo == 1)
                    {
                        // A new object per row keeps each list entry separate, instead of
                        // re-adding one instance whose fields change on every row.
                        repartidor = new Models.Repartidor();
                        repartidor.Nombre = Convert.ToString(reader["Nombre"]);
                        repartidor.Status = Convert.ToInt32(reader["Status"]);
                        repartidor.Id = Convert.ToInt32(reader["ID"]);
                        // Coordinates are read as strings and are not parsed or checked.
                        repartidor.Latitud = Convert.ToString(reader["Latitud"]);
                        repartidor.Longitud = Convert.ToString(reader["Longitud"]);
                        Json_result.Add(repartidor);
                        
                    }

                }
                // Set even when no row had Activo 1, in which case data is an empty array.
                respuesta.data = Json_result;
                return Json(respuesta);
            }
            catch (Exception e)
            {
                // Catches every exception; data is not assigned on this path, so only the status
                // fields describe the failure.
                if (e is SqlException ||
                    e is NullReferenceException ||
                    e is Exception)
                {
                    respuesta.ResponseCode = e.HResult.ToString();
                    respuesta.Message = e.Message;
                    respuesta.Activo = 0;
                }

                return Json(respuesta);
            }
            finally
            {
                cnDB.Close();
            }

        }

        public class Request24
        {
            public string token { get; set; }
        }

    }
}
