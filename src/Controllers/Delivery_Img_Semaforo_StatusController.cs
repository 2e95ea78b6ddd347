/*
 * Maps an order status number to a pair of image URLs and returns them as a one-element JSON array
 * holding an object with path_img and path_status. The switch chooses the two URLs, a JSON string
 * is assembled by concatenation, and Json.NET parses it back into an object for the data field.
 * Unknown numbers still return ResponseCode OK and Activo 1, with both paths set to the text
 * ERROR. Callers must therefore check the path values rather than the status fields.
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

namespace APIDelivery.Controllers
{
    public class Delivery_Img_Semaforo_StatusController : ApiController
    {

        /// <summary>
        /// POST body; num_status is expected in the range 1 to 7.
        /// </summary>
        public class RequestISSC
        {
            public int num_status { get; set; }
        }

        [HttpPost, Route("api/[Delivery_Img_Semaforo_StatusController]/Find")]
        public JsonResult<ResponseMenu> WS_Img_Semaforo_Status([FromBody] RequestISSC request)
        {


            ResponseMenu response = new ResponseMenu();
            //Array para enviar los valores obtenidos a la aplicación
            JArray jsonin = new JArray();

            //Path de las imagenes
            string path = "";
            string path2 = "";
            object deserializedData;

            try
            {

                // Success values are set up front; only a parse failure inside the try reaches the
                // catch and replaces them.
                response.ResponseCode = "OK";
                response.Message = "Img-Status";
                response.Activo = 1;

                // Every case, including default, sets both URLs, so path and path2 never keep
                // their empty initial values after the switch.
                switch (request.num_status)
                {
                    //  Asignando 
                    case 1:
                        path = "http://delivery-images.example/imagenes/img-status/asignando.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/asignando1.png";

                        break;

                    //  Recolecta 
                    case 2:
                        path = "http://delivery-images.example/imagenes/img-status/recolecta.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/recolecta2.png";

                        break;

                    //  En Cola 
                    case 3:
                        path = "http://delivery-images.example/imagenes/img-status/en%20cola.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/en%20cola3.png";

                        break;

                    //  En progreso 
                    case 4:
                        path = "http://delivery-images.example/imagenes/img-status/en%20progreso.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/en%20progreso4.png";

                        break;

                    //  Terminado 
                    case 5:
                        path = "http://delivery-images.example/imagenes/img-status/terminado.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/terminado5.png";

                        break;

                    //  No Entregado 
                    case 6:
                        path = "http://delivery-images.example/imagenes/img-status/no%20entregado.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/no%20entregado6.png";

                        break;

                    //  Cancelado 
                    case 7:
                        path = "http://delivery-images.example/imagenes/img-status/cancelado.png";
                        path2 = "http://delivery-images.example/imagenes/img-status/cancelado7.png";

                        break;



                    // Numbers outside 1 to 7, including 0 and negatives, fall here, and the reply
                    // stays marked OK.
                    default:
                        path = "ERROR";
                        path2 = "ERROR";

                        break;
                }



                // The URLs are placed between quotes without escaping, which parses because none
                // of them contains a quote or backslash. For num_status 1 the text is
                // {"path_img":"<first URL>","path_status":"<second URL>"}, which parses into a
                // JObject.
                var jsonimgs = "{\"path_img\":\"" + path + "\",\"path_status\":\"" + path2 + "\"}";
                deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonimgs);

                // On the success path, data always ends up with exactly one element.
                jsonin.Add(deserializedData);
                response.data = jsonin;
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
