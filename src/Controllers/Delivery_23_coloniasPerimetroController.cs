/*
 * Passes a token, a colonia id, a latitude/longitude pair, a decimal value and a color to the
 * Delivery_23_coloniasPerimetro stored procedure. It returns the procedure's status row as a JSON
 * Response. On success, data is set to a new JsonArray to which nothing is added, so callers get
 * status fields and an empty list. Any exception becomes a Response carrying the exception's
 * HResult and message with Activo 0. The local connection is closed in finally.
 */
using APIDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;

namespace APIDelivery.Controllers
{
    public class Delivery_23_coloniasPerimetroController : ApiController
    {
        /// <summary>
        /// Comes from the "Connection" config entry and is used only by OpenCon; the action builds
        /// its own connection through CadenaConnectionBD.
        /// </summary>
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public SqlConnection cnn;

        #region ABRIR/CERRAR CONEXIÓN
        public void OpenCon()
        {
            // Each call creates a new connection, and a second call replaces the field, so the
            // earlier connection can no longer be reached through cnn.
            cnn = new SqlConnection(connectionstringprd);
            cnn.Open();
        }

        public void CloseCon()
        {
            if (cnn != null)
                cnn.Close();
        }
        #endregion
        private string CadenaConnectionBD()
        {
            string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return ConnectionString;
        }

        [System.Web.Http.Route("api/[Delivery_23_coloniasPerimetroController]/Find")]
        [System.Web.Http.HttpPost]
        public JsonResult<Response> coloniasPerimetro([FromBody] Request23 request)
        {
            

            SqlConnection cnDB = new SqlConnection(CadenaConnectionBD());
            SqlCommand cmd = new SqlCommand();
            // Nothing is added to this array, so data is returned empty.
            JsonArray Json_result = new JsonArray();

            Response respuesta = new Response();

            try
            {
                cnDB.Open();
                cmd.CommandText = "Delivery_23_coloniasPerimetro";
                cmd.Connection = cnDB;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;

                cmd.Parameters.Add(new SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = request.token;
                cmd.Parameters.Add(new SqlParameter("@IDColonia", SqlDbType.Int)).Value = request.id_colonia;
                // Coordinates are sent as VarChar text, so whatever number format the client posts
                // reaches the procedure unchanged.
                cmd.Parameters.Add(new SqlParameter("@Lat", SqlDbType.VarChar)).Value = request.lat;
                cmd.Parameters.Add(new SqlParameter("@Lon", SqlDbType.VarChar)).Value = request.lon;
                // rat is a double in the request; SqlClient converts it to the Decimal parameter
                // type when the command runs.
                cmd.Parameters.Add(new SqlParameter("@Rat", SqlDbType.Decimal)).Value = request.rat;
                cmd.Parameters.Add(new SqlParameter("@Color", SqlDbType.VarChar)).Value = request.color;

                SqlDataReader reader = cmd.ExecuteReader();

                // The last row read sets the status; zero rows leave respuesta as newly
                // constructed.
                while (reader.Read())
                {
                    respuesta.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    respuesta.Message = Convert.ToString(reader["Message"]);
                    // This endpoint reads Activo from a column named Active; if the result set
                    // lacks it, the reader throws and the catch reports the error.
                    respuesta.Activo = Convert.ToInt32(reader["Active"]);
                }
                respuesta.data = Json_result;
                return Json(respuesta);
            }
            catch (Exception e)
            {
                // Every exception matches; Activo becomes 0 and ResponseCode the HResult as
                // decimal text.
                if (e is SqlException ||
                    e is NullReferenceException ||
                    e is Exception)
                {
                    respuesta.ResponseCode = e.HResult.ToString();
                    respuesta.Message = e.Message;
                    respuesta.Activo = 0;
                }

                return Json(respuesta);
            }
            finally
            {
                cnDB.Close();
            }

        }

        public class Request23
        {
            public string token { get; set; }
            public int id_colonia { get; set; }
            public string lat { get; set; }
            public string lon { get; set; }
            /// <summary>
            /// Held as a double here but sent to the procedure as SQL Decimal.
            /// </summary>
            public double rat { get; set; }
            public string color { get; set; }
        }

    }
}
