/*
 * Serves a POST endpoint that passes an order's token, folio, state, reason and rate to the
 * Delivery_11_EndOrder stored procedure and returns only the status it reports. End opens its own
 * connection from the "Connection" configuration entry and sends the five request values as
 * parameters. It copies ResponseCode, Message and Activo from each result row into one Response,
 * so the last row decides what is sent, and no data list is attached. Exceptions are returned in
 * the same Response shape with Activo = 0, and finally closes the connection on both return paths.
 */
using APIDelivery.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_11_EndOrderController : ApiController
    {

        //CADENA COMPLETA DE CONEXION       
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        // OBJETO SQL CONNECTION
        public SqlConnection cnn;

        //FUNCION PARA ABRIR CONEXION
        public void OpenCon()
        {
            // Each call replaces cnn with a new open connection without closing an earlier one, so
            // pair every OpenCon with CloseCon.
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }

        //FUNCION PARA CERRAR CONEXION
        public void CloseCon()
        {
            // The null check lets CloseCon run before OpenCon has ever been called.
            if (cnn != null)
                cnn.Close();
        }

        //METODO PARA OBTENER CADENA DE CONEXION
        public string CadenaConnectionBD()
        {
            // Same configuration entry as connectionstringprd, looked up again on every call.
            string connetionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connetionString;
        }


        /// <summary>
        /// Int properties default to 0 when missing from the JSON body, so an absent Folio, State,
        /// Cve_reason or Rate reaches the procedure as 0, not NULL.
        /// </summary>
        public class Request11
        {
            public string Token { get; set; }
            public int Folio { get; set; }
            public int State { get; set; }
            public int Cve_reason { get; set; }
            public int Rate { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_11_EndOrderController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> End([FromBody] Request11 req)
        {

            // Declared before try so finally can close it on every exit.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            SqlCommand sqlcommand = new SqlCommand();
            Response response = new Response();

            // The connection is opened inside try, so a connect failure is returned as an Activo =
            // 0 response.
            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_11_EndOrder";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;

                // Parameters go to the procedure by name, so these names must match the
                // procedure's declared parameters; their order here does not matter.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Token", SqlDbType.VarChar)).Value = req.Token;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Folio", SqlDbType.Int)).Value = req.Folio;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@State", SqlDbType.Int)).Value = req.State;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Cve_reason", SqlDbType.Int)).Value = req.Cve_reason;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", SqlDbType.Int)).Value = req.Rate;

                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // With several rows, the last row's status is returned; with none, the Response
                // keeps its initial values and still goes back through the success path.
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
                    // HResult is written as decimal text into the same field the procedure uses
                    // for its own codes.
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
