/*
 * Reads a JSON file from the web application's root and returns its parsed content wrapped in a
 * one-element array. The requested num_gif picks the file path, Json.NET parses the file text, and
 * the result goes into the data field of a response already marked OK. Any failure, including an
 * unknown number or a missing or malformed file, is reported with Activo 0 and an empty data
 * array.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using APIDelivery.Models;
using Newtonsoft.Json;
using System.Web.UI.WebControls;
using Newtonsoft.Json.Linq;
using System.Web.Http.Results;
using System.IO;

namespace APIDelivery.Controllers
{
    public class Delivery_GIFController : ApiController
    {

        /// <summary>
        /// POST body that selects by number which file to load.
        /// </summary>
        public class RequestIC
        {
            public int num_gif { get; set; }
        }

        [HttpPost, Route("api/[Delivery_GIFController]/Find")]
        public JsonResult<ResponseMenu> WS_GIF([FromBody] RequestIC request)
        {


            ResponseMenu response = new ResponseMenu();
            //Array para enviar los valores obtenidos a la aplicación
            JArray jsonin = new JArray();

            //Path de las imagenes
            string path = "";

            try
            {

                // Success values are set before the file is read; the catch overwrites them if
                // reading or parsing fails.
                response.ResponseCode = "OK";
                response.Message = "Img-CargandoDatos";
                response.Activo = 1;



                // Values 1 to 5 all map to the same virtual path. Any other value leaves path
                // empty, File.OpenText then throws ArgumentException, and the catch answers with
                // Activo 0.
                if (request.num_gif == 1)
                {
                    path = System.Web.Hosting.HostingEnvironment.MapPath("~/prueba3.json");
                }
                if (request.num_gif == 2)
                {
                    path = System.Web.Hosting.HostingEnvironment.MapPath("~/prueba3.json");
                }
                if (request.num_gif == 3)
                {
                    path = System.Web.Hosting.HostingEnvironment.MapPath("~/prueba3.json");
                }
                if (request.num_gif == 4)
                {
                    path = System.Web.Hosting.HostingEnvironment.MapPath("~/prueba3.json");
                }
                if (request.num_gif == 5)
                {
                    path = System.Web.Hosting.HostingEnvironment.MapPath("~/prueba3.json");
                }




                using (StreamReader sr = File.OpenText(path))
                {
                    string json_data = sr.ReadToEnd();
                    // The non-generic DeserializeObject yields a JToken tree, so the file may hold
                    // an object or an array; either one is passed through unchanged as the single
                    // element of jsonin.
                    var deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject(json_data);

                    jsonin.Add(deserializedData);
                    response.data = jsonin;

                }

                return Json(response);

            }
            catch (Exception e)
            {
                response.ResponseCode = Convert.ToString(e.HResult);
                response.Message = e.Message;
                response.Activo = 0;
                response.data = new Newtonsoft.Json.Linq.JArray();

                return Json(response);


            }



        }




    }
}
