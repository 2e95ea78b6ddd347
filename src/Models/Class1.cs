/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace APIDelivery.Models
{
    public class Class1
    {
    }
}
