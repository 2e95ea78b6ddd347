/*
 * Authenticates a client by user name and password through the Delivery_01_Login_Client stored
 * procedure and returns the outcome as a JSON Response. WS_Login opens its own connection from the
 * "Connection" connection string, passes the request's user and pwd, and looks at the first result
 * row only. When a row exists, its ResponseCode, Message and Activo become the response status.
 * The profile columns are copied into a single Login entry in data only when Activo is 1. A caught
 * exception becomes a Response carrying the exception's HResult, its message and Activo 0, and
 * finally closes the connection whether the call succeeds or fails.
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
    public class Delivery_01_Login_ClientController : ApiController
    {
        /// <summary>
        /// Reads the connection string named Connection from the application configuration on each
        /// call, so a changed configuration takes effect on the next request.
        /// </summary>
        private string CadenaConnectionBD()
        {
            string CadenaConn = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return CadenaConn;
        }
        [HttpPost]
        [Route("api/[Delivery_01_Login_ClientController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> WS_Login([FromBody] Request01 request)
        {
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JsonArray arreglo = new JsonArray();
            SqlCommand cmd = new SqlCommand();
            Response Respuesta = new Response();
            Login Login = new Login();
            try
            {
                cnn.Open();
                cmd.CommandText = "Delivery_01_Login_Client";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                // A null user or pwd leaves the parameter Value null, which ADO.NET treats as an
                // unsupplied parameter rather than SQL NULL.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@USER", System.Data.SqlDbType.VarChar)).Value = request.user;
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PWD", System.Data.SqlDbType.VarChar)).Value = request.pwd;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                // Only the first row is read; if the procedure returns none, Respuesta keeps its
                // default values and data is left unset.
                if (dr.Read())
                {
                    Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                    Respuesta.Message = Convert.ToString(dr["Message"]);
                    Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    // Any Activo other than 1 returns just the code and message from the
                    // procedure, with no Login entry.
                    if (Respuesta.Activo == 1)
                    {
                        Login.nombre = Convert.ToString(dr["Nombre"]);
                        Login.email = Convert.ToString(dr["Usuario"]);
                        Login.apellido = Convert.ToString(dr["Apellido"]);
                        Login.foto = Convert.ToString(dr["img"]);
                        Login.tokken = Convert.ToString(dr["token"]);
                        Login.logeado = Convert.ToInt32(dr["logeado"]);
                        Login.id_perfil = Convert.ToInt32(dr["id_perfil"]);
                        Login.perfil = Convert.ToString(dr["perfil"]);
                        // data holds at most one entry here, because only a single Login object is
                        // ever added.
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
                    // The code sent back is the exception's HResult written as decimal text, so it
                    // is an exception code rather than a code produced by the procedure.
                    Respuesta.ResponseCode = w.HResult.ToString();
                    Respuesta.Message = w.Message;
                    Respuesta.Activo = 0;
                }
                return Json(Respuesta);
            }
            finally
            {
                // Runs after the return value has been built, so both the success and the error
                // responses are sent with the connection already closed.
                cnn.Close();
            }
        }
        public class Request01
        {
            public string user { get; set; }
            public string pwd { get; set; }
        }
    }
}
