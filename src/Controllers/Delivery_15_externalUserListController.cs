/*
 * Serves a POST endpoint that lists users from the Delivery_15_externalUserList stored procedure
 * for a token and a status value. ExternalUsers opens its own connection from the "Connection"
 * configuration entry and sends both values as parameters. Every result row overwrites the status
 * fields of one Response and also adds an ExternalUserList item, with name, id and position, to a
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
    public class Delivery_15_externalUserListController : ApiController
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

        public class Request15
        {
            public string token { get; set; }
            public int Status { get; set; }
        }

        [HttpPost]
        [Route("api/[Delivery_15_externalUserController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> ExternalUsers([FromBody] Request15 request)
        {

            // Declared before try so finally can close it on both return paths.
            SqlConnection conexion = new SqlConnection(CadenaConnectionBD());
            SqlCommand sqlcommand = new SqlCommand();
            JsonArray list = new JsonArray();
            Response response = new Response();

            try
            {
                //Validando conexion
                conexion.Open();
                sqlcommand.CommandText = "Delivery_15_externalUserList";
                sqlcommand.Connection = conexion;
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.CommandTimeout = 600;

                // A missing request body leaves request null, so this throws
                // NullReferenceException and the catch reports it.
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TKN", SqlDbType.VarChar)).Value = request.token;
                sqlcommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Status", SqlDbType.Int)).Value = request.Status;

                SqlDataReader sqldr = sqlcommand.ExecuteReader();

                // Unlike the Activo == 1 checks elsewhere, every row adds an item whatever its
                // Activo; three rows give three items, and the status sent is the third row's.
                while (sqldr.Read())
                {

                    response.ResponseCode = Convert.ToString(sqldr["ResponseCode"]);
                    response.Message = Convert.ToString(sqldr["Message"]);
                    response.Activo = Convert.ToInt32(sqldr["Activo"]);

                    ExternalUserList item = new ExternalUserList();

                    item.name = Convert.ToString(sqldr["Name"]);
                    // A NULL idrepartidor makes Convert.ToInt32 throw, and the catch turns that
                    // into an error status.
                    item.id_repa = Convert.ToInt32(sqldr["idrepartidor"]);
                    // Coordinates stay text, and a NULL column becomes an empty string through
                    // Convert.ToString rather than throwing.
                    item.lat = Convert.ToString(sqldr["latitudRepartidor"]);
                    item.lon = Convert.ToString(sqldr["longitudRepartidor"]);

                    list.Add(item);


                }
                // Reached only if every row converted, so any failure returns no data at all, not
                // a partial list.
                response.data = list;
                return Json(response);

            }
            catch (Exception ex)
            {
                // Every exception sets a code and Activo = 0.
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
