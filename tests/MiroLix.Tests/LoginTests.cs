/*
 * Tests that drive a simulated phone through scripted steps against a shared server, then check
 * the recorded screen text, the per-user database files and the saved preferences JSON. Each test
 * builds a new Phone. Calling Run again on the same phone continues from the files the earlier
 * steps left behind, which is how the offline, take-over and remember-login cases build on an
 * earlier login.
 */
using System.Text.Json;
using Xunit;

namespace MiroLix.Tests;

// Log in, offline login, database take-over, remember login, password reset, exit.
public class LoginTests : IClassFixture<Server>
{
    /// <summary>
    /// xUnit creates one Server for this class and passes the same instance to every test through
    /// the constructor.
    /// </summary>
    readonly Server server;
    public LoginTests(Server server) => this.server = server;

    /// <summary>
    /// For example, user "ana" maps to SELRAVAN_ana.db3 in the phone's data folder; the tests use
    /// whether this file exists to tell which user's database was kept or created.
    /// </summary>
    static string Db(Phone phone, string user) => Path.Combine(phone.Data, $"SELRAVAN_{user}.db3");

    /// <summary>
    /// The file is read again on each call, so the result reflects the preferences after the most
    /// recent Run.
    /// </summary>
    static JsonElement Prefs(Phone phone) =>
        JsonDocument.Parse(File.ReadAllText(Path.Combine(phone.Data, "shared_prefs", "preferences.json"))).RootElement;

    [Fact]
    public void LoginRefusesAWrongPasswordThenOpensTheUsersDatabaseAndCachesLookups()
    {
        // The wrong password comes first, so the first screen recorded for a "tap LOGIN" step is
        // the refusal, and the last screen is the one reached after the correct password.
        var phone = new Phone().Run(server, "type Username ana", "type Password wrong", "tap LOGIN", "answer Accept",
            "type Password ana-pass-1", "tap LOGIN", "answer Accept");
        Assert.Contains("Email or password incorrect", phone.Screens.First(s => s.StartsWith("tap LOGIN")));
        Assert.Contains("(TrialsPage)", phone.Last);
        Assert.True(File.Exists(Db(phone, "ana")));
        // Each of these preference values is itself a JSON string, so it is parsed a second time
        // to look for PredefinedEvaluations.
        foreach (var key in new[] { "Insecticides", "Hervicides", "Fungicides" })
            Assert.True(JsonDocument.Parse(Prefs(phone).GetProperty(key).GetString()).RootElement.TryGetProperty("PredefinedEvaluations", out _), key);
        Assert.Contains("PHYTIN", Prefs(phone).GetProperty("FungicidesOrganismCode").GetString());
    }

    [Fact]
    public void OfflineLoginTakesOnlyTheLastUsersCredentials()
    {
        var phone = new Phone().Run(server, Phone.Login);
        // With the network off, the refusal and the later success can only come from the
        // credentials stored by the earlier online login.
        phone.Run(server, "net off", "type Username ana", "type Password wrong", "tap LOGIN", "answer Accept",
            "type Password ana-pass-1", "tap LOGIN", "answer Accept");
        Assert.Contains("Email or password incorrect", phone.Screens.First(s => s.StartsWith("tap LOGIN")));
        Assert.Contains("App is working offline", phone.After("tap LOGIN"));
        Assert.Contains("(TrialsPage)", phone.Last);
        Assert.Contains("EU-ES-FUN-TOM-PR12-0001", phone.Last);
    }

    [Fact]
    public void ASecondUserTakesOverTheOldDatabase()
    {
        var phone = new Phone().Run(server, Phone.Login);
        // Answering "ana" picks the existing database to take over, which is why ana's file must
        // be gone and ben's present afterwards.
        phone.Run(server, "type Username ben", "type Password ben-pass-2", "tap LOGIN", "answer ana", "answer Yes");
        Assert.Contains("New username detected", phone.After("tap LOGIN"));
        Assert.Contains("(TrialsPage)", phone.Last);
        Assert.True(File.Exists(Db(phone, "ben")));
        Assert.False(File.Exists(Db(phone, "ana")));
    }

    [Fact]
    public void ASecondUserCanCancelOrStartAnEmptyDatabase()
    {
        var phone = new Phone().Run(server, Phone.Login);
        // The trailing "screen" step records the current page, so Last shows where Cancel leaves
        // the user.
        phone.Run(server, "type Username ben", "type Password ben-pass-2", "tap LOGIN", "answer Cancel", "screen");
        Assert.Contains("(LoginPage)", phone.Last);
        Assert.False(File.Exists(Db(phone, "ben")));
        phone.Run(server, "type Username ben", "type Password ben-pass-2", "tap LOGIN", "answer None, I am a new user", "answer Yes");
        Assert.Contains("A new empty database will be created for you", phone.After("answer None"));
        Assert.Contains("(TrialsPage)", phone.Last);
        // Starting an empty database keeps the previous user's file as well.
        Assert.True(File.Exists(Db(phone, "ben")) && File.Exists(Db(phone, "ana")));
    }

    [Fact]
    public void ARememberedLoginOpensTrialsOnTheNextStart()
    {
        var phone = new Phone().Run(server, "type Username ana", "type Password ana-pass-1", "toggle 3", "tap LOGIN", "answer Accept");
        phone.Run(server, "screen");
        Assert.Contains("(TrialsPage)", phone.Last);
        Assert.Contains("EU-ES-FUN-TOM-PR12-0001", phone.Last);
        Assert.DoesNotContain("ana-pass-1", Prefs(phone).GetRawText()); // the password is kept in secure storage
    }

    [Fact]
    public void PasswordResetIsAskedForAKnownAddress()
    {
        var phone = new Phone().Run(server, "tap Forgot", "type Email ana@trials.example", "tap RESET", "answer Accept");
        Assert.Contains("An email to your ana@trials.example address has been sent", phone.After("tap RESET"));
        Assert.Contains("(LoginPage)", phone.Last);
    }

    [Fact]
    public void PasswordResetRefusesEmptyMalformedAndUnknownAddresses()
    {
        var phone = new Phone().Run(server, "tap Forgot", "tap RESET", "type Email ana.trials.example", "tap RESET",
            "type Email nobody@trials.example", "tap RESET", "answer Accept");
        // Kept in step order: empty address, malformed address, unknown address.
        var resets = phone.Screens.Where(s => s.StartsWith("tap RESET")).ToList();
        Assert.Contains("You must enter a Email", resets[0]);
        Assert.Contains("Enter a valid email address.", resets[1]);
        Assert.Contains("There is no user registered with the email nobody@trials.example", resets[2]);
        Assert.Contains("(RememberLogin)", phone.Last);
    }

    [Fact]
    public void BackOnLoginAsksAndExitEndsTheApp()
    {
        // EXIT ends the app, so the final "screen" step records nothing; the last assertion checks
        // for exactly that.
        var phone = new Phone().Run(server, "back", "answer CANCEL", "back", "answer EXIT", "screen");
        Assert.Contains("Do you want to exit the application?", phone.After("back"));
        Assert.Contains("(LoginPage)", phone.After("answer CANCEL"));
        Assert.DoesNotContain(phone.Screens, s => s.StartsWith("screen"));
    }
}
