/*
 * Ties an integer order id to latitude and longitude strings.
 */
using System.Web;

namespace APIDelivery.Models
{
    public class Route
    {
        public int id_orden { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
    }
}
