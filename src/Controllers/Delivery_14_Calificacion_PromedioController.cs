/*
 * Serves two POST endpoints on the same stored-procedure pattern. Calificacion_Promedio sends a
 * token to Delivery_14_Calificacion_Promedio and, for each row whose Activo is 1, wraps the
 * Promedio column in a Calificacion placed in data. PutRate sends token, rate and message to
 * Delivery_14_putRate and returns only the status. Each action opens its own connection from the
 * "Connection" configuration entry and lets every row overwrite the status fields of one Response.
 * Any exception is returned in that same shape with Activo = 0, and finally closes the connection.
 */
using APIDelivery.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_14_Calificacion_PromedioController : ApiController
    {
        //CADENA COMPLETA DE CONEXION       
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        // OBJETO SQL CONNECTION
        public SqlConnection cnn;

        //FUNCION PARA ABRIR CONEXION
        public void OpenCon()
        {
            // Each call replaces cnn with a new open connection without closing an earlier one.
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }

        //FUNCION PARA CERRAR CONEXION
        public void CloseCon()
        {
            // The null check lets CloseCon run before OpenCon.
            if (cnn != null)
                cnn.Close();
        }

        //METODO PARA OBTENER CADENA DE CONEXION
        private string CadenaConnectionBD()
        {
            // Same entry as connectionstringprd, looked up again on every call.
            string connetionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connetionString;
        }

        public class Request14
        {
            public string token { get; set; }
        }
        /// <summary>
        /// Body of PutRate; rate is a double and defaults to 0 when omitted, and token and msg stay
        /// null when omitted.
        /// </summary>
        public class Request14_2
        {
            public string token { get; set; }
            public double rate { get; set; }
            public string msg { get; set; }
        }
        /// <summary>
        /// Shape of each entry in data for Calificacion_Promedio, holding the value read from the
        /// Promedio column.
        /// </summary>
        public class Calificacion
        {
            public double DailyRate { get; set; }
        }
        [HttpPost]
        [Route("api/[Delivery_14_Calificacion_PromedioController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> Calificacion_Promedio([FromBody]Request14 req)
        {
            
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            JsonArray list = new JsonArray();
            SqlCommand sqlcommand = new SqlCommand();
            // This first instance is never added; each qualifying row gets a fresh one.
            Calificacion calificacion = new Calificacion();
            Response response = new Response();
            try
            {
                //Validando conexion
                conexion.Open();
                // The connection is opened just above inside try, so a connect failure comes back
                // as Activo = 0.
                sqlcommand.CommandText = "Delivery_14_Calificacion_Promedio";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;


                // This procedure takes the token as @TKN, while PutRate's procedure takes @TOKEN.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TKN", SqlDbType.VarChar)).Value = req.token;


                SqlDataReader sqldr = sqlcommand.ExecuteReader();
                while (sqldr.Read())
                {
                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                    // Rows whose Activo is not 1 still overwrite the status but add nothing to
                    // data; rows with Activo 1, 0 give one entry and Activo 0.
                    if (response.Activo == 1)
                    {
                        calificacion = new Calificacion();
                        calificacion.DailyRate = Convert.ToDouble(sqldr["Promedio"]);
                        list.Add(calificacion);
                    }
                }

                // Set only on the success path, so an exception drops any entries already read.
                response.data = list;


                return Json(response);
            }
            catch (Exception ex)
            {
                // Every exception is turned into an error status here.
                if (ex is SqlException || ex is NullReferenceException || ex is Exception)
                {
                    // HResult becomes decimal text in ResponseCode.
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
        /// <summary>
        /// The route text differs from Calificacion_Promedio's, so each action has its own address.
        /// </summary>
        [HttpPost]
        [Route("api/[Delivery_14_Calificacion_Put_PromedioController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> PutRate([FromBody] Request14_2 req)
        {
     
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            
            SqlCommand sqlcommand = new SqlCommand();
            Response response = new Response();
            try
            {
                //Validando conexion
                conexion.Open();
                // The connection is opened just above, inside try, so a connect failure is
                // reported rather than thrown.
                sqlcommand.CommandText = "Delivery_14_putRate";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;


                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = req.token;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RATE", SqlDbType.VarChar)).Value = req.rate;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MSSG", SqlDbType.VarChar)).Value = req.msg;


                SqlDataReader sqldr = sqlcommand.ExecuteReader();
                // The last row's status is what is returned, and no data list is attached.
                while (sqldr.Read())
                {
                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                }


                return Json(response);
            }
            catch (Exception ex)
            {
                // Every exception type sets a code, a message and Activo = 0.
                if (ex is SqlException || ex is NullReferenceException || ex is Exception)
                {
                    // HResult becomes decimal text in ResponseCode.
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
