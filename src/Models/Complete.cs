/*
 * Flat order record with an int id and folio, a date, and strings for vehicle, courier, address,
 * trip description, observations, semaphore, status, tea and image.
 */
using System;

namespace APIDelivery.Models
{
    public class Complete
    {
        public int id_order_g { get; set; }
        public string modelo_vehiculo { get; set; }
        public int folio { get; set; }
        /// <summary>
        /// fecha is a non-nullable DateTime, so an absent value stays DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime fecha { get; set; }
        public string name_repartidor { get; set; }
        public string address_delivery { get; set; }
        public string descripcion_viaje { get; set; }
        public string obervations { get; set; }
        public string cve_semaforo { get; set; }
        public string semaforo_descripcion { get; set; }
        public string status_viaje { get; set; }
        public string tea { get; set; }
        public string image { get; set; }
    }
}
