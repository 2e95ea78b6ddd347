/*
 * Describes a company by name, numeric id and category text, with Sucursales kept as an untyped
 * JArray.
 */
using Newtonsoft.Json.Linq;

namespace APIDelivery.Models
{
    public class Empresa
    {
        public string Empresa_Nombre { get; set; }
        public int Id_Empresa { get; set; }
        public string Categoria { get; set; }
        public JArray Sucursales { get; set; }
    }
}
