/*
 * Checks the courier endpoints: setting and listing driver positions, filtering couriers by
 * status, and tracking an order's package positions and route. It also covers ranking the nearest
 * couriers of a waiting order and storing driver documents. Users and orders are created fresh in
 * each test, and the lists are shared with other tests. Assertions therefore pick this test's rows
 * out by id through WithId or a filter. Each test ends by sending an unknown token and expecting
 * Activo 0.
 */
using System.Text.Json.Nodes;

namespace APIDelivery.Tests;

public class CourierTests
{
    /// <summary>
    /// Returns the single item whose field equals id, or null when none matches. A duplicated row
    /// makes SingleOrDefault throw and fails the test.
    /// </summary>
    static JsonNode WithId(JsonNode list, string field, int id) =>
        list.AsArray().SingleOrDefault(item => (int)item[field] == id);

    [Fact]
    public async Task DriverPositionShowsInTheCourierList()
    {
        var courier = await User.RegisterCourier();
        // Coordinates are sent as strings and read back as the same strings, so 25.5701 keeps its
        // four decimals.
        var set = await Api.Find("Delivery_26_SetDriverPositionController", new { token = courier.Token, lat = "25.5701", lon = "-103.4102" });
        Assert.Equal(1, (int)set["Activo"]);

        var list = await Api.Find("Delivery_24_GetRepartidoresController", new { token = courier.Token });
        var me = WithId(list["data"], "Id", await courier.Id());
        Assert.Equal("Raúl Soto", (string)me["Nombre"]);
        // After a position is set the courier shows Status 1, the value the status filter below
        // treats as the list of available couriers.
        Assert.Equal(1, (int)me["Status"]);
        Assert.Equal("25.5701", (string)me["Latitud"]);
        Assert.Equal("-103.4102", (string)me["Longitud"]);

        Assert.Equal(0, (int)(await Api.Find("Delivery_26_SetDriverPositionController", new { token = "no-such-token", lat = "1", lon = "1" }))["Activo"]);
        Assert.Equal(0, (int)(await Api.Find("Delivery_24_GetRepartidoresController", new { token = "no-such-token" }))["Activo"]);
    }

    [Fact]
    public async Task ExternalUserListKeepsTheCouriersOfTheGivenStatus()
    {
        var courier = await User.RegisterCourier();
        await Api.Find("Delivery_26_SetDriverPositionController", new { token = courier.Token, lat = "25.1", lon = "-103.1" });
        int id = await courier.Id();

        var available = await Api.Find("Delivery_15_externalUserController", new { token = courier.Token, Status = 1 });
        Assert.Equal("25.1", (string)WithId(available["data"], "id_repa", id)["lat"]);
        var busy = await Api.Find("Delivery_15_externalUserController", new { token = courier.Token, Status = 2 });
        // This courier holds no order, so it is missing from the Status 2 list and WithId returns
        // null.
        Assert.Null(WithId(busy["data"], "id_repa", id));
        Assert.Equal(0, (int)(await Api.Find("Delivery_15_externalUserController", new { token = "no-such-token", Status = 1 }))["Activo"]);
    }

    [Fact]
    public async Task PositionsSentOnAnOrderAreItsPackagePositionsAndRoute()
    {
        var client = await User.RegisterClient();
        var courier = await User.RegisterCourier();
        // The order is delivered to 25.61,-103.39, the point the route stop reports later.
        int id = await (await Branch.Create()).Order(client, 25.61, -103.39);
        // The courier takes the order first, so the positions sent afterwards carry this order's
        // id_orden.
        await Api.Find("Delivery_Repartidor_Asignacion_OrdenController", new { token = courier.Token, id_orden = id });

        foreach (var (lon, lat) in new[] { ("-103.40", "25.58"), ("-103.39", "25.60") })
        {
            // The latitude travels in the lan field, and both points share the same fixed time.
            var sent = await Api.Find("Delivery_17_SendUserPositionController", new { token = courier.Token, lon, lan = lat, time = "2026-12-14 10:00:00" });
            Assert.Equal(1, (int)sent["Activo"]);
        }
        var positions = await Api.Find("Delivery_18_getpackagePositionController", new { token = client.Token, folio = id });
        // The points come back in the order they were sent.
        Assert.Equal(new[] { "25.58", "25.60" }, positions["data"].AsArray().Select(p => (string)p["lat"]));
        Assert.All(positions["data"].AsArray(), p => Assert.Equal(id, (int)p["id_orden"]));

        var route = await Api.Find("Delivery_16_externalUserController", new { token = courier.Token });
        var stop = Assert.Single(route["data"].AsArray());
        Assert.Equal(id, (int)stop["id_orden"]);
        // The latitude arrives as a string, is parsed and is compared to three decimals.
        Assert.Equal(25.61, double.Parse((string)stop["lat"]), 3);

        // A client with no part in the order is refused its positions. The order's own client is
        // refused the route, which answers only for a courier token.
        var stranger = await User.RegisterClient();
        Assert.Equal(0, (int)(await Api.Find("Delivery_18_getpackagePositionController", new { token = stranger.Token, folio = id }))["Activo"]);
        Assert.Equal(0, (int)(await Api.Find("Delivery_16_externalUserController", new { token = client.Token }))["Activo"]);
        Assert.Equal(0, (int)(await Api.Find("Delivery_17_SendUserPositionController", new { token = "no-such-token", lon = "1", lan = "1", time = "x" }))["Activo"]);
    }

