/*
 * Serves a POST endpoint that returns the reasons produced by the Delivery_09_getReason stored
 * procedure for a token. GetReasons builds its own connection from the "Connection" configuration
 * entry and sends the token as the only parameter. It then walks the result rows: each row
 * rewrites the status fields of one shared Response, and rows whose Activo is 1 also add a Reasons
 * entry to a JsonArray that becomes data. Any exception comes back in the same Response shape
 * instead of as an HTTP error, and finally closes the connection on both return paths.
 */
using APIDelivery.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_09_getReasonController : ApiController
    {
        //CADENA COMPLETA DE CONEXION       
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        // OBJETO SQL CONNECTION
        public SqlConnection cnn;

        //FUNCION PARA ABRIR CONEXION
        public void OpenCon()
        {
            // Each call replaces cnn with a new open connection without closing an earlier one, so
            // every OpenCon needs its CloseCon before the next OpenCon.
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }

        //FUNCION PARA CERRAR CONEXION
        public void CloseCon()
        {
            // The null check lets CloseCon run even if OpenCon was never called.
            if (cnn != null)
                cnn.Close();
        }

        //METODO PARA OBTENER CADENA DE CONEXION
        private string CadenaConnectionBD()
        {
            // Same configuration entry as connectionstringprd, looked up again on every call.
            string connetionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connetionString;
        }

        public class Request09
        {
            /// <summary>
            /// Bound from the JSON body; if absent it stays null and reaches the procedure as a
            /// null parameter value.
            /// </summary>
            public string token { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_09_getReasonController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> GetReasons([FromBody] Request09 request)
        {

            // Declared before try so that finally can close it however the method leaves.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            JsonArray list = new JsonArray();
            SqlCommand sqlcommand = new SqlCommand();
            Response response = new Response();
            // This first instance is never added to the list; each qualifying row gets a fresh
            // object.
            Reasons reason = new Reasons();

            // Opening inside try means a failed connect is returned as an Activo = 0 response
            // rather than thrown.
            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_09_getReason";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                // 600 seconds, against the SqlCommand default of 30.
                sqlcommand.CommandTimeout = 600;


                // A missing request body leaves request null, so this line throws
                // NullReferenceException and the catch reports it.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Token", SqlDbType.VarChar)).Value = request.token;

                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // Every row carries the status columns, so the status sent is the last row's; with
                // no rows it stays as a new Response holds it. Rows with Activo 1, 1, 0 give two
                // reasons in data and Activo 0.
                while (sqldr.Read())
                {
                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                    if (response.Activo == 1)
                    {
                        reason = new Reasons();

                        reason.id_reason = Convert.ToInt32(sqldr["id_reason"]);
                        reason.cve_reason = Convert.ToString(sqldr["cve_reason"]);
                        reason.desc_reason = Convert.ToString(sqldr["desc_reason"]);

                        list.Add(reason);
                    }

                }

                // Assigned only on the success path, so an exception midway drops any reasons
                // already read.
                response.data = list;

                return Json(response);
            }
            catch (Exception ex)
            {
                // Every exception, such as a bad cast from a NULL column, fills in a code and
                // message with Activo = 0.
                if (ex is SqlException || ex is NullReferenceException || ex is Exception)
                {
                    // The exception's HResult as decimal text, so clients read the code from the
                    // same field the procedure fills.
                    response.ResponseCode = ex.HResult.ToString();
                    response.Message = ex.Message;
                    response.Activo = 0;
                }

                return Json(response);
            }
            finally
            {
                conexion.Close();

            }


        }

    }
}
