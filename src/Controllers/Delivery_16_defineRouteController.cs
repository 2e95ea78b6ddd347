/*
 * Serves a POST endpoint that returns a route as a list of order positions from the
 * Delivery_16_defineRoute stored procedure for a token. defineRoute opens its own connection from
 * the "Connection" configuration entry and sends the token as @TOKEN. Each result row overwrites
 * the status fields of one Response and adds a Route item with the order id and coordinates to a
 * JsonArray that becomes data. Exceptions come back in the same Response shape with Activo = 0,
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
    public class Delivery_16_defineRouteController : ApiController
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

        public class Request16
        {
            public string token { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_16_externalUserController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> defineRoute([FromBody] Request16 request)
        {
           
            // Declared before try so finally can close it whichever path returns.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            SqlCommand sqlcommand = new SqlCommand();
            JsonArray list = new JsonArray();
            Response response = new Response();
            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_16_defineRoute";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;

                // A missing request body leaves request null, so this throws
                // NullReferenceException and the catch reports it.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = request.token;

                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // Each row yields one Route item regardless of its Activo, kept in the order the
                // procedure returns them; the status sent is the last row's.
                while (sqldr.Read())
                {

                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                    Route item = new Route();

                    // The id_order column fills id_orden; a NULL there throws in Convert.ToInt32
                    // and the whole call becomes an error response.
                    item.id_orden = Convert.ToInt32(sqldr["id_order"]);
                    item.lon = Convert.ToString(sqldr["lon"]);
                    // lat and lon stay text, so a NULL becomes an empty string instead of failing.
                    item.lat = Convert.ToString(sqldr["lat"]);


                    list.Add(item);


                }
                // Set only after the loop finishes, so an exception returns no partial route.
                response.data = list;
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