    [Fact]
    public async Task NearestCouriersOfAWaitingOrderComeNearestFirst()
    {
        var client = await User.RegisterClient();
        // The branch sits at 24.0,-104.0. The far courier is placed at 24.5 and the near one at
        // 24.01, both on the same longitude.
        var branch = await Branch.Create(24.0, -104.0);
        int id = await branch.Order(client);
        var far = await User.RegisterCourier();
        var near = await User.RegisterCourier();
        await Api.Find("Delivery_26_SetDriverPositionController", new { token = far.Token, lat = "24.5", lon = "-104.0" });
        await Api.Find("Delivery_26_SetDriverPositionController", new { token = near.Token, lat = "24.01", lon = "-104.0" });

        var reply = await Api.Find("Delivery_Repartidores_Mas_Cercanos_ListaController", new { token = client.Token });
        Assert.Equal(1, (int)reply["Activo"]);
        int nearId = await near.Id(), farId = await far.Id();
        // Keeps only rows for this order and these two couriers, since other tests' orders and
        // couriers share the reply.
        var mine = reply["data"].AsArray().Where(r => (int)r["id_orden"] == id && (int)r["id_repartidor"] is var c && (c == nearId || c == farId)).ToList();
        Assert.Equal(new[] { nearId, farId }, mine.Select(r => (int)r["id_repartidor"]));
        // 0.01 degree of latitude is about 111.2 km / 100 = 1.112 km, checked to two decimals, so
        // distancia is the courier's distance in kilometres.
        Assert.Equal(1.112, (double)mine[0]["distancia"], 2);
        Assert.Equal(branch.Code, (string)mine[0]["suc"]);
        Assert.Equal(1, (int)mine[0]["disponible"]);

        Assert.Equal(0, (int)(await Api.Find("Delivery_Repartidores_Mas_Cercanos_ListaController", new { token = "no-such-token" }))["Activo"]);
    }

    [Fact]
    public async Task DriverDocumentsComeBackAsStored()
    {
        var courier = await User.RegisterCourier();
        // 30000 bytes cycling through 0 to 255 encode to 30000 / 3 * 4 = 40000 Base64 characters.
        // The test then compares the whole string, so a truncated document fails.
        string scan = Convert.ToBase64String(Enumerable.Range(0, 30000).Select(i => (byte)i).ToArray());
        var set = await Api.Find("Delivery_31_Set_Conductor_documentacionController", new
        {
            token = courier.Token, docs = new[] { new { doc = scan, tipo = 1 }, new { doc = "licencia", tipo = 2 } },
        });
        Assert.Equal(1, (int)set["Activo"]);

        var get = await Api.Find("Delivery_29_Get_Conductor_documentacionController", new { token = courier.Token });
        Assert.Equal(1, (int)get["Activo"]);
        Assert.Equal(scan, (string)get["data"][0]["doc"]);
        // Documents come back in the sent order with their tipo, so the second one has tipo 2.
        Assert.Equal(2, (int)get["data"][1]["tipo"]);

        Assert.Equal(0, (int)(await Api.Find("Delivery_29_Get_Conductor_documentacionController", new { token = "no-such-token" }))["Activo"]);
        Assert.Equal(0, (int)(await Api.Find("Delivery_31_Set_Conductor_documentacionController", new { token = "no-such-token", docs = Array.Empty<object>() }))["Activo"]);
    }
}
