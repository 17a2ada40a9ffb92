using Xunit;

namespace MiroLix.Tests;

// Issues 4 and 5: the phone starts the app to the login page, and logs in against the server stand-in.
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

    [Fact]
    public void LoginListsTheUsersSeededTrials()
    {
        var phone = new Phone().Run(server, Phone.Login);
        Assert.Contains("(TrialsPage)", phone.Last);
        Assert.Contains("EU-ES-FUN-TOM-PR12-0001", phone.Last);
        Assert.DoesNotContain("EU-IT-FUN-POT-PR12-0004", phone.Last);
    }
}
