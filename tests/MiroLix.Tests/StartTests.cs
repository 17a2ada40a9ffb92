using Xunit;

namespace MiroLix.Tests;

// The phone starts the app to the login page (logging in against the server stand-in: LoginTests).
public class StartTests : IClassFixture<Server>
{
    readonly Server server;
    public StartTests(Server server) => this.server = server;

    [Fact]
    public void StartShowsLoginAndRefusesAnEmptyPassword()
    {
        var phone = new Phone().Run(server, "type Username ana", "tap LOGIN");
        Assert.Contains("(LoginPage)", phone.Screens[0]);
        Assert.Contains("You must enter an password", phone.Last);
    }
}
