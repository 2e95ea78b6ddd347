/*
 * Forwards an origin and destination pair to a directions web service and returns the service's
 * JSON reply, parsed and wrapped in a one-element array. The base URL comes from the
 * GoogleMapsDirectionsUrl app setting. The caller supplies the API key in the request. Download or
 * parse failures come back as Activo 0 with an empty data array.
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
using System.Net;

namespace APIDelivery.Controllers
{
    public class Delivery_GoogleMapsAPIController : ApiController
    {

        public class RequestGMCT
        {
            public string key { get; set; }

            public float lat_1 { get; set; }
            public float long_1 { get; set; }
            public float lat_2 { get; set; }
            public float long_2 { get; set; }
        }

        [HttpPost, Route("api/[Delivery_GoogleMapsAPIController]/Find")]
        public JsonResult<ResponseMenu> WS_GoogleMapsAPI([FromBody] RequestGMCT request)
        {


            ResponseMenu response = new ResponseMenu();


            //API DE GOOGLE MAPS
            string url_web = System.Configuration.ConfigurationManager.AppSettings["GoogleMapsDirectionsUrl"] + "?origin=" + request.lat_1 + "," + request.long_1 + "&destination=" + request.lat_2 + "," + request.long_2 + "&key=" + request.key;



            // The URL is built before the try; a missing app setting concatenates as empty,
            // leaving a URL that starts with the query text. The request itself happens inside the
            // try, where network errors are caught.
            try
            {


                response.ResponseCode = "OK";
                response.Message = "APIGoogleMaps";
                response.Activo = 1;

                // DownloadString throws WebException on a network error or an HTTP error status,
                // and the catch turns it into an Activo 0 reply; a successful download is returned
                // as OK whatever status the service reports inside its JSON.
                using (WebClient wc = new WebClient())
                {
                    string json_data = wc.DownloadString(url_web);
                    var deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject(json_data);

                    Newtonsoft.Json.Linq.JArray json2 = new Newtonsoft.Json.Linq.JArray();
                    json2.Add(deserializedData);

                    response.data = json2;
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
