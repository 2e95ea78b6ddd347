/*
 * Exposes a POST endpoint that sends a token and a list of documents, serialized to JSON, to the
 * Delivery_31_Set_Conductor_documentacion stored procedure. Only the first result row is read for
 * the status fields ResponseCode, Message and Activo. Any exception becomes an error response with
 * Activo 0, and the connection is closed in finally on both paths.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using APIDelivery.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APIDelivery.Controllers
{
    public class Delivery_31_Set_Conductor_documentacionController : ApiController
    {
        public string connectionstringprd = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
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
        //url de conexion desde el WEBCONFIG
        private string CadenaConnectionBD()
        {
            string strConexion = ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            return strConexion;
        }

        [HttpPost]
        [Route("api/[Delivery_31_Set_Conductor_documentacionController]/Find")]
        public System.Web.Http.Results.JsonResult<ResponseMenu> Set_Conductor_documentacion([FromBody] Requestdocumentation request)
        {            
            SqlConnection cnn = new SqlConnection(CadenaConnectionBD());
            SqlCommand command = new SqlCommand();           
            ResponseMenu responseOption = new ResponseMenu();
            try
            {
                cnn.Open();
                command.CommandText = "Delivery_31_Set_Conductor_documentacion";
                command.Connection = cnn;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 600; 

                // The list goes to the procedure as one JSON text, e.g. one item gives
                // [{"doc":"a","tipo":1}]; a null list serializes to the text null.
                string DOC = JsonConvert.SerializeObject(request.docs);
                command.Parameters.Add(@"@TOKEN", SqlDbType.VarChar).Value = request.token;
                // NVarChar keeps non-ASCII characters in the document text intact.
                command.Parameters.Add(@"@DOC", SqlDbType.NVarChar).Value = DOC;

                SqlDataReader reader = command.ExecuteReader();

                // Only the first row is read; with no rows the response stays as newly
                // constructed.
                if (reader.Read())
                {
                    responseOption.ResponseCode = Convert.ToString(reader["ResponseCode"]);
                    responseOption.Message = Convert.ToString(reader["Message"]);
                    responseOption.Activo = Convert.ToInt32(reader["Activo"]);                   
                }


                return Json(responseOption);
            }
            catch (Exception tle)
            {
                if (tle is SqlException || tle is NullReferenceException || tle is Exception)
                {
                    // The exception's HResult becomes the response code and Activo 0 marks
                    // failure; data is not touched here.
                    responseOption.ResponseCode = tle.HResult.ToString();
                    responseOption.Message = tle.Message;
                    responseOption.Activo = 0;
                }
                return Json(responseOption);
            }
            finally
            {
                cnn.Close();
            }
        }

        public class Requestdocumentation
        {
            public string token { get; set; }
            public List<Documentation> docs { get; set; }
        }
        /// <summary>
        /// Each item pairs a document text with an integer tipo; both are serialized under these
        /// property names.
        /// </summary>
        public class Documentation 
{ 
    public string doc { get; set; } 
    public int tipo { get; set; } 
}
    }
}
