/*
 * Serves a POST endpoint that returns the positions recorded for one order, given a token and
 * folio, from the Delivery_18_getpackagePosition stored procedure. getpackagePosition opens its
 * own connection from the "Connection" configuration entry and sends both values as parameters.
 * Each result row overwrites the status fields of one Response and adds a Route item with order
 * number and coordinates to a JsonArray that becomes data. Exceptions come back in the same
 * Response shape with Activo = 0, and finally closes the connection.
 */
using APIDelivery.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_18_getpackagePositionController : ApiController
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


        public class Request18
        {
            public string token { get; set; }
            public int folio { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_18_getpackagePositionController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> getpackagePosition([FromBody] Request18 request)
        {
            
            // Declared before try so finally can close it whichever way the method exits.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            SqlCommand sqlcommand = new SqlCommand();
            JsonArray list = new JsonArray();
            Response response = new Response();

            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_18_getpackagePosition";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;

                // A missing request body leaves request null, so this throws
                // NullReferenceException and the catch reports it.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TOKEN", SqlDbType.VarChar)).Value =request.token;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FOLIO", SqlDbType.Int)).Value =request.folio;

               
                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // Every row adds an item whatever its Activo, in the order the procedure returns
                // them; the status sent is the last row's.
                while (sqldr.Read())
                {

                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                    Route item = new Route();

                    // Here the order number comes from the orden column, whereas defineRoute reads
                    // id_order into the same Route field.
                    item.id_orden = Convert.ToInt32(sqldr["orden"]);
                    item.lon = Convert.ToString(sqldr["lon"]);
                    item.lat = Convert.ToString(sqldr["lat"]);


                    list.Add(item);


                }
                // Assigned only after all rows convert, so a failure returns no partial list.
                response.data = list;
                return Json(response);

            }
            catch (Exception ex)
            {
                // Every exception sets a code, a message and Activo = 0.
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
