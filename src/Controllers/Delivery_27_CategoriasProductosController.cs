/*
 * Lists the product categories available to a token from the Delivery_27_CategoriasProductos
 * stored procedure, returning them as a JSON Response. Every row overwrites ResponseCode, Message
 * and Activo, and rows with Activo 1 also add a Categoria with its id and name. The final status
 * is therefore that of the last row, while data holds only the active rows. A caught exception
 * replaces the status with the HResult, the message and Activo 0, and the connection is closed in
 * finally.
 */
using APIDelivery.Models;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace APIDelivery.Controllers
{
    public class Delivery_27_CategoriasProductosController : ApiController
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
        [Route("api/[Delivery_27_CategoriasProductosController]/Find")]
        public System.Web.Http.Results.JsonResult<Response> CategoriasProductos([FromBody] Request27 request)
        {
            // Local connection that hides the cnn field declared above.
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            JsonArray arreglo = new JsonArray();
            SqlCommand cmd = new SqlCommand();
            Response Respuesta = new Response();
            try
            {
                cnn.Open();
                cmd.CommandText = "Delivery_27_CategoriasProductos";
                cmd.Connection = cnn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandTimeout = 600;
                // The request property tkn is sent as the @TOKEN parameter.
                cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TOKEN", System.Data.SqlDbType.VarChar)).Value = request.tkn;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                // Example: three rows with Activo 1 return three categories. A single row with
                // Activo 0 returns that row's message and an empty data array.
                while (dr.Read())
                {
                    Respuesta.ResponseCode = Convert.ToString(dr["ResponseCode"]);
                    Respuesta.Message = Convert.ToString(dr["Message"]);
                    Respuesta.Activo = Convert.ToInt32(dr["Activo"]);
                    if (Respuesta.Activo == 1)
                    {
                        Categoria categoria = new Categoria();
                        // A NULL id_categoria makes Convert.ToInt32 throw, and the catch block
                        // turns the call into an error response.
                        categoria.id_categoria = Convert.ToInt32(dr["id_categoria"]);
                        // DBNull.ToString gives an empty string, so a NULL category name becomes
                        // "".
                        categoria.categoria = dr["categoria"].ToString();
                        arreglo.Add(categoria);
                    }
                }
                // Assigned after the loop even when no row was active.
                Respuesta.data = arreglo;
                return Json(Respuesta);
            }
            catch (Exception w)
            {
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
        /// JSON request body holding the token under the name tkn.
        /// </summary>
        public class Request27
        {
            public string tkn { get; set; }
        }
    }
}
