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
        var reply = await Http.PostAsJsonAsync($"api/%5B{route}%5D/Find", body);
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
        var reply = await Api.Find("Delivery_20_RegistronController", new
        {
            firstname = "Ana", lastname = "Pérez", telefono = "5512345678", correo = email,
            password = "Contraseña1", confirm_pwd = "Contraseña1",
        });
        Assert.Equal(1, (int)reply["Activo"]);
        return await LogIn(email, "Contraseña1");
    }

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
