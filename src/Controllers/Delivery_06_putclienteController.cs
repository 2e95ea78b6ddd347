/*
 * Calls the Delivery_06_putcliente stored procedure for one user id and returns only the Activo
 * value it reports, as a JSON Response. Every row is read and each one overwrites Activo, so the
 * last row decides the result. ResponseCode and Message are filled only in the catch block, with
 * the exception's HResult and message, and Activo is set to 0 there. The connection is opened
 * inside try and closed in finally.
 */
using APIDelivery.Models;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_06_putclienteController : ApiController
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
        [Route("api/[Delivery_06_putclienteController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> putClient([FromBody] Request061 request)
        {
                // Local connection that hides the cnn field declared above.
                SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
                SqlCommand cmd = new SqlCommand();
                Response Respuesta = new Response();
                //Se realiza la consulta para saber si se actualizó los datos en caso de que fuera exitoso.
                try
                {
                    cnn.Open();
                    cmd.CommandText = "Delivery_06_putcliente";
                    cmd.Connection = cnn;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = 600;
                    // An id_usuario missing from the JSON body binds as 0 and is passed to the
                    // procedure as 0.
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id_usuario", System.Data.SqlDbType.Int)).Value = request.id_usuario;
                    System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                    // Example: rows with Activo 1 then 0 return 0. With no rows, Activo keeps its
                    // default value from Response.
                    while (dr.Read())
                    {
                        Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    }
                    // On success the response carries no code, message or data, only Activo.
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
                    // Closes the connection after either response has been prepared.
                    cnn.Close();
                }
        }
        public class Request061
        {
            public int id_usuario { get; set; }
        }
    }
}
