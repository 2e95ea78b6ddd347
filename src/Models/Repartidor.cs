/*
 * Courier record with a name, an integer status and id, and coordinates kept as strings.
 */
namespace APIDelivery.Models
{
    public class Repartidor
    {
        public string Nombre { get; set; }
        public int Status { get; set; }
        public int Id { get; set; }
        public string Latitud { get; set; }
        public string Longitud { get; set; }
    }
}
