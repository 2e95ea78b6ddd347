/*
 * Wraps one string, orden_client, as the object's only member.
 */
namespace APIDelivery.Models
{
    public class orden
    {
        public string orden_client { get; set; }
    }
}
