/*
 * Serves a POST endpoint that records a position by sending a token, longitude, latitude and time
 * to the Delivery_17_SendUserPosition stored procedure. SendPosition opens its own connection from
 * the "Connection" configuration entry, passes all four values as text parameters, and copies the
 * status columns from each result row into one Response. On success data is an empty JsonArray,
 * since no rows are collected. Exceptions come back in the same Response shape with Activo = 0,
 * and finally closes the connection.
 */
using APIDelivery.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_17_SendUserPositionController : ApiController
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


        /// <summary>
        /// All four properties are strings bound from the JSON body; any that are absent stay null
        /// and are sent as null parameter values.
        /// </summary>
        public class Request17
        {
            public string token { get; set; }
            public string lon { get; set; }
            public string lan { get; set; }
            public string time { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_17_SendUserPositionController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> SendPosition([FromBody] Request17 request)
        {

            // Declared before try so finally can close it on both return paths.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            SqlCommand sqlcommand = new SqlCommand();
            // Nothing is ever added, so callers receive an empty array in data on success.
            JsonArray list = new JsonArray();
            Response response = new Response();

            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_17_SendUserPosition";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;

                // A missing request body leaves request null, so this throws
                // NullReferenceException and the catch reports it.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = request.token;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LON", SqlDbType.VarChar)).Value = request.lon;
                // The lan property is what is sent as @LAT, so the body must use lan for latitude.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LAT", SqlDbType.VarChar)).Value = request.lan;
                // Time is passed as the string received; any parsing is left to the procedure.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TIME", SqlDbType.VarChar)).Value = request.time;


                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // The last row's status is returned; with no rows the Response keeps its initial
                // values.
                while (sqldr.Read())
                {

                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                }
                response.data = list;
                return Json(response);

            }
            catch (Exception ex)
            {
                // Every exception produces an error status with Activo = 0.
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
