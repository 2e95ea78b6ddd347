/*
 * Serves a POST endpoint that cancels an order by sending a token and folio to the
 * Delivery_12_Cancel stored procedure and returning its status. CancelOrder opens a fresh
 * connection from the "Connection" configuration entry and copies ResponseCode, Message and Activo
 * from each result row into one Response, so the last row wins. No data list is attached. Any
 * exception is returned in the same Response shape with Activo = 0, and finally closes the
 * connection.
 */
using APIDelivery.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_12_CancelController : ApiController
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
            // The null check lets CloseCon run even if OpenCon was never called.
            if (cnn != null)
                cnn.Close();
        }

        //METODO PARA OBTENER CADENA DE CONEXION
        private string CadenaConnectionBD()
        {
            // Same entry as connectionstringprd, looked up again on each call.
            string connetionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connetionString;
        }

        public class Request12
        {
            public string token { get; set; }
            public int folio { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_12_CancelController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> CancelOrder([FromBody] Request12 request)
        {
      
            // Declared before try so finally can close it on both return paths.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            SqlCommand sqlcommand = new SqlCommand();
            Response response = new Response();

            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_12_Cancel";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;

                // A missing request body leaves request null, so this throws
                // NullReferenceException and the catch reports it.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Token", SqlDbType.VarChar)).Value = request.token;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Folio", SqlDbType.Int)).Value = request.folio;
                
                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // The last row's status is what the caller receives; with no rows the Response
                // keeps its initial values.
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
                // Every failure sets a code and Activo = 0.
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
