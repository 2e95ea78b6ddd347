/*
 * Exercises the catalogue endpoints against rows each test seeds itself. These cover companies
 * with their branches, classifications and products, a flat menu per branch, categories and
 * ingredients, extra-ingredient groups and each app's splash. Every test builds its data with
 * Branch.Create, user registration and direct inserts, then calls an endpoint by controller name
 * through Api.Find. It reads the Activo flag and the data array of the JSON reply. Each test ends
 * with an unknown token or branch code and expects Activo 0 or a missing data node.
 */
namespace APIDelivery.Tests;

public class CatalogueTests
{
    /// <summary>A branch with a "Tacos" classification of two products and an empty "Bebidas" one.</summary>
    static async Task<Branch> BranchWithMenu(double latitud = 25.54, double longitud = -103.44)
    {
        var branch = await Branch.Create(latitud, longitud);
        // LAST_INSERT_ID is read in the same batch so both products below point at the Tacos
        // classification id. Bebidas gets no products, which the companies test expects to show as
        // an empty producto array.
        int tacos = Convert.ToInt32(await Db.Execute(
            "INSERT INTO clasificaciones (id_empresa, nombre) VALUES (@p0, 'Tacos'); SELECT LAST_INSERT_ID()", branch.CompanyId));
        await Db.Execute("INSERT INTO clasificaciones (id_empresa, nombre) VALUES (@p0, 'Bebidas')", branch.CompanyId);
        // T01 costs 15.50 and T02 costs 18 with no image. The menu test reads the latter back as
        // the string "18.00", so prices come back as two-decimal strings.
        await Db.Execute("INSERT INTO productos (sku, id_sucursal, id_clasificacion, nombre, precio, imagen) VALUES " +
            "('T01', @p0, @p1, 'Taco al pastor', 15.50, 'http://delivery-images.example/t01.png'), ('T02', @p0, @p1, 'Taco de asada', 18, NULL)",
            branch.BranchId, tacos);
        return branch;
    }

    [Fact]
    public async Task CompaniesComeWithBranchesClassificationsAndProducts()
    {
        var client = await User.RegisterClient();
        var branch = await BranchWithMenu(25.54, -103.44);
        // A second branch of the same company at 25.60,-103.40, nearer to the user point
        // 25.61,-103.40 than the first branch at 25.54,-103.44. The N suffix keeps its code
        // distinct from the first branch's code.
        await Db.Execute("INSERT INTO sucursales (id_empresa, codigo_sucursal, nombre, latitud, longitud) VALUES (@p0, @p1, 'Norte', 25.60, -103.40)",
            branch.CompanyId, branch.Code + "N");

        // With modo 0 the BranchWithMenu branch is listed first; with modo 1 the nearer Norte
        // branch is first.
        var reply = await Api.Find("Delivery_19_getCompaniesDataController", new { token = client.Token, modo = 0, lat_susario = 25.61, long_usuario = -103.40 });
        Assert.Equal(1, (int)reply["Activo"]);
        // Single narrows the reply to this test's company because other tests' companies share the
        // list. It throws if the company appears zero times or twice.
        var company = reply["data"].AsArray().Single(c => (int)c["Id_Empresa"] == branch.CompanyId);
        Assert.Equal("Tacos Don Pepe", (string)company["Empresa_Nombre"]);
        var centro = company["Sucursales"][0];
        Assert.Equal(branch.Code, (string)centro["Codigo_Sucursal"]);
        Assert.Equal("Tacos", (string)centro["Clasificaciones"][0]["Clasificacion_Nombre"]);
        Assert.Equal("15.50", (string)centro["Clasificaciones"][0]["producto"][0]["Precio"]);
        // Bebidas has no products, yet it is still listed with an empty producto array.
        Assert.Empty(centro["Clasificaciones"][1]["producto"].AsArray());

        reply = await Api.Find("Delivery_19_getCompaniesDataController", new { token = client.Token, modo = 1, lat_susario = 25.61, long_usuario = -103.40 });
        company = reply["data"].AsArray().Single(c => (int)c["Id_Empresa"] == branch.CompanyId);
        Assert.Equal(branch.Code + "N", (string)company["Sucursales"][0]["Codigo_Sucursal"]);

        // An unknown token answers Activo 0 with an empty data array rather than failing the call.
        reply = await Api.Find("Delivery_19_getCompaniesDataController", new { token = "no-such-token", modo = 0 });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.Empty(reply["data"].AsArray());
    }

