/*
 * Same shape as ResponseMenu: a code, a message, an integer Activo and JArray data.
 */
using Newtonsoft.Json.Linq;

namespace APIDelivery.Models
{
  public class ResponseOrden
  {
    public string ResponseCode { get; set; }
    public string Message { get; set; }
    public int Activo { get; set; }
    public JArray data { get; set; }
  }
}
