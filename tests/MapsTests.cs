/*
 * Checks the directions endpoint, which takes two points and a key and returns the map service's
 * reply inside data. The tests cover a normal route and an empty key whose denial is passed
 * through. A third test calls StandIn.Stop("GoogleMaps") so the outgoing call fails, and restarts
 * it in finally so later tests do not find it stopped.
 */
namespace APIDelivery.Tests;

public class MapsTests
{
    /// <summary>
    /// The points are sent as floats, so the start latitude is compared only to three decimals
    /// below.
    /// </summary>
    static object Trip(string key) => new { key, lat_1 = 25.5393f, long_1 = -103.4480f, lat_2 = 25.5738f, long_2 = -103.3781f };

    [Fact]
    public async Task DirectionsBetweenTwoPointsCarryTheirDistance()
    {
        var reply = await Api.Find("Delivery_GoogleMapsAPIController", Trip("K"));
        Assert.Equal(1, (int)reply["Activo"]);
        var leg = reply["data"][0]["routes"][0]["legs"][0];
        Assert.Equal("OK", (string)reply["data"][0]["status"]);
        // The leg distance is in metres and is accepted within a range rather than as one exact
        // value.
        Assert.InRange((int)leg["distance"]["value"], 7980, 8005);
        Assert.Equal(25.5393, (double)leg["start_location"]["lat"], 3);
    }

    [Fact]
    public async Task AnEmptyKeyPassesOnTheDenial()
    {
        var reply = await Api.Find("Delivery_GoogleMapsAPIController", Trip(""));
        // The endpoint still answers Activo 1; the denial shows only in the status it passes on.
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.Equal("REQUEST_DENIED", (string)reply["data"][0]["status"]);
    }

    [Fact]
    public async Task WithTheStandInStoppedTheCallAnswersTheWebException()
    {
        StandIn.Stop("GoogleMaps");
        try
        {
            var reply = await Api.Find("Delivery_GoogleMapsAPIController", Trip("K"));
            // When the call fails the endpoint answers Activo 0 with a message and an empty data
            // array.
            Assert.Equal(0, (int)reply["Activo"]);
            Assert.NotEmpty((string)reply["Message"]);
            Assert.Empty(reply["data"].AsArray());
        }
        finally
        {
            StandIn.Start("GoogleMaps");
            // The restart and the two-second pause run even when an assertion above fails.
            await Task.Delay(2000);
        }
    }
}
