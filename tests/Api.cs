using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace APIDelivery.Tests;

/// <summary>Calls the started program over HTTP, as the apps do.</summary>
public static class Api
{
    public static readonly string BaseUrl = Environment.GetEnvironmentVariable("APIDELIVERY_URL") ?? "http://127.0.0.1:8080";
    static readonly HttpClient Http = new() { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(120) };

    /// <summary>POST /api/[route]/Find with a JSON body; answers the JSON reply.</summary>
    public static async Task<JsonNode> Find(string route, object body)
    {
        // %5B and %5D are percent-encoded square brackets, so the route "X" is posted to
        // api/[X]/Find with the brackets in the path.
        var reply = await Http.PostAsJsonAsync($"api/%5B{route}%5D/Find", body);
        // A non-success status throws here, so a test fails before reading any field.
        reply.EnsureSuccessStatusCode();
        return JsonNode.Parse(await reply.Content.ReadAsStringAsync());
    }

    public static Task<string> Get(string path) => Http.GetStringAsync(path);
}

/// <summary>Users made through the registration and login endpoints, as a client app makes them.</summary>
public record User(string Email, string Password, string Token)
{
    static int count;

    public static string UniqueEmail() => $"user{Environment.ProcessId}.{Interlocked.Increment(ref count)}.{DateTime.UtcNow.Ticks}@mail.example";

    public static async Task<User> RegisterClient()
    {
        string email = UniqueEmail();
        // The fixed name Ana Pérez and password Contraseña1 are what the account tests compare
        // replies against.
        var reply = await Api.Find("Delivery_20_RegistronController", new
        {
            firstname = "Ana", lastname = "Pérez", telefono = "5512345678", correo = email,
            password = "Contraseña1", confirm_pwd = "Contraseña1",
        });
        Assert.Equal(1, (int)reply["Activo"]);
        // The registration reply is not read for a token; the token comes from logging in.
        return await LogIn(email, "Contraseña1");
    }

    public static async Task<User> RegisterCourier()
    {
        string email = UniqueEmail();
        var reply = await Api.Find("Delivery_Registro_NuevoController", new
        {
            nombre = "Raúl", apellido = "Soto", correo = email, telefono = "5511112222",
            fecha_nacimineto = "1990-05-01", contraseña = "Clave9", id_perfil = 2,
        });
        Assert.Equal(1, (int)reply["Activo"]);
        // Here the registration reply itself carries the token, so no login is made.
        return new User(email, "Clave9", (string)reply["token"]);
    }

    public async Task<int> Id() => Convert.ToInt32(await Db.Execute("SELECT id_usuario FROM usuarios WHERE token = @p0", Token));

    public static async Task<User> LogIn(string email, string password)
    {
        var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = email, pwd = password });
        Assert.Equal(1, (int)reply["Activo"]);
        return new User(email, password, (string)reply["data"][0]["tokken"]);
    }
}

/// <summary>Rows that no endpoint writes (catalogue, Google ids) go straight into MariaDB.</summary>
public static class Db
{
    static readonly string ConnectionString = Environment.GetEnvironmentVariable("APIDELIVERY_DB")
        ?? "Server=localhost;User ID=delivery;Password=delivery;Database=APIDelivery";

    public static async Task<object> Execute(string sql, params object[] values)
    {
        await using var connection = new MySqlConnector.MySqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new MySqlConnector.MySqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        return await command.ExecuteScalarAsync();
    }
}

/// <summary>A company with one branch at the given position, inserted as the catalogue's owner would.</summary>
public record Branch(int CompanyId, int BranchId, string Code)
{
    public static async Task<Branch> Create(double latitud = 25.54, double longitud = -103.44)
    {
        // "S" plus the first ten hex digits of a new GUID; the company code is the same with an
        // "E" in front.
        string code = "S" + Guid.NewGuid().ToString("N")[..10];
        // With MySqlConnector the INSERT gives no result set, so the scalar is the SELECT
        // LAST_INSERT_ID() value, the new row's id.
        int company = Convert.ToInt32(await Db.Execute(
            "INSERT INTO empresas (codigo_empresa, nombre) VALUES (@p0, 'Tacos Don Pepe'); SELECT LAST_INSERT_ID()", "E" + code));
        int branch = Convert.ToInt32(await Db.Execute(
            "INSERT INTO sucursales (id_empresa, codigo_sucursal, nombre, latitud, longitud, hora_apertura, hora_cierre) " +
            "VALUES (@p0, @p1, 'Centro', @p2, @p3, '08:00', '22:00'); SELECT LAST_INSERT_ID()", company, code, latitud, longitud));
        return new Branch(company, branch, code);
    }

    /// <summary>Starts an order of the client at this branch; answers its id.</summary>
    public async Task<int> Order(User client, double latitud = 25.55, double longitud = -103.41)
    {
        var reply = await Api.Find("Delivery_10_StartOrderController", new
        {
            id_order = 0, Token = client.Token, direccion_entrega = "Av. Juárez 100", latitud, longitud, sucursal = Code,
            paquetes = new[] { new { id_paquetes = 3, cantidad = 2, status = true } },
            productos = Array.Empty<object>(), complementos = Array.Empty<object>(),
        });
        Assert.Equal(1, (int)reply["Activo"]);
        return (int)reply["id_order"];
    }
}

/// <summary>Stops and restarts a stand-in that the start command left running.</summary>
public static class StandIn
{
    /// <summary>
    /// BaseDirectory ends in a separator, so from a path like
    /// &lt;root&gt;/tests/bin/Debug/&lt;framework&gt;/ four levels up is &lt;root&gt;.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    static string PidFile(string name) => Path.Combine(Root, ".run", name.ToLowerInvariant() + ".pid");

    /// <summary>
    /// Reads the process id that the start command or Start wrote and kills that process.
    /// </summary>
    public static void Stop(string name) => Process.GetProcessById(int.Parse(File.ReadAllText(PidFile(name)))).Kill();

    public static void Start(string name)
    {
        var standIn = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(Root, $"stubs/{name}/bin/Debug/net10.0/{name}.dll"))
        {
            RedirectStandardOutput = true,
        });
        // The pid file is rewritten so the next Stop finds the new process.
        File.WriteAllText(PidFile(name), standIn.Id.ToString());
    }
}
