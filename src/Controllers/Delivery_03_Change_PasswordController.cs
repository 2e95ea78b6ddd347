/*
 * Changes a user's password through the Delivery_03_Change_Password stored procedure, passing the
 * email, the old password and the new password. It returns the procedure's ResponseCode, Message
 * and Activo as JSON. The command sits in a using block and the connection is closed in finally,
 * so both are released whether the call succeeds or throws. When the procedure reports Activo 1,
 * the new password is stored in the controller's pwd field. SendMail builds an HTML message with a
 * given password placed in the body and sends it over SMTP with SSL on port 587. Exceptions raised
 * while sending are thrown on to the caller.
 */
using APIDelivery.Models;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_03_Change_PasswordController : ApiController
    {
        /// <summary>
        /// Evaluated when the controller instance is constructed; Web API creates a controller per
        /// request, so the configuration is read once per request.
        /// </summary>
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        /// <summary>
        /// Set by WS_ChangePassword after a successful change. It lives only as long as this
        /// per-request controller instance.
        /// </summary>
        public string pwd = "";
        public string mail = "";
        public SqlConnection cnn;
        /// <summary>
        /// Assigns and opens the cnn field; CloseCon closes it only if it was assigned.
        /// </summary>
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
        [Route("api/[Delivery_03_Change_PasswordController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> WS_ChangePassword([FromBody] Request03 request)
        {using (SqlCommand cmd = new SqlCommand())
            {
                // This local variable hides the cnn field, so OpenCon and CloseCon do not affect
                // the connection used here.
                SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
                Response Respuesta = new Response();
                try
                {
                    cnn.Open();
                    cmd.CommandText = "Delivery_03_Change_Password";
                    cmd.Connection = cnn;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = 600;
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@EMAIL", System.Data.SqlDbType.VarChar)).Value = request.email;
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OLDPWD", System.Data.SqlDbType.VarChar)).Value = request.oldpwd;
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NEWPWD", System.Data.SqlDbType.VarChar)).Value = request.newpwd;

                    System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                    // Only the first row is read; with no row, Activo keeps the default value from
                    // Response.
                    if (dr.Read())
                    {
                        Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                        Respuesta.Message = Convert.ToString(dr["Message"]);
                        Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    }
                    // This check sits outside the Read branch, so with an empty result it depends
                    // on Response's default Activo rather than on the procedure.
                    if (Respuesta.Activo == 1)
                    {
                       // A null newpwd makes ToString throw here, and the catch block reports that
                       // as an error response even though the procedure has already run.
                       pwd = request.newpwd.ToString();
                    }

                    return Json(Respuesta);
                }
                catch (Exception w)
                {
                    // The error response carries the exception's HResult as text, its message, and
                    // Activo 0.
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
        }
        private void SendMail(string pass)
        {
            string to = "recipient@mail.example"; //To address    
            string from = "sender@mail.example"; //From address    
            string body = "<div><center><div style='font-size:14px; font-family:monaco, monospace; background:orange; color:whitesmoke;'><H1>Se ha recuperado de manera éxitosa tu contraseña</H1></div>"+
                "<div style='font-size:13px; font-family:monaco, monospace;'> <p>Tu nueva contraseña es:</p><h4>@pass</h4></div></center></div>";
            // String.Replace replaces every occurrence of "@pass". A null pass throws before any
            // mail is built.
            body = body.Replace("@pass", pass.ToString()); //Nueva contraseña
            MailMessage message = new MailMessage(from, to);
            message.Subject = "Delivery Change Password";
            message.Body = body;
            message.BodyEncoding = System.Text.Encoding.UTF8;
            message.IsBodyHtml = true;
            // Port 587 together with EnableSsl makes SmtpClient upgrade the connection with
            // STARTTLS before it authenticates.
            SmtpClient client = new SmtpClient("smtp.gmail.com", 587); //Gmail smtp    
            System.Net.NetworkCredential basicCredential1 = new
            System.Net.NetworkCredential("sender@mail.example", "");
            client.EnableSsl = true;
            // This must come before Credentials is assigned, because the UseDefaultCredentials
            // setter overwrites Credentials; swapping these two lines would clear the explicit
            // credential.
            client.UseDefaultCredentials = false;
            client.Credentials = basicCredential1;
            try
            {
                client.Send(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public class Request03
        {
            public string email { get; set; }
            public string oldpwd { get; set; }
            public string newpwd { get; set; }
        }
    }
}
