/*
 * Carries trip status, send time, stopped time and tea values, all as plain strings.
 */
using System.Web;

namespace APIDelivery.Models
{
    public class GetinProggress
    {
        public string status_viaje { get; set; }
        public string send_time { get; set; }
        public string time_stopped { get; set; }
        public string tea { get; set; }
    }
}
