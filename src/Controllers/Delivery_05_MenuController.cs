/*
 * Returns the menu entries a token may use in an application, taken from the Delivery_05_Menu
 * stored procedure, as a JSON Response. Each row's orden column decides how the row is used. A row
 * with orden 1 supplies the response status. A row with orden 2 becomes one Menu entry, and its
 * ResponseCode, Message and Activo columns are reused as the entry's key, name and access flag.
 * Every row is read, so data holds all orden 2 rows and the status comes from the last orden 1
 * row. Errors become a Response with the HResult, the message and Activo 0.
 */
using APIDelivery.Models;
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Net.Http;
using System.Web.Http;
using System.Data;

namespace APIDelivery.Controllers
{
    public class Delivery_05_MenuController : ApiController
    {
        public String connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
        public SqlConnection cnn;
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
        private string CadenaConnectionBD()
        {
            string CadenaConn = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return CadenaConn;
        }
        [HttpPost]
        [Route("api/[Delivery_05_MenuController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> WS_Menu([FromBody] Request05 request)
        {
            // Local connection that hides the cnn field; OpenCon and CloseCon are not used by this
            // action.
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());

            SqlCommand cmd = new SqlCommand();

            JsonArray arreglo = new JsonArray();
            Response Respuesta = new Response();
            try
            {
                cnn.Open();
                cmd.CommandText = "Delivery_05_Menu";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Token", System.Data.SqlDbType.VarChar)).Value = request.token;
                // An idApp missing from the JSON body binds as 0 and is sent to the procedure as
                // 0.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdApp", System.Data.SqlDbType.Int)).Value = request.idApp;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                // Rows whose orden is neither 1 nor 2 are skipped. Example: rows with orden 1, 2,
                // 2 produce a status from the first row and two Menu entries.
                while (dr.Read())
                {
                    if (Convert.ToInt32(dr["orden"]) == 1)
                    {
                        Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                        Respuesta.Message = Convert.ToString(dr["Message"]);
                        Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    }
                    if (Convert.ToInt32(dr["orden"]) == 2)
                    {
                        Menu menu = new Menu();
                        // Same columns as the status row, but here they hold the object key,
                        // object name and access flag of a menu item.
                        menu.cve_object = Convert.ToString(dr["ResponseCode"]);
                        menu.obj_name = Convert.ToString(dr["Message"]);
                        menu.access_flag = Convert.ToInt32(dr["Activo"]);
                        arreglo.Add(menu);
                    }
                }
                // Assigned after the loop, so a successful call with no orden 2 rows still returns
                // data as an empty array.
                Respuesta.data = arreglo;
                return Json(Respuesta);
            }
            catch (Exception w)
            {
                // The error response keeps any menu entries read before the failure out of data,
                // because data is set only after the loop finishes.
                if (w is System.Data.SqlClient.SqlException || w is System.NullReferenceException || w is Exception)
                {
                    Respuesta.ResponseCode = w.HResult.ToString();
                    Respuesta.Message = w.Message;
                    Respuesta.Activo = 0;
                }
                return Json(Respuesta);
            }
            finally
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// JSON request body; idApp is sent as Int and token as VarChar.
        /// </summary>
        public class Request05
        {
            public int idApp { get;set; }
            public string token { get; set; }
        }
    }
}
