/*
 * Response carrying a code, a message and Activo plus the token, nombre, apellido and telefono
 * strings and an integer level_permision for one registration.
 */
namespace APIDelivery.Models
{
    public class ResponseNewRegistro
    {
        public string ResponseCode { get; set; }
        public string Message { get; set; }
        public int Activo { get; set; }
        public string token { get; set; }
        public string nombre { get; set; }
        public string apellido { get; set; }
        public string telefono { get; set; }
        public int level_permision { get; set; }
    }
}
