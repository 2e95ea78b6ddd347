/*
 * Pairs a courier id with an order id, a double distance, a branch string and an int disponible
 * value.
 */
using Newtonsoft.Json.Linq;

namespace APIDelivery.Models
{
    public class ListaOrdenes
    {
        public int id_repartidor { get; set; }
        public double distancia { get; set; }
        public int id_orden { get; set; }
        public string suc { get; set; }
        public int disponible { get; set; }
    }
}
