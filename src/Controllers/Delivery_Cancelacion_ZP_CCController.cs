/*
 * Cancels an order by id through the Delivery_Cancelacion_Callero_CC stored procedure and reports
 * the outcome as JSON. Success is judged only by whether the procedure returns at least one row;
 * the row's columns are never read. Errors are folded into the response with Activo 0, and the
 * connection opened for the call is closed in finally.
 */
using APIDelivery.Models;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Policy;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;

namespace APIDelivery.Controllers
{
    public class Delivery_Cancelacion_ZP_CCController : ApiController
    {

        //method Cadena de Conexion
        private string CadenaConnectionBD()
        {
            string cn = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return cn;
        }



        /// <summary>
        /// POST body holding only the id of the order to cancel.
        /// </summary>
        public class RequestZPCC
        {
            public int id_orden { get; set; }
        }


        [HttpPost, Route("api/[Delivery_Cancelacion_ZP_CCController]/Find")]
        public JsonResult<Response> WS_Cancelacion_ZP_CC([FromBody] RequestZPCC request)
        {


            SqlConnection connection = new SqlConnection(CadenaConnectionBD());



            //Declaramos el SqlCommand
            SqlCommand command = new SqlCommand();

            //declaramos  el objeto de respose
            Response response = new Response();

            try
            {

                connection.Open();
                command.CommandText = "Delivery_Cancelacion_Callero_CC";
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;


                command.Parameters.Add(new SqlParameter("@id_orden", SqlDbType.Int)).Value = request.id_orden;


                SqlDataReader reader = command.ExecuteReader();

                // One row is enough to report the cancellation; if the procedure returns no rows,
                // the response is sent back without ResponseCode, Message or Activo being set
                // here.
                if (reader.Read())
                {
                    response.ResponseCode = "OK";




                    response.Message = "Orden Cancelada";
                    response.Activo = 1;
                }

                return Json(response);

            }
            catch (Exception e)
            {

                // Every caught exception matches this test, so any failure reports its HResult as
                // text, its message and Activo 0.
                if (e is SqlException || e is NullReferenceException || e is Exception)
                {
                    response.ResponseCode = Convert.ToString(e.HResult);
                    response.Message = e.Message;
                    response.Activo = 0;
                }

                return Json(response);


            }
            finally
            {

                //nos aseguramos que cerramos la conexión
                connection.Close();
            }



        }






    }
}
