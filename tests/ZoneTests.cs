/*
 * Checks the colonia zone endpoints and the call-centre order flow. Zones are stored with their
 * points, read back through two list endpoints with swiitch, given a perimeter and a driver, then
 * deleted. Call-centre orders are handed in, passed on to pedidos and cancelled from each side.
 * NewColoniaId supplies fresh random ids for colonias and call-centre orders. Rows are then found
 * by id in lists shared with other tests.
 */
using System.Text.Json.Nodes;

namespace APIDelivery.Tests;

public class ZoneTests
{
    /// <summary>
    /// Next excludes its upper bound, so the largest id is int.MaxValue - 1 and the callers' + 1
    /// cannot overflow. The random range makes a clash with ids left by earlier runs unlikely.
    /// </summary>
    static int NewColoniaId() => Random.Shared.Next(1_000_000, int.MaxValue);

    /// <summary>
    /// Returns the colonia with that id from the chosen list endpoint, or null when it is not
    /// listed; a duplicate throws.
    /// </summary>
    static async Task<JsonNode> Colonia(string route, User admin, bool swiitch, int id) =>
        (await Api.Find(route, new { token = admin.Token, swiitch }))["data"].AsArray()
            .SingleOrDefault(c => (int)c["id_colonia"] == id);

    /// <summary>
    /// Stores one zone with its points sent as Latitud/Longitud string pairs, and fails the test
    /// unless Activo is 1.
    /// </summary>
    static async Task DrawZone(User admin, int id, string nombre, params (string, string)[] puntos)
    {
        var reply = await Api.Find("Delivery_22_Asignacion_de_zonasController", new
        {
            token = admin.Token,
            zonas = new[] { new { coloniaid = id, nombre, puntos = puntos.Select(p => new { Latitud = p.Item1, Longitud = p.Item2 }) } },
        });
        Assert.Equal(1, (int)reply["Activo"]);
    }

    [Fact]
    public async Task ZonesAreStoredListedWithTheirPointsAndDeleted()
    {
        var admin = await User.RegisterClient();
        int centro = NewColoniaId(), norte = centro + 1;
        var stored = await Api.Find("Delivery_22_Asignacion_de_zonasController", new
        {
            token = admin.Token,
            zonas = new object[]
            {
                new { coloniaid = centro, nombre = "Centro", puntos = new[] { new { Latitud = "25.1", Longitud = "-103.1" }, new { Latitud = "25.2", Longitud = "-103.2" } } },
                new { coloniaid = norte, nombre = "Norte", puntos = new[] { new { Latitud = "25.3", Longitud = "-103.3" } } },
            },
        });
        Assert.Equal(1, (int)stored["Activo"]);

        // Both list endpoints must show the same zone with its points in sent order, so
        // location[1] is the second point, -103.2.
        foreach (var route in new[] { "Delivery_21_Colonias_Controller", "Delivery_Colonias_PruebasController" })
        {
            var colonia = await Colonia(route, admin, true, centro);
            Assert.Equal("Centro", (string)colonia["nombre"]);
            Assert.Equal("-103.2", (string)colonia["location"][1]["Longitud"]);
            Assert.NotNull(await Colonia(route, admin, true, norte));
        }

        var deleted = await Api.Find("Delivery_33_Eliminar_ZonasController", new { token = admin.Token, id_colonia = centro });
        Assert.Equal(1, (int)deleted["Activo"]);
        Assert.Null(await Colonia("Delivery_21_Colonias_Controller", admin, true, centro));
        // Deleting the same colonia again is refused because it no longer exists.
        Assert.Equal(0, (int)(await Api.Find("Delivery_33_Eliminar_ZonasController", new { token = admin.Token, id_colonia = centro }))["Activo"]);

        var bad = await Api.Find("Delivery_Colonias_PruebasController", new { token = "no-such-token", swiitch = true });
        Assert.Equal(0, (int)bad["Activo"]);
        Assert.Equal(0, (int)(await Api.Find("Delivery_21_Colonias_Controller", new { token = "no-such-token", swiitch = true }))["Activo"]);
    }

