/*
 * Minimal response envelope: code and message strings plus an integer Activo, with no data.
 */
namespace APIDelivery.Models
{
    public class ResponseProcedure
    {
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public int Activo { get; set; }
    }
}
