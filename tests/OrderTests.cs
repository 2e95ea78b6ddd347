/*
 * Follows orders through their endpoints. These cover a client's open orders, a courier taking and
 * freeing an order, ending it, listing completed trips, cancelling, the reason list and courier
 * ratings. OpenOrders is the shared read of a client's open orders and is called after each step
 * to see that step's effect. Some effects are also read straight from the usuarios table. Steps
 * within a test must keep their order, because each relies on the state the previous one left, for
 * example the courier being assigned before it is freed.
 */
using System.Text.Json.Nodes;

namespace APIDelivery.Tests;

public class OrderTests
{
    /// <summary>
    /// Each client is newly registered, so its open orders hold only what the test created.
    /// </summary>
    static Task<JsonNode> OpenOrders(User client) => Api.Find("Delivery_00_GetOrderController", new { token = client.Token });

    [Fact]
    public async Task OneOrderFromStartToEnd()
    {
        var client = await User.RegisterClient();
        var courier = await User.RegisterCourier();
        var branch = await Branch.Create();

        int id = await branch.Order(client);
        var open = await OpenOrders(client);
        Assert.Equal(1, (int)open["Activo"]);
        var order = Assert.Single(open["data"].AsArray());
        Assert.Equal(id, (int)order["id_orden"]);
        // A fresh order carries a package with id_paquetes 3, no products or complements, and no
        // assigned courier.
        Assert.Equal(3, (int)order["paquetes"][0]["id_paquetes"]);
        Assert.Empty(order["productos_u"].AsArray());
        Assert.Empty(order["complementos"].AsArray());
        Assert.Null(order["repartidorAsignado"]);

        var taken = await Api.Find("Delivery_Repartidor_Asignacion_OrdenController", new { token = courier.Token, id_orden = id });
        Assert.Equal(1, (int)taken["Activo"]);
        order = (await OpenOrders(client))["data"][0];
        Assert.Equal(await courier.Id(), (int)order["repartidorAsignado"]["id_repartidor"]);
        // Taking the order sets the courier's status_repartidor to 2, and freeing it below sets it
        // back to 1.
        Assert.Equal(2, Convert.ToInt32(await Db.Execute("SELECT status_repartidor FROM usuarios WHERE token = @p0", courier.Token)));

        var freed = await Api.Find("Delivery_Repartidor_LiberarController", new { token = courier.Token });
        Assert.Equal(1, (int)freed["Activo"]);
        Assert.Equal(1, Convert.ToInt32(await Db.Execute("SELECT status_repartidor FROM usuarios WHERE token = @p0", courier.Token)));

        // State 5 closes the order; this endpoint takes capitalised field names such as Token and
        // Folio.
        var ended = await Api.Find("Delivery_11_EndOrderController", new { Token = courier.Token, Folio = id, State = 5, Cve_reason = 1, Rate = 5 });
        Assert.Equal(1, (int)ended["Activo"]);
        Assert.Empty((await OpenOrders(client))["data"].AsArray());

        var complete = await Api.Find("Delivery_07_CompleteController", new { token = client.Token });
        var done = Assert.Single(complete["data"].AsArray());
        Assert.Equal(id, (int)done["folio"]);
        Assert.Equal("Terminado", (string)done["status_viaje"]);
        Assert.Equal("Raúl Soto", (string)done["name_repartidor"]);
        // Reason 1 sent on ending shows up as Entregado sin novedad in the obervations field.
        Assert.Equal("Entregado sin novedad", (string)done["obervations"]);
        Assert.NotEqual(DateTime.MinValue, (DateTime)done["fecha"]);

        var cancel = await Api.Find("Delivery_12_CancelController", new { token = client.Token, folio = id });
        // Once the order has ended, cancelling it is refused.
        Assert.Equal(0, (int)cancel["Activo"]);
    }

