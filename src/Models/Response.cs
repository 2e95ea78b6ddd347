/*
 * Two response shapes: ResponseGOS holds only data, while Response adds a code, a message and an
 * integer Activo; data is JsonArray, not JArray.
 */
using Newtonsoft.Json.Linq;

namespace APIDelivery.Models
{
    public class ResponseGOS
    {
        public JsonArray data { get; set; }
    }

    public class Response
    {
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public int Activo { get; set; }
        public JsonArray data { get; set; }
    }
}
