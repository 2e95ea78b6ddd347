/*
 * Plain data holder pairing a numeric category id with its category name.
 */
namespace APIDelivery.Models
{
    public class Categoria
    {
        public int id_categoria { get; set; }
        public string categoria { get; set; }
    }
}
