/*
 * Registers a user: the POST action checks that the password and its confirmation match, then
 * calls the Delivery_20_Registro stored procedure with the name, phone, email and password. It
 * returns the status row the procedure yields as a Response serialized to JSON. Every outcome,
 * whether a mismatch, success or exception, ends in a JSON Response rather than an HTTP error
 * status. The connection opened for the call is closed in finally. The request shape is a nested
 * class bound from the body.
 */
using APIDelivery.Models;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Configuration;
using System.Web.Http.Results;
using System.Collections;
using System.Data;

namespace APIDelivery.Controllers
{
    public class Delivery_20_RegistroController : ApiController
    {
        /// <summary>
        /// Read from the "Connection" entry of the config file when the controller is created;
        /// within this class only OpenCon uses it.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public SqlConnection cnn;

        #region ABRIR/CERRAR CONEXIÓN
        /// <summary>
        /// Replaces cnn with a new connection and opens it; the Registro action does not use this
        /// field and opens its own local connection instead.
        /// </summary>
        public void OpenCon()
        {
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }

        public void CloseCon()
        {
            // Guards against a call before OpenCon, while cnn is still null.
            if (cnn != null)
                cnn.Close();
        }
        #endregion
        private string CadenaConnectionBD()
        {
            string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return ConnectionString;
        }

        [System.Web.Http.Route("api/[Delivery_20_RegistronController]/Find")]
        [System.Web.Http.HttpPost]
        public JsonResult<Response> Registro([FromBody] Request20 request)
        {
            SqlConnection cnDB = new SqlConnection(CadenaConnectionBD());
            SqlCommand cmd = new SqlCommand();

            Response respuesta = new Response();

            // A missing body leaves request null, so the first dereference below throws and the
            // catch returns that exception's HResult and message.
            try
            {

                // Strings compare by value, so two nulls count as a match; on a mismatch the
                // procedure is never called and E001 with Activo 0 is returned.
                if (request.confirm_pwd != request.password)
                {
                    respuesta.ResponseCode = "E001";
                    respuesta.Message = "Las contraseñas no coinciden";
                    respuesta.Activo = 0;

                    return Json(respuesta);
                }

                int digitos = request.telefono.Length;
                string telefono = request.telefono.Substring(Math.Max(digitos - 4, 0));

                cnDB.Open();
                cmd.CommandText = "Delivery_20_Registro";
                cmd.Connection = cnDB;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;

                cmd.Parameters.Add(new SqlParameter("@USRNAME", SqlDbType.VarChar)).Value = request.firstname;
                cmd.Parameters.Add(new SqlParameter("@LSTNAME", SqlDbType.VarChar)).Value = request.lastname;
                cmd.Parameters.Add(new SqlParameter("@PHONE", SqlDbType.VarChar)).Value = request.telefono;
                // The correo field travels in the @ADDRESS parameter.
                cmd.Parameters.Add(new SqlParameter("@ADDRESS", SqlDbType.VarChar)).Value = request.correo;
                cmd.Parameters.Add(new SqlParameter("@PWD", SqlDbType.VarChar)).Value = request.password;

                SqlDataReader reader = cmd.ExecuteReader();


                // Each row overwrites all three fields, so with several rows the last one wins;
                // with no rows respuesta keeps the values of a newly constructed Response.
                while (reader.Read())
                {
                    respuesta.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    respuesta.Message = Convert.ToString(reader["Message"]);
                    respuesta.Activo = Convert.ToInt32(reader["Activo"]);
                }

                return Json(respuesta);
            }
            catch (Exception e)
            {
                // Every exception reaches this branch; ResponseCode becomes the HResult as signed
                // decimal text, e.g. -2146232060 for a SqlException, and Activo is set to 0.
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
                // Runs after the return value is built; on the mismatch path the connection was
                // never opened, and Close on it does nothing.
                cnDB.Close();
            }
        }
        /// <summary>
        /// The property names are the JSON keys the client posts, e.g. confirm_pwd for the repeated
        /// password.
        /// </summary>
        public class Request20
        {
            public string firstname { get; set; }
            public string lastname { get; set; }
            public string telefono { get; set; }
            public string correo { get; set; }
            public string password { get; set; }
            public string confirm_pwd { get; set; }
        }
    }
}
