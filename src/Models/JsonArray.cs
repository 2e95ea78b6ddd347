using System.Collections.Generic;

namespace APIDelivery.Models
{
    /// <summary>
    /// List of the model objects a controller answers in data; serialises as a JSON array.
    /// </summary>
    public class JsonArray : List<object>
    {
    }
}
