/*
 * Flat row combining company, branch and product data: codes and ids, a name, coordinates as
 * doubles, opening and closing hours, classification name, SKU and SKU name, price and image path.
 */
namespace APIDelivery.Models
{
    public class MenuItems
    {
        public string codigo_empresa { get; set; }
        public int id_empresa { get; set; }
        public string codigo_sucursal { get; set; }
        public string nombre { get; set; }
        public int Id_sucursal { get; set; }
        public double latitud { get; set; }
        public double longitud { get; set; }
        public string hora_apertura { get; set; }
        public string hora_cierre { get; set; }
        public string nombre_producto_clasificacion { get; set; }
        public string sku { get; set; }
        public string nombre_sku { get; set; }
        /// <summary>
        /// The price is a string rather than a number, so any arithmetic on it needs an explicit
        /// parse first.
        /// </summary>
        public string precio_publico { get; set; }
        public string path_imagen { get; set; }
    }
}
