/*
 * Holds a name plus latitude and longitude, both kept as strings.
 */
namespace APIDelivery.Models
{
    public class Colonia
    {
        public string Nombre { get; set; }
        public string Latitud { get; set; }
        public string Longitud { get; set; }
    }
}
