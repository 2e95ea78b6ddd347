/*
 * Flat record for one order with an int id and folio, a date, and strings for status, semaphore,
 * courier, address, observations and phone.
 */
using System;

namespace APIDelivery.Models
{
    public class InProggress
    {
        public int id_order_g { get; set; }
        public string modelo_vehiculo { get; set; }
        public int folio { get; set; }
        public DateTime fecha { get; set; }
        public string tea { get; set; }
        public string status_viaje { get; set; }
        public string descripcion_viaje { get; set; }
        public string cve_semaforo { get; set; }
        public string semaforo_descripcion { get; set; }
        public string cve_repartidor { get; set; }
        public string name_repartidor { get; set; }
        public string address_delivery { get; set; }
        public string obervations { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// Coordinates here are doubles rather than strings as in Colonia or Repartidor, so a
        /// missing value reads as 0, not null.
        /// </summary>
        public double latitud { get; set; }
        public double longitud { get; set; }
    }
}
