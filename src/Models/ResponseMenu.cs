/*
 * Response envelope of a code, a message and an integer Activo, whose data is a Newtonsoft JArray.
 */
using Newtonsoft.Json.Linq;

namespace APIDelivery.Models
{
    public class ResponseMenu
    {
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public int Activo { get; set; }
        public JArray data { get; set; }
    }
}
