/*
 * Holds a name and a numeric id with string latitude and longitude values.
 */
namespace APIDelivery.Models
{
    public class ExternalUserList
    {
        public string name { get; set; }
        public int id_repa { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
    }
}
