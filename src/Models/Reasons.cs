/*
 * Holds an integer reason id alongside a reason code and description.
 */
using System.Web;

namespace APIDelivery.Models
{
    public class Reasons
    {
        public int id_reason { get; set; }
        public string cve_reason { get; set; }
        public string desc_reason { get; set; }
    }
}