    [Fact]
    public async Task StartTakeAndEndRefuseWhatTheyMayNotDo()
    {
        var client = await User.RegisterClient();
        var courier = await User.RegisterCourier();
        var branch = await Branch.Create();
        int id = await branch.Order(client);

        // A start request with an unknown token is refused and echoes id_order 0.
        var start = await Api.Find("Delivery_10_StartOrderController", new { id_order = 0, Token = "no-such-token", sucursal = branch.Code });
        Assert.Equal(0, (int)start["Activo"]);
        Assert.Equal(0, (int)start["id_order"]);
        // Id -1 matches no order, and a client token may not take a real one either.
        var take = await Api.Find("Delivery_Repartidor_Asignacion_OrdenController", new { token = courier.Token, id_orden = -1 });
        Assert.Equal(0, (int)take["Activo"]);
        var clientTakes = await Api.Find("Delivery_Repartidor_Asignacion_OrdenController", new { token = client.Token, id_orden = id });
        Assert.Equal(0, (int)clientTakes["Activo"]);
        // An end request with State 4 sent with the client's token is refused.
        var notClosing = await Api.Find("Delivery_11_EndOrderController", new { Token = client.Token, Folio = id, State = 4, Cve_reason = 1, Rate = 5 });
        Assert.Equal(0, (int)notClosing["Activo"]);
        // None of the refused calls changed the order, so it is still the client's only open
        // order.
        Assert.Single((await OpenOrders(client))["data"].AsArray());
    }

    [Fact]
    public async Task ClientCancelsOnlyItsOwnOpenOrder()
    {
        var client = await User.RegisterClient();
        var other = await User.RegisterClient();
        int id = await (await Branch.Create()).Order(client);

        // Another client's cancel is refused and leaves the order open, so the owner's cancel that
        // follows can succeed.
        var foreign = await Api.Find("Delivery_12_CancelController", new { token = other.Token, folio = id });
        Assert.Equal(0, (int)foreign["Activo"]);
        var own = await Api.Find("Delivery_12_CancelController", new { token = client.Token, folio = id });
        Assert.Equal(1, (int)own["Activo"]);
        Assert.Empty((await OpenOrders(client))["data"].AsArray());
        var complete = await Api.Find("Delivery_07_CompleteController", new { token = client.Token });
        // The cancelled order moves to the completed list with status_viaje Cancelado.
        Assert.Equal("Cancelado", (string)complete["data"][0]["status_viaje"]);
    }

    [Fact]
    public async Task ReasonsAreListedForAValidToken()
    {
        var client = await User.RegisterClient();
        var reply = await Api.Find("Delivery_09_getReasonController", new { token = client.Token });
        Assert.Equal(1, (int)reply["Activo"]);
        // The reason with code NOE must be among the listed reasons.
        Assert.Contains(reply["data"].AsArray(), reason => (string)reason["cve_reason"] == "NOE");

        reply = await Api.Find("Delivery_09_getReasonController", new { token = "no-such-token" });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.Empty(reply["data"].AsArray());
    }

    [Fact]
    public async Task DailyRateIsTheAverageOfTheDaysRatings()
    {
        var courier = await User.RegisterCourier();
        foreach (var rate in new[] { 4, 5 })
        {
            // Ratings of 4 and 5 given on the same day average to (4 + 5) / 2 = 4.5 as DailyRate.
            var put = await Api.Find("Delivery_14_Calificacion_Put_PromedioController", new { token = courier.Token, rate, msg = "Buen servicio" });
            Assert.Equal(1, (int)put["Activo"]);
        }
        var average = await Api.Find("Delivery_14_Calificacion_PromedioController", new { token = courier.Token });
        Assert.Equal(4.5, (double)average["data"][0]["DailyRate"]);

        average = await Api.Find("Delivery_14_Calificacion_PromedioController", new { token = "no-such-token" });
        Assert.Equal(0, (int)average["Activo"]);
    }
}
