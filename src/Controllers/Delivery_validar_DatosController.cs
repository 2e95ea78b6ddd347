/*
 * Exposes a POST endpoint that passes nombre, apellido and correo to the Delivery_validar_Datos
 * stored procedure and returns its status from the first result row. When that row has Activo 1,
 * its email and password columns are returned in the response data; otherwise data is left unset.
 * Any exception becomes an error response with Activo 0.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web.Http;
using APIDelivery.Models;

namespace APIDelivery.Controllers
{
    public class Delivery_validar_DatosController : ApiController
    {
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
        public SqlConnection cnn;

        //url de conexion desde el WEBCONFIG
        private string CadenaConnectionBD()
        {
            string strConexion = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return strConexion;
        }

        [HttpPost]
        [Route("api/[Delivery_validar_Datos]/Find")] 
        public System.Web.Http.Results.JsonResult<Response> ValidarDatos([FromBody] RequestVD request)
        {            
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JsonArray dataJsondet = new JsonArray();
            SqlCommand command = new SqlCommand();           
            Response response = new Response();
            Login login = new Login();
            try
            {
                cnn.Open();
                command.CommandText = "Delivery_validar_Datos";
                command.Connection = cnn;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600;

                command.Parameters.Add(@"@USRNAME", SqlDbType.VarChar).Value = request.nombre;
                command.Parameters.Add(@"@LASTNAME", SqlDbType.VarChar).Value = request.apellido;
                // correo is sent as @ADDRESS, nombre as @USRNAME and apellido as @LASTNAME.
                command.Parameters.Add(@"@ADDRESS", SqlDbType.VarChar).Value = request.correo;                

                SqlDataReader reader = command.ExecuteReader();

                if (reader.Read())
                {
                    response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    response.Message = Convert.ToString(reader["Message"]);
                    response.Activo = Convert.ToInt32(reader["Activo"]);
                    // The email and password columns are read only on this branch, so the
                    // procedure need not return them when Activo is not 1.
                    if (response.Activo == 1)
                    {
                        login.email = Convert.ToString(reader["email"]);
                        login.pass = Convert.ToString(reader["password"]);
                        // The array holds one Login, so data is a one-item list when Activo is 1.
                        dataJsondet.Add(login);
                        response.data = dataJsondet;
                    }
                }

                return Json(response);
            }
            catch (Exception tle)
            {
                if (tle is SqlException || tle is NullReferenceException || tle is Exception)
                {
                    // HResult becomes the response code and Activo 0 marks failure; data keeps
                    // whatever was set before the error.
                    response.ResponseCode = tle.HResult.ToString();
                    response.Message = tle.Message;
                    response.Activo = 0;
                }
                return Json(response);
            }
            finally
            {
                // Closes the connection on both the success and the error path.
                cnn.Close();
            }
        }
        
        public class RequestVD
        {
            public string nombre { get; set; }
            public string apellido { get; set; }
            public string correo { get; set; }
        }
    }
}
