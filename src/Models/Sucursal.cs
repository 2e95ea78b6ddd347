/*
 * Branch record with a code, name and id, string coordinates, and opening and closing times,
 * nesting a list of Clasificacion, each of which holds Productos.
 */
using System.Collections.Generic;

namespace APIDelivery.Models
{
    public class Sucursal
    {
        public string Codigo_Sucursal { get; set; }
        public string Sucursal_Nombre { get; set; }
        public int Id_Sucursal { get; set; }
        public string sucursalLat { get; set; }
        public string sucursalLong { get; set; }
        public string sucursalApertura { get; set; }
        public string sucursalCierre { get; set; }
        public List<Clasificacion> Clasificaciones { get; set; }
    }
}
