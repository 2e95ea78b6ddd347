using System.Diagnostics;

namespace APIDelivery.Tests;

public class AccountTests
{
    [Fact]
    public async Task RegisteredClientLogsInAndASecondRegistrationOfTheEmailIsRefused()
    {
        var user = await User.RegisterClient();
        var login = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
        var data = login["data"][0];
        Assert.Equal("Ana", (string)data["nombre"]);
        Assert.Equal(user.Email, (string)data["email"]);
        Assert.Equal(1, (int)data["logeado"]);
        Assert.Equal("Cliente", (string)data["perfil"]);
        Assert.False(string.IsNullOrEmpty(user.Token));

        var again = await Api.Find("Delivery_20_RegistronController", new
        {
            firstname = "Eva", lastname = "Ruiz", telefono = "5599999999", correo = user.Email,
            password = "otra", confirm_pwd = "otra",
        });
        Assert.Equal(0, (int)again["Activo"]);
        Assert.NotEmpty((string)again["Message"]);
    }

    [Fact]
    public async Task RegistrationWithPasswordsThatDifferIsRefusedBeforeTheDatabase()
    {
        string email = User.UniqueEmail();
        var reply = await Api.Find("Delivery_20_RegistronController", new
        {
            firstname = "Ana", lastname = "Pérez", telefono = "5512345678", correo = email,
            password = "uno", confirm_pwd = "dos",
        });
        Assert.Equal("E001", (string)reply["ResponseCode"]);
        Assert.Equal(0, Convert.ToInt32(await Db.Execute("SELECT COUNT(*) FROM usuarios WHERE email = @p0", email)));
    }

    [Fact]
    public async Task WrongPasswordAnswersNoData()
    {
        var user = await User.RegisterClient();
        var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = "contraseña1" });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.NotEmpty((string)reply["Message"]);
        Assert.Null(reply["data"]);
    }

    [Fact]
    public async Task WithTheSqlServerStandInStoppedTheCallAnswersTheSqlException()
    {
        var user = await User.RegisterClient();
        string pidFile = Path.Combine(Root, ".run", "sqlserver.pid");
        Process.GetProcessById(int.Parse(File.ReadAllText(pidFile))).Kill();
        try
        {
            var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
            Assert.Equal(0, (int)reply["Activo"]);
            Assert.StartsWith("-", (string)reply["ResponseCode"]);
            Assert.NotEmpty((string)reply["Message"]);
        }
        finally
        {
            var standIn = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(Root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll"))
            {
                RedirectStandardOutput = true,
            });
            File.WriteAllText(pidFile, standIn.Id.ToString());
            // The client's connection pool refuses for a few seconds after a failed connection.
            for (int i = 0; i < 60; i++)
            {
                var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
                if ((int)reply["Activo"] == 1) break;
                await Task.Delay(1000);
            }
        }
    }

    static string Root => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
}
