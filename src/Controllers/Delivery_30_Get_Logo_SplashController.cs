/*
 * Returns splash and logo settings for a token from the Delivery_30_Get_Logo_Splash stored
 * procedure. It reads two possible row shapes: a multi-column status row, or a one-column row
 * holding a JSON array as text. Each element of that array overwrites the status fields, and its
 * "data" value is parsed into a JArray for the ResponseMenu's data, so the last element wins. Any
 * exception becomes a ResponseMenu with its HResult, message and Activo 0. The local connection is
 * closed in finally.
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
    public class Delivery_30_Get_Logo_SplashController : ApiController
    {
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;

        public SqlConnection cnn;

        /// <summary>
        /// Shape of a splash entry: image url, color text and an integer appName; the action itself
        /// returns parsed JArray content, not instances of this class.
        /// </summary>
        public class Splash
        {
            public string urlsplash { get; set; }
            public string rgbaColor { get; set; }
            public int appName { get; set; }
        }

        #region ABRIR/CERRAR CONEXIÓN
        /// <summary>
        /// Opens a new connection into cnn on every call; the action uses a local connection
        /// instead.
        /// </summary>
        public void OpenCon()
        {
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


        [System.Web.Http.Route("api/[Delivery_30_Get_Logo_SplashController]/Find")]
        [System.Web.Http.HttpPost]
        public JsonResult<ResponseMenu> Logo_Splash([FromBody] Request30 request)
        {
            SqlConnection cnDB = new SqlConnection(CadenaConnectionBD());


            SqlCommand cmd = new SqlCommand();
            ResponseMenu response = new ResponseMenu();
            // Holds the one-column JSON text; it stays empty if only status rows come back.
            string splash = "";


            try
            {
                cnDB.Open();
                cmd.CommandText = "Delivery_30_Get_Logo_Splash";
                cmd.Connection = cnDB;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                cmd.Parameters.Add(new SqlParameter("@TOKEN", SqlDbType.VarChar)).Value = request.token;



                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // One column means JSON text, more means a status row; if the procedure sends
                    // a status row and then a JSON row, the JSON elements overwrite the first
                    // row's status.
                    if (reader.FieldCount > 1)
                    {
                        response.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                        response.Message = Convert.ToString(reader["Message"]);
                        response.Activo = Convert.ToInt32(reader["Activo"]);
                    }
                    else
                    {
                        splash = Convert.ToString(reader["splash"]);

                        // Dynamic parse; a top-level JSON object instead of an array makes the
                        // JArray assignment throw, which the catch turns into an error response.
                        dynamic array = JsonConvert.DeserializeObject(splash);

                        JArray array64 = new JArray();

                        array64 = array;

                        // Every element replaces ResponseCode, Message, Activo and data, so only
                        // the last element's values survive.
                        for (int i = 0; i < array64.Count; i++)
                        {
                            response.ResponseCode = Convert.ToString(array64[i]["ResponseCode"]);
                            response.Message = Convert.ToString(array64[i]["Message"]);
                            response.Activo = Convert.ToInt32(array64[i]["Activo"]);

                            JArray array64Image = new JArray();

                            // A missing "data" key makes the indexer return null, and ToString
                            // then throws into the catch.
                            dynamic arrayImage = JsonConvert.DeserializeObject(
                                array64[i]["data"].ToString()
                                );

                            array64Image = arrayImage;

                            response.data = array64Image;

                        }

                    }



                }
                // With no rows read, the response keeps the values of a new ResponseMenu.
                return Json(response);
            }
            catch (Exception e)
            {
                // Catches every exception and sets Activo to 0.
                if (e is SqlException ||
                    e is NullReferenceException ||
                    e is Exception)
                {
                    response.ResponseCode = e.HResult.ToString();
                    response.Message = e.Message;
                    response.Activo = 0;
                }

                return Json(response);
            }
            finally
            {
                // Closes the connection after either return value is built.
                cnDB.Close();
            }

        }

        public class Request30
        {
            public string token { get; set; }
        }
    }
}
