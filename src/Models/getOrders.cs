/*
 * Holds a semaphore code and description plus the send time, stopped time and tea, all as strings.
 */
namespace APIDelivery.Models
{
    public class getOrders
    {
        public string cve_semaforo { get; set; }
        public string semaforo_descripcion { get; set; }
        public string send_time { get; set; }
        public string time_stopped { get; set; }
        public string tea { get; set; }
    }
}
