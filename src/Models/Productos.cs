/*
 * Holds one product's key, name, price and banner, all as strings.
 */
namespace APIDelivery.Models
{
    public class Productos
    {
        public string Clave { get; set; }
        public string Nombre { get; set; }
        public string Precio { get; set; }
        public string Banner { get; set; }
    }
}
