using System.Web;

namespace APIDelivery.Models
{
    /// <summary>
    /// logeado and id_perfil are ints, so missing values read as 0, not null.
    /// </summary>
    public class Login
    {
        public string nombre { get; set; }
        public string apellido { get; set; }
        public string email { get; set; }
        public string pass { get; set; }
        public string foto { get; set; }
        public string tokken { get; set; }
        public int logeado { get; set; }
        public int id_perfil { get; set; }
        public string perfil { get; set; }
        public string id_google { get; set; }
    }
}
