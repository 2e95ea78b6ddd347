namespace APIDelivery.Tests;

public class AccountTests
{
    [Fact]
    public async Task RegisteredClientLogsInAndASecondRegistrationOfTheEmailIsRefused()
    {
        var user = await User.RegisterClient();
        var login = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
        // RegisterClient registers Ana Pérez and then logs in, so the login row must show that
        // first name and the registered email.
        var data = login["data"][0];
        Assert.Equal("Ana", (string)data["nombre"]);
        Assert.Equal(user.Email, (string)data["email"]);
        Assert.Equal(1, (int)data["logeado"]);
        Assert.Equal("Cliente", (string)data["perfil"]);
        Assert.False(string.IsNullOrEmpty(user.Token));

        // A second registration with another name and password but the same email must be refused
        // with a message.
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
        // Db.Execute gives the COUNT as a scalar; zero rows for the email shows the mismatch was
        // caught before any insert.
        Assert.Equal(0, Convert.ToInt32(await Db.Execute("SELECT COUNT(*) FROM usuarios WHERE email = @p0", email)));
    }

    [Fact]
    public async Task ADatabaseErrorAnswersTheSqlExceptionOfTheProcedure()
    {
        var reply = await Api.Find("Delivery_20_RegistronController", new
        {
            firstname = new string('A', 150), lastname = "Pérez", telefono = "5512345678", correo = User.UniqueEmail(),
            password = "uno", confirm_pwd = "uno",
        });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.Equal("-2146232060", (string)reply["ResponseCode"]);
        Assert.Contains("Data too long", (string)reply["Message"]);
    }

