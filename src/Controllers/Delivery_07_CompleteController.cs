/*
 * Lists the orders linked to a token from the Delivery_07_Complete stored procedure, returning
 * them as Complete records in a JSON Response. Every row carries status columns, so each row
 * overwrites ResponseCode, Message and Activo. Rows with Activo 1 also become a Complete entry
 * holding folio, date, driver, address, trip description, observations, traffic-light status, trip
 * status, tea and image. As a result the final status is that of the last row, while data holds
 * only the active rows. Errors replace the status with the HResult, the message and Activo 0.
 */
using APIDelivery.Models;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_07_CompleteController : ApiController
    {
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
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
        private string CadenaConnectionBD()
        {
            string CadenaConn = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return CadenaConn;
        }
        [HttpPost]
        [Route("api/[Delivery_07_CompleteController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> WS_Complete([FromBody] Request07 request)
        {
            // Local connection that hides the cnn field; OpenCon and CloseCon do not touch it.
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JsonArray arreglo = new JsonArray();
            SqlCommand cmd = new SqlCommand();
            Response Respuesta = new Response();

            try
            {
                cnn.Open();
                cmd.CommandText = "Delivery_07_Complete";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Token", System.Data.SqlDbType.VarChar)).Value = request.token;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                // Example: rows with Activo 1, 1, 0 give two entries in data, while the response
                // reports Activo 0 and the last row's message.
                while (dr.Read())
                {
                    Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                    Respuesta.Message = Convert.ToString(dr["Message"]);
                    Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    if (Respuesta.Activo == 1)
                    {
                        Complete complete = new Complete();
                        // Numeric and date columns throw on NULL, which turns the whole response
                        // into an error. String columns read NULL as an empty string.
                        complete.id_order_g = Convert.ToInt32(dr["id_order_g"]);
                        complete.modelo_vehiculo = Convert.ToString(dr["modelo_vehiculo"]);
                        complete.folio = Convert.ToInt32(dr["folio"]);
                        // Convert.ToDateTime parses text using the server's current culture if the
                        // column arrives as a string.
                        complete.fecha = Convert.ToDateTime(dr["fecha"]);
                        complete.name_repartidor = Convert.ToString(dr["name_repartidor"]);
                        complete.address_delivery = Convert.ToString(dr["address_delivery"]);
                        complete.descripcion_viaje = Convert.ToString(dr["descripcion_viaje"]);
                        complete.obervations = Convert.ToString(dr["observations"]);
                        complete.cve_semaforo = Convert.ToString(dr["cve_semaforo"]);
                        complete.semaforo_descripcion = Convert.ToString(dr["semaforo_descripcion"]);
                        complete.status_viaje = Convert.ToString(dr["status_viaje"]);
                        complete.tea = Convert.ToString(dr["tea"]);
                        // The imagen column fills the image property.
                        complete.image = Convert.ToString(dr["imagen"]);
                        arreglo.Add(complete);
                    }
                }
                // Set even when no row was active, so a token without orders returns an empty
                // array.
                Respuesta.data = arreglo;
                return Json(Respuesta);
            }
            catch (Exception w)
            {
                if (w is System.Data.SqlClient.SqlException || w is System.NullReferenceException || w is Exception)
                {
                    Respuesta.ResponseCode = w.HResult.ToString();
                    Respuesta.Message = w.Message;
                    Respuesta.Activo = 0;
                }
                return Json(Respuesta);
            }
            finally
            {
                cnn.Close();
            }
        }
        public class Request07
        {
            public string token { get; set; }
        }
    }
}
