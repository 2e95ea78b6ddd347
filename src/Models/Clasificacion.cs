/*
 * Groups a list of Productos under one classification name string.
 */
using System.Collections.Generic;

namespace APIDelivery.Models
{
    public class Clasificacion
    {
        public string Clasificacion_Nombre { get; set; }
        public List<Productos> productos { get; set; }
    }
}