    [Fact]
    public async Task WrongPasswordAnswersNoData()
    {
        var user = await User.RegisterClient();
        // Differs from the registered "Contraseña1" only in the case of its first letter, so this
        // also expects a case-sensitive check.
        var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = "contraseña1" });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.NotEmpty((string)reply["Message"]);
        // JsonNode's indexer gives null both for a missing data field and for a JSON null.
        Assert.Null(reply["data"]);
    }

    [Fact]
    public async Task WithTheSqlServerStandInStoppedTheCallAnswersTheSqlException()
    {
        var user = await User.RegisterClient();
        StandIn.Stop("SqlServer");
        try
        {
            var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
            Assert.Equal(0, (int)reply["Activo"]);
            // Only a negative code is checked for the connection failure.
            Assert.StartsWith("-", (string)reply["ResponseCode"]);
            Assert.NotEmpty((string)reply["Message"]);
        }
        finally
        {
            StandIn.Start("SqlServer");
            // The client's connection pool refuses for a few seconds after a failed connection.
            for (int i = 0; i < 60; i++)
            {
                // At most 60 tries one second apart; if Activo never returns 1 the loop just ends
                // without failing this test.
                var reply = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
                if ((int)reply["Activo"] == 1) break;
                await Task.Delay(1000);
            }
        }
    }

    [Fact]
    public async Task GoogleLoginFindsTheUserOfAStoredGoogleId()
    {
        var user = await User.RegisterClient();
        // Google account ids run to 21 digits, past any integer type.
        string googleId = "10" + Random.Shared.NextInt64(1_000_000_000_000_000_000, long.MaxValue);
        await Db.Execute("UPDATE usuarios SET id_google = @p0 WHERE email = @p1", googleId, user.Email);

        var reply = await Api.Find("Delivery_01_Login_with_Google_Controller", new { id_google = googleId });
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.Equal(googleId, (string)reply["data"][0]["id_google"]);
        Assert.Equal(user.Email, (string)reply["data"][0]["email"]);
        // The Google login must answer the same token, under tokken, as the password login that
        // RegisterClient read.
        Assert.Equal(user.Token, (string)reply["data"][0]["tokken"]);

        reply = await Api.Find("Delivery_01_Login_with_Google_Controller", new { id_google = -1 });
        Assert.Equal(0, (int)reply["Activo"]);
    }

    [Fact]
    public async Task PasswordChangesOnlyWithTheRightOldPassword()
    {
        var user = await User.RegisterClient();
        var wrong = await Api.Find("Delivery_03_Change_PasswordController", new { email = user.Email, oldpwd = "otra", newpwd = "Nueva1" });
        Assert.Equal(0, (int)wrong["Activo"]);
        // LogIn asserts success, so this proves the refused change left the old password working.
        await User.LogIn(user.Email, user.Password);

        var right = await Api.Find("Delivery_03_Change_PasswordController", new { email = user.Email, oldpwd = user.Password, newpwd = "Nueva1" });
        Assert.Equal(1, (int)right["Activo"]);
        await User.LogIn(user.Email, "Nueva1");
        var old = await Api.Find("Delivery_01_Login_ClientController", new { user = user.Email, pwd = user.Password });
        // After the change the old password must no longer log in.
        Assert.Equal(0, (int)old["Activo"]);
    }

    [Fact]
    public async Task NewRegistrationTokenIsTheUsersTokenAndMenusFollowTheProfile()
    {
        string email = User.UniqueEmail();
        var courier = new
        {
            nombre = "Raúl", apellido = "Soto", correo = email, telefono = "5511112222",
            fecha_nacimineto = "1990-05-01", contraseña = "Clave9", id_perfil = 2,
        };
        var reply = await Api.Find("Delivery_Registro_NuevoController", courier);
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.Equal("Raúl", (string)reply["nombre"]);
        Assert.Equal(2, (int)reply["level_permision"]);
        string token = (string)reply["token"];
        // Four groups of four word characters joined by hyphens, e.g. "a1b2-c3d4-e5f6-g7h8".
        Assert.Matches("^(\\w{4}-){3}\\w{4}$", token);
        Assert.Equal(0, (int)(await Api.Find("Delivery_Registro_NuevoController", courier))["Activo"]);
        // The with expression copies the anonymous object with a new email, so only the day-first
        // date format can cause the refusal.
        var badDate = await Api.Find("Delivery_Registro_NuevoController", courier with { correo = User.UniqueEmail(), fecha_nacimineto = "31/12/1990" });
        Assert.Equal(0, (int)badDate["Activo"]);
        Assert.NotEmpty((string)badDate["Message"]);

        // The courier's token with idApp 2 must include the route menu; a client's token with
        // idApp 1 gets the ordering menu but not the route menu.
        var courierMenu = await Api.Find("Delivery_05_MenuController", new { token, idApp = 2 });
        Assert.Equal(1, (int)courierMenu["Activo"]);
        Assert.Contains(courierMenu["data"].AsArray(), option => (string)option["cve_object"] == "MNU_RUTA");

        var client = await User.RegisterClient();
        var clientMenu = await Api.Find("Delivery_05_MenuController", new { token = client.Token, idApp = 1 });
        Assert.Contains(clientMenu["data"].AsArray(), option => (string)option["cve_object"] == "MNU_ORDENAR");
        Assert.DoesNotContain(clientMenu["data"].AsArray(), option => (string)option["cve_object"] == "MNU_RUTA");

        var bad = await Api.Find("Delivery_05_MenuController", new { token = "no-such-token", idApp = 1 });
        Assert.Equal(0, (int)bad["Activo"]);
        // Unlike a failed login, which has no data, an unknown token still answers data as an
        // empty array.
        Assert.Empty(bad["data"].AsArray());
    }

    [Fact]
    public async Task PutClienteTurnsAnExistingUserIntoAClient()
    {
        string email = User.UniqueEmail();
        await Api.Find("Delivery_Registro_NuevoController", new
        {
            nombre = "Raúl", apellido = "Soto", correo = email, telefono = "5511112222",
            fecha_nacimineto = "1990-05-01", contraseña = "Clave9", id_perfil = 2,
        });
        // No endpoint here answers the new user's id, so it is read from MariaDB by email.
        int id = Convert.ToInt32(await Db.Execute("SELECT id_usuario FROM usuarios WHERE email = @p0", email));

        Assert.Equal(1, (int)(await Api.Find("Delivery_06_putclienteController", new { id_usuario = id }))["Activo"]);
        var login = await Api.Find("Delivery_01_Login_ClientController", new { user = email, pwd = "Clave9" });
        // The courier, registered with profile 2, must log in as Cliente after the call.
        Assert.Equal("Cliente", (string)login["data"][0]["perfil"]);

        Assert.Equal(0, (int)(await Api.Find("Delivery_06_putclienteController", new { id_usuario = -5 }))["Activo"]);
    }

    [Fact]
    public async Task ValidarDatosAnswersTheAccountOfMatchingData()
    {
        var user = await User.RegisterClient();
        var reply = await Api.Find("Delivery_validar_Datos", new { nombre = "Ana", apellido = "Pérez", correo = user.Email });
        Assert.Equal(1, (int)reply["Activo"]);
        Assert.Equal(user.Email, (string)reply["data"][0]["email"]);
        // The pass field must hold the password exactly as registered.
        Assert.Equal(user.Password, (string)reply["data"][0]["pass"]);

        reply = await Api.Find("Delivery_validar_Datos", new { nombre = "Eva", apellido = "Pérez", correo = user.Email });
        Assert.Equal(0, (int)reply["Activo"]);
        Assert.Null(reply["data"]);
    }
}
