/*
 * Registers a new user. It builds a random token, passes the user's details and that token to the
 * Delivery_Registro_nuevo stored procedure, and returns the procedure's status and user fields
 * together with the token. generadorToken draws each character through siguienteIndice, which uses
 * a cryptographic random source and rejection sampling so every alphabet character is equally
 * likely. The token is generated before the database is opened.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_Registro_NuevoController : ApiController
    {
        private string CadenaConnectionBD()
        {
            var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return connectionString;
        }

        /// <summary>
        /// Produces tokenTamanio blocks of sizeBloque characters joined by separador. With 4 and 4
        /// the result has 16 characters plus 3 hyphens, 19 in all, shaped like XXXX-XXXX-XXXX-XXXX.
        /// </summary>
        private string generadorToken()
        {
            int tokenTamanio = 4; //tamaño maximo del token, puede ser independiente al tamaño de cada bloque
            int sizeBloque = 4; //tamaño de cada bloque de caracteres
            char separador = '-';

            StringBuilder token = new StringBuilder();
            // The alphabet has 62 characters: 26 upper-case letters, 26 lower-case letters and 10
            // digits.
            string s = "AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsTtUuVvWwXxYyZz0123456789";
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                for (int j = 0; j < tokenTamanio; j++)
                {
                    for (int i = 0; i < sizeBloque; i++)
                    {
                        int result = siguienteIndice(random, s.Length);
                        token.Append(s[result]);
                    }
                    // Appends a separator after every block except the last.
                    if (j < tokenTamanio - 1) { token.Append(separador); }
                }
            }

            return token.ToString();
        }

        /// <summary>
        /// Returns an index from 0 to maximo-1 with equal chance for each. limite is the largest
        /// multiple of maximo not above 256. For maximo 62 it is 256 - 8 = 248, so bytes 248 to 255
        /// are drawn again, and an accepted byte such as 200 gives 200 % 62 = 14. maximo must be 1
        /// to 256. Above 256, limite is 0 and the loop never ends, and 0 throws
        /// DivideByZeroException.
        /// </summary>
        private static int siguienteIndice(RandomNumberGenerator random, int maximo)
        {
            byte[] buffer = new byte[1];
            int limite = 256 - (256 % maximo);
            do
            {
                random.GetBytes(buffer);
            } while (buffer[0] >= limite);
            return buffer[0] % maximo;
        }

        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/[Delivery_Registro_NuevoController]/Find")]
        public System.Web.Http.Results.JsonResult<APIDelivery.Models.ResponseNewRegistro> WS_Registro_Nuevo([FromBody] RequestRN request)
        {
            var connection = new SqlConnection(CadenaConnectionBD());
            SqlCommand Command = new SqlCommand();
            APIDelivery.Models.ResponseNewRegistro NewRegistro = new APIDelivery.Models.ResponseNewRegistro();
            String token = generadorToken();
            try
            {
                connection.Open();
                Command.CommandText = "Delivery_Registro_nuevo";
                Command.Connection = connection;
                Command.CommandType = CommandType.StoredProcedure;
                Command.CommandTimeout = 600;
                Command.Parameters.Add(new SqlParameter("@nombre_us", System.Data.SqlDbType.VarChar)).Value = request.nombre;
                Command.Parameters.Add(new SqlParameter("@apellido_us", System.Data.SqlDbType.VarChar)).Value = request.apellido;
                Command.Parameters.Add(new SqlParameter("@correo_us", System.Data.SqlDbType.VarChar)).Value = request.correo;
                Command.Parameters.Add(new SqlParameter("@telefono_us", System.Data.SqlDbType.VarChar)).Value = request.telefono;
                // fecha_nacimineto arrives as a string but is bound to a Date parameter. It is
                // converted when the command runs, and an unparsable value throws there and ends
                // in the catch.
                Command.Parameters.Add(new SqlParameter("@fecha_na_us", System.Data.SqlDbType.Date)).Value = request.fecha_nacimineto;
                Command.Parameters.Add(new SqlParameter("@contraseña", System.Data.SqlDbType.VarChar)).Value = request.contraseña;
                Command.Parameters.Add(new SqlParameter("@token", System.Data.SqlDbType.VarChar)).Value = token;
                Command.Parameters.Add(new SqlParameter("@id_perfil", System.Data.SqlDbType.Int)).Value = request.id_perfil;
                SqlDataReader reader = Command.ExecuteReader();
                // Only the first row is read. With no row, the response keeps its fields unset and
                // the token is not copied into it.
                if (reader.Read())
                {
                    NewRegistro.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    NewRegistro.Message = Convert.ToString(reader["Message"]);
                    NewRegistro.Activo = Convert.ToInt32(reader["Activo"]);
                    // The token returned is the one generated here, not a value read back from the
                    // procedure.
                    NewRegistro.token = token;
                    NewRegistro.nombre = Convert.ToString(reader["nombre"]);
                    NewRegistro.apellido = Convert.ToString(reader["apellido"]);
                    NewRegistro.telefono = Convert.ToString(reader["telefono"]);
                    NewRegistro.level_permision = Convert.ToInt32(reader["perfil"]);

                }
                return Json(NewRegistro);
            }
            catch (Exception ee)

            {
                if (ee is SqlException || ee is NullReferenceException || ee is Exception)
                {
                    NewRegistro.ResponseCode = ee.HResult.ToString();
                    NewRegistro.Message = ee.Message;
                    NewRegistro.Activo = 0;
                }
                return Json(NewRegistro);
            }
            finally
            {
                connection.Close();
            }
        }
        #region Request Input
        /// <summary>
        /// Request Input
        /// </summary>
        public class RequestRN
        {
            public string nombre { get; set; }
            public string apellido { get; set; }
            public string correo { get; set; }
            public string telefono { get; set; }
            public string fecha_nacimineto { get; set; }
            public string contraseña { get; set; }
            public int id_perfil { get; set; }
        }
        #endregion
    }
}
