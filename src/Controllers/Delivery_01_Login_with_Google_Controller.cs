/*
 * Signs a client in by Google account id through the Delivery_01_Login_Google stored procedure and
 * returns a JSON Response. WS_Login opens a fresh connection, sends id_google as @Id_google, and
 * reads the first result row only. When Activo is 1, the row's name, Google id, user, surname,
 * image, token and logeado values go into one Login entry in data. Unlike the password login
 * above, it does not read id_perfil or perfil. Errors become a Response with the exception's
 * HResult, its message and Activo 0, and finally closes the connection.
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
    public class Delivery_01_Login_with_Google_Controller : ApiController
    {
        private string CadenaConnectionBD()
        {
            string CadenaConn = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return CadenaConn;
        }
        [HttpPost]
        [Route("api/[Delivery_01_Login_with_Google_Controller]/Find")]
        public System.Web.Http.Results.JsonResult<Response> WS_Login([FromBody] Request01_Google request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JsonArray arreglo = new JsonArray();
            SqlCommand cmd = new SqlCommand();
            Response Respuesta = new Response();
            Login Login = new Login();
            try
            {
                cnn.Open();
                cmd.CommandText = "Delivery_01_Login_Google";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id_google", System.Data.SqlDbType.VarChar)).Value = request.id_google;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                // Extra rows are ignored. An empty result returns a Response with default fields
                // and no data.
                if (dr.Read())
                {
                    Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                    Respuesta.Message = Convert.ToString(dr["Message"]);
                    Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    // Only an active account (Activo 1) gets its profile copied; any other value
                    // returns just the procedure's code and message.
                    if (Respuesta.Activo == 1)
                    {
                        Login.nombre = Convert.ToString(dr["Nombre"]);
                        Login.id_google = Convert.ToString(dr["Id_Google"]);
                        Login.email = Convert.ToString(dr["Usuario"]);
                        Login.apellido = Convert.ToString(dr["Apellido"]);
                        Login.foto = Convert.ToString(dr["img"]);
                        Login.tokken = Convert.ToString(dr["token"]);
                        // Convert.ToInt32 throws on a NULL logeado, and the catch block then turns
                        // the whole call into an error response.
                        Login.logeado = Convert.ToInt32(dr["logeado"]);
                        arreglo.Add(Login);
                        Respuesta.data = arreglo;
                    }
                }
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
                // Closes the connection after the success or error response has been prepared.
                cnn.Close();
            }
        }
        /// <summary>
        /// JSON request body carrying only the Google account id, which is sent as a VarChar
        /// parameter.
        /// </summary>
        public class Request01_Google
        {
            public string id_google { get; set; }
        }
    }
}
