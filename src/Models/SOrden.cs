/*
 * Wraps a single integer order id; an absent value reads as 0.
 */
using System.Web;

namespace APIDelivery.Models
{
    public class SOrden
    {
        public int id_orden { get; set; }
    }
}
