/*
 * Pairs an email address with a password string in one object.
 */
namespace APIDelivery.Models
{
    public class Recovery
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