    [Fact]
    public async Task PerimeterAndDriverAssignmentNeedAnExistingColonia()
    {
        var admin = await User.RegisterClient();
        var driver = await User.RegisterCourier();
        int id = NewColoniaId();
        await DrawZone(admin, id, "Sur", ("24.9", "-103.5"));

        // Sets centre 24.95,-103.45, radius rat 1.5 and color 3 on the stored zone. The reply
        // carries ResponseCode OK besides Activo 1.
        var perimeter = await Api.Find("Delivery_23_coloniasPerimetroController", new { token = admin.Token, id_colonia = id, lat = "24.95", lon = "-103.45", rat = 1.5, color = 3 });
        Assert.Equal(1, (int)perimeter["Activo"]);
        Assert.Equal("OK", (string)perimeter["ResponseCode"]);
        var colonia = await Colonia("Delivery_21_Colonias_Controller", admin, true, id);
        Assert.Equal("24.95", (string)colonia["latitud"]);
        Assert.Equal(1.5, (double)colonia["radio"]);
        // Id + 1 was never stored, so the perimeter call is refused.
        Assert.Equal(0, (int)(await Api.Find("Delivery_23_coloniasPerimetroController", new { token = admin.Token, id_colonia = id + 1, lat = "1", lon = "1", rat = 1, color = 1 }))["Activo"]);

        // With swiitch false the zone is listed before a driver is assigned and missing after.
        // With swiitch true it is listed in both cases.
        Assert.NotNull(await Colonia("Delivery_21_Colonias_Controller", admin, false, id));
        var assigned = await Api.Find("Delivery_25_asignacionConductorescoloniasController", new { token = admin.Token, id_colonia = id, id_driver = await driver.Id() });
        Assert.Equal(1, (int)assigned["Activo"]);
        Assert.Null(await Colonia("Delivery_21_Colonias_Controller", admin, false, id));
        Assert.NotNull(await Colonia("Delivery_21_Colonias_Controller", admin, true, id));

        // The admin is registered as a client, so naming it as the driver is refused; an unknown
        // colonia is refused too.
        var noDriver = await Api.Find("Delivery_25_asignacionConductorescoloniasController", new { token = admin.Token, id_colonia = id, id_driver = await admin.Id() });
        Assert.Equal(0, (int)noDriver["Activo"]);
        var noColonia = await Api.Find("Delivery_25_asignacionConductorescoloniasController", new { token = admin.Token, id_colonia = id + 1, id_driver = await driver.Id() });
        Assert.Equal(0, (int)noColonia["Activo"]);
    }

    /// <summary>
    /// Reads the id_status of the order created for a call-centre id.
    /// </summary>
    static async Task<int> OrderStatus(int callCentreId) =>
        Convert.ToInt32(await Db.Execute("SELECT id_status FROM ordenes WHERE id_pedido_cc = @p0", callCentreId));

    [Fact]
    public async Task CallCentreOrdersAreHandedInPassedOnAndCancelledFromEitherSide()
    {
        int first = NewColoniaId(), second = first + 1;
        // Handing in creates an ordenes row keyed by id_pedido_cc = first; the next line reads
        // that row's own id_orden.
        var handedIn = await Api.Find("Delivery_CallCenter_To_CalleroController", new { id_orden = first, lat = "25.5", lon = "-103.4" });
        Assert.Equal("Su orden fue enviada", (string)handedIn["Message"]);
        int order = Convert.ToInt32(await Db.Execute("SELECT id_orden FROM ordenes WHERE id_pedido_cc = @p0", first));

        var passedOn = await Api.Find("Delivery_Set_Order_To_PedidosController", new { id_orden = order });
        Assert.Equal("Su orden fue enviada", (string)passedOn["Message"]);
        // Passing the order on creates exactly one pedidos row for it, while an unknown id -1
        // gives no Message.
        Assert.Equal(1, Convert.ToInt32(await Db.Execute("SELECT COUNT(*) FROM pedidos WHERE id_orden = @p0", order)));
        Assert.Null((string)(await Api.Find("Delivery_Set_Order_To_PedidosController", new { id_orden = -1 }))["Message"]);

        var byCallCentre = await Api.Find("Delivery_Cancelacion_CC_ZPController", new { id_pedido = first });
        Assert.Equal("Orden Cancelada", (string)byCallCentre["Message"]);
        // A call-centre cancel sets id_status 7; cancelling the same id again gives no Message.
        Assert.Equal(7, await OrderStatus(first));
        Assert.Null((string)(await Api.Find("Delivery_Cancelacion_CC_ZPController", new { id_pedido = first }))["Message"]);

        await Api.Find("Delivery_CallCenter_To_CalleroController", new { id_orden = second, lat = "25.6", lon = "-103.5" });
        int secondOrder = Convert.ToInt32(await Db.Execute("SELECT id_orden FROM ordenes WHERE id_pedido_cc = @p0", second));
        // The delivery-side cancel takes the delivery id_orden, not the call-centre id, and
        // reaches the same status 7.
        var byDelivery = await Api.Find("Delivery_Cancelacion_ZP_CCController", new { id_orden = secondOrder });
        Assert.Equal("Orden Cancelada", (string)byDelivery["Message"]);
        Assert.Equal(7, await OrderStatus(second));
        Assert.Equal(0, (int)(await Api.Find("Delivery_Cancelacion_ZP_CCController", new { id_orden = -1 }))["Activo"]);
    }
}