    [Fact]
    public async Task MenuItemsAreOneFlatRowPerProductOfTheBranch()
    {
        var branch = await BranchWithMenu();
        // Each row carries branch fields such as longitud and hora_apertura next to the product
        // fields, one row per product in sku order.
        var reply = await Api.Find("Delivery_GetMenuItemsController", new { Id_empresa = branch.CompanyId, Cve_sucursal = branch.Code });
        var items = reply["data"].AsArray();
        Assert.Equal(new[] { "T01", "T02" }, items.Select(i => (string)i["sku"]));
        Assert.Equal("Tacos", (string)items[0]["nombre_producto_clasificacion"]);
        Assert.Equal("18.00", (string)items[1]["precio_publico"]);
        Assert.Equal(-103.44, (double)items[0]["longitud"]);
        Assert.Equal("08:00:00", (string)items[0]["hora_apertura"]);

        // For an unknown branch code the data node is absent, so it reads as null rather than as
        // an empty array.
        reply = await Api.Find("Delivery_GetMenuItemsController", new { Id_empresa = branch.CompanyId, Cve_sucursal = "no-such-branch" });
        Assert.Null(reply["data"]);
    }

    [Fact]
    public async Task CategoriesAndIngredientsNeedAValidToken()
    {
        var client = await User.RegisterClient();
        // The Guid makes the name unique, so Contains and Single below find only this run's row in
        // tables that other runs also fill.
        string name = "Categoría " + Guid.NewGuid();
        // The same @p0 name goes into both categorias and ingredientes; the ingredient price 12.5
        // is read back as "12.50".
        await Db.Execute("INSERT INTO categorias (categoria) VALUES (@p0); INSERT INTO ingredientes (ingrediente, precio) VALUES (@p0, 12.5)", name);

        var categories = await Api.Find("Delivery_27_CategoriasProductosController", new { tkn = client.Token });
        Assert.Contains(categories["data"].AsArray(), c => (string)c["categoria"] == name);
        var ingredients = await Api.Find("Delivery_32_Get_IngredientesController", new { token = client.Token });
        Assert.Equal(1, (int)ingredients["Activo"]);
        Assert.Equal("12.50", (string)ingredients["data"].AsArray().Single(i => (string)i["ingrediente"] == name)["precio"]);

        Assert.Equal(0, (int)(await Api.Find("Delivery_27_CategoriasProductosController", new { tkn = "no-such-token" }))["Activo"]);
        Assert.Equal(0, (int)(await Api.Find("Delivery_32_Get_IngredientesController", new { token = "no-such-token" }))["Activo"]);
    }

    [Fact]
    public async Task ExtraIngredientsAreGroupedWithTheirProducts()
    {
        var branch = await Branch.Create();
        // The Salsas group id is kept so the complement below joins it, while Extras stays empty.
        int salsas = Convert.ToInt32(await Db.Execute(
            "INSERT INTO complementos_grupo (id_sucursal, grupo) VALUES (@p0, 'Salsas'); SELECT LAST_INSERT_ID()", branch.BranchId));
        await Db.Execute("INSERT INTO complementos_grupo (id_sucursal, grupo) VALUES (@p0, 'Extras')", branch.BranchId);
        await Db.Execute("INSERT INTO complementos (sku, id_grupo, nombre, precio) VALUES ('S01', @p0, 'Salsa verde', 0)", salsas);

        // The groups are looked up by branch code in SUC, and they come back in insertion order,
        // so Extras is at index 1.
        var reply = await Api.Find("Delivery_Ingredientes_ExtraController", new { SUC = branch.Code });
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.Equal("Salsa verde", (string)reply["data"][0]["producto"][0]["nombre"]);
        Assert.Equal("Extras", (string)reply["data"][1]["grupo"]);
        Assert.Empty(reply["data"][1]["producto"].AsArray());

        reply = await Api.Find("Delivery_Ingredientes_ExtraController", new { SUC = "no-such-branch" });
        Assert.Equal(0, (int)reply["Activo"]);
    }

    [Fact]
    public async Task SplashIsThatOfTheTokensApp()
    {
        var client = await User.RegisterClient();
        var courier = await User.RegisterCourier();
        // A client token gives appName 1 and a courier token gives appName 2. The two apps' splash
        // urls must differ.
        var clientSplash = await Api.Find("Delivery_30_Get_Logo_SplashController", new { token = client.Token });
        Assert.Equal(1, (int)clientSplash["data"][0]["appName"]);
        Assert.StartsWith("rgba(", (string)clientSplash["data"][0]["rgbaColor"]);
        var courierSplash = await Api.Find("Delivery_30_Get_Logo_SplashController", new { token = courier.Token });
        Assert.Equal(2, (int)courierSplash["data"][0]["appName"]);
        Assert.NotEqual((string)clientSplash["data"][0]["urlsplash"], (string)courierSplash["data"][0]["urlsplash"]);

        Assert.Equal(0, (int)(await Api.Find("Delivery_30_Get_Logo_SplashController", new { token = "no-such-token" }))["Activo"]);
    }
}
