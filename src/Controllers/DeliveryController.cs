namespace APIDelivery.Controllers
{
    /// <summary>
    /// Imported with using static by several controllers; nothing is used from it.
    /// </summary>
    public class DeliveryController
    {
    }
}
