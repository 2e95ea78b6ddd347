/*
 * Response envelope of a code, a message and Activo that also returns an integer id_order.
 */
namespace APIDelivery.Models
{
    public class ResponseSOrden
    {
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public int Activo { get; set; }
        public int id_order { get; set; }
    }
}
