/*
 * Drives the simulated phone through the trial list and its menu and checks the screens it
 * renders. Most tests run a fresh Phone through Phone.Login plus their own touches via LoginThen.
 * The refresh test instead needs the app to stay open while the server changes. For it, RunAround
 * launches the phone process itself, waits for its first batch to be handled, calls Post to change
 * the server as ana, and then types the remaining touches. Some tests call Run a second time on
 * the same Phone to restart the app over the data the first run left.
 */
using System.Text;
using Xunit;

namespace MiroLix.Tests;

// The trial list (TrialsPage, TrialsViewModel) and its menu.
public class TrialsTests : IClassFixture<Server>
{
    /// <summary>
    /// Shared by every test of this class through the class fixture.
    /// </summary>
    readonly Server server;
    public TrialsTests(Server server) => this.server = server;

    /// <summary>
    /// Appends the test's own touches to the shared login steps.
    /// </summary>
    static string[] LoginThen(params string[] touches) => Phone.Login.Concat(touches).ToArray();
    /// <summary>
    /// Toggles the filter row for the previous year, computed from today.
    /// </summary>
    static readonly string LastSeason = "toggle row: " + (DateTime.Today.Year - 1);

    // Runs a fresh phone through `first`, lets `between` change the server while the app stays open, then types `then`.
    string RunAround(string[] first, Action between, params string[] then)
    {
        // A new temporary directory, so the phone process starts with no stored data.
        var data = Directory.CreateTempSubdirectory("phone-").FullName;
        // The data path is quoted so that spaces in it survive the command line.
        using var p = Server.Launch("Phone", $"--server {server.Url} --data \"{data}\"");
        var output = new StringBuilder();
        // Output events arrive on another thread, so every access to the builder takes the lock.
        p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        p.BeginOutputReadLine();
        // Drains standard error in the background so that a full error pipe cannot stall the
        // process.
        _ = p.StandardError.ReadToEndAsync();
        // Sends the first touches as one newline-separated batch ending in screen; the echo of
        // that command marks the batch as handled.
        p.StandardInput.Write(string.Join("\n", first.Append("screen")) + "\n");
        p.StandardInput.Flush();
        string Text() { lock (output) return output.ToString(); }
        // Polls every 100 ms for at most 600 tries, about a minute. If the echo never appears, the
        // loop just ends and the test goes on.
        for (int i = 0; i < 600 && !Text().Contains("> screen"); i++) Thread.Sleep(100);
        // Runs while the app is still open, so the next touches act on a list that was loaded
        // before the server changed.
        between();
        p.StandardInput.Write(string.Join("\n", then) + "\n");
        p.StandardInput.Close();
        // Waits up to three minutes, then kills the whole process tree. The untimed WaitForExit
        // also waits until the redirected output has been fully read.
        if (!p.WaitForExit(180_000)) p.Kill(true);
        p.WaitForExit();
        // Returns the text from the last echo of the final touch onward. If that touch was never
        // echoed, LastIndexOf gives -1 and building the range throws.
        return Text()[Text().LastIndexOf("> " + then[^1])..];
    }

    // A form post to the server as ana, as another device of hers would send it.
    void Post(string path, Dictionary<string, string> form)
    {
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() }) { BaseAddress = new Uri(server.Url) };
        const string P = "/selravan/rest_api/app_mobile";
        // Logs in as ana in a separate session; a refused login fails the test.
        http.PostAsync(P + "/auth/login/", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "ana", ["password"] = "ana-pass-1" })).Result.EnsureSuccessStatusCode();
        // The reply to the form post must contain true.
        Assert.Contains("true", http.PostAsync(P + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void ListIsKeptLocallyAndShownOffline()
    {
        // On Android the app has full photo access, so it never asks.
        var phone = new Phone().Run(server, LoginThen("net off", "back", "tap ic_filter_off.png", "tap ACCEPT"));
        Assert.Contains("Trials (2)", phone.Last);
        Assert.Contains("Late blight control in tomato", phone.Last);
        Assert.Contains("Pre-emergence weed control in maize", phone.Last);
        Assert.DoesNotContain("Allow access to your photos", phone.All);
    }

    [Fact]
    public void RefreshShowsWhatChangedOnTheServer()
    {
        // Another device adds an assessment to the maize trial while the list is open.
        var last = RunAround(Phone.Login, () => Post("/add/duplicate_assessment/", new()
            { ["assessment"] = "1003", ["ev_number"] = "003", ["ev_date"] = DateTime.Today.ToString("yyyy-MM-dd") }),
            "tap ic_autorenew.png");
        Assert.Contains("Pre-emergence weed control in maize | Maize | AMARE, CHEAL | Plots: 3 | Assessments: 3", last);
    }

    [Fact]
    public void SearchNarrowsTheListAndClearingRestoresIt()
    {
        // Typing an empty query clears the search and restores the full list.
        var phone = new Phone().Run(server, LoginThen("tap ic_search.png", "type items late", "type items "));
        Assert.Contains("Late blight", phone.After("type items late"));
        Assert.DoesNotContain("weed control in maize", phone.After("type items late"));
        Assert.Contains("weed control in maize", phone.Last);
    }

    [Fact]
    public void ProtocolFilterChecksItsFormatNarrowsAndClears()
    {
        // Last season's wheat trial is the one with protocol 012; "12" is refused by the code's check.
        var phone = new Phone().Run(server, LoginThen("tap Teams", LastSeason, "tap ACCEPT",
            "tap ic_filter_off.png", "type protocol 12", "tap ACCEPT", "answer Accept",
            "type protocol 012", "tap ACCEPT",
            "tap ic_filter_s.png", "tap ic_highlight_off.png", "tap ACCEPT"));
        Assert.Contains("Incorrect protocol format", phone.All);
        // Single requires exactly one screen after an ACCEPT tap to show the active filter icon;
        // that screen is the filtered list.
        var filtered = phone.Screens.Single(s => s.StartsWith("tap ACCEPT") && s.Contains("ic_filter_s.png"));
        Assert.Contains("Trials (1)", filtered);
        Assert.Contains("Weed control in wheat", filtered);
        // Clearing the protocol filter brings back all four trials of the chosen seasons.
        Assert.Contains("Trials (4)", phone.Last);
        Assert.Contains("ic_filter_off.png", phone.Last);
    }

    [Fact]
    public void RemoteFilterByIndicationSeasonAndTeam()
    {
        // Only herbicides, this and last season; then all indications, this season, South Team only.
        var phone = new Phone().Run(server, LoginThen("tap Teams", "toggle Indication D", "toggle Indication F", "toggle Indication I",
            "toggle Indication P", "toggle Indication S", "toggle Indication V", LastSeason, "tap ACCEPT"));
        Assert.Contains("Pre-emergence weed control in maize", phone.Last);
        Assert.Contains("Weed control in wheat", phone.Last);
        Assert.DoesNotContain("Late blight", phone.Last);
        Assert.DoesNotContain("Aphid control", phone.Last);

        // A fresh phone, so the indication toggles from the first run do not carry over.
        phone = new Phone().Run(server, LoginThen("tap Teams", "toggle North Team", LastSeason, "tap ACCEPT"));
        Assert.Contains("Trials (2)", phone.Last);
        Assert.Contains("Pre-emergence weed control in maize", phone.Last);
        Assert.Contains("Aphid control in cucumber", phone.Last);
    }

    [Fact]
    public void FavouriteIsListedFirstKeptAndUnmarked()
    {
        // The tomato trial is listed second until it is marked (marking reloads the whole list).
        var phone = new Phone().Run(server, LoginThen("tap ic_search.png", "type items late", "tap favorite_off.png"));
        // Compares where each title first appears in the screen text to check their order.
        Assert.True(phone.Last.IndexOf("Late blight") < phone.Last.IndexOf("weed control in maize"));
        // The second run on the same phone types the login by hand and then unmarks the favourite.
        phone.Run(server, "type Username ana", "type Password ana-pass-1", "tap LOGIN", "tap favorite_on.png");
        Assert.True(phone.After("tap LOGIN").IndexOf("Late blight") < phone.After("tap LOGIN").IndexOf("weed control in maize"));
        Assert.Contains("favorite_on.png", phone.After("tap LOGIN"));
        Assert.DoesNotContain("ImageButton: favorite_on", phone.Last);
        Assert.True(phone.Last.IndexOf("Late blight") > phone.Last.IndexOf("weed control in maize"));
    }

    [Fact]
    public void TappingATrialOpensItsAssessments()
    {
        var phone = new Phone().Run(server, LoginThen("tap Late blight"));
        Assert.Contains("(TrialAssessmentsPage)", phone.Last);
        Assert.Contains("Late blight control in tomato", phone.Last);
    }

    [Fact]
    public void UploadAllWithNothingStoredSaysSo()
    {
        // TrialsViewModel's side: no local assessment to build the upload from.
        var phone = new Phone().Run(server, LoginThen("tap Upload All"));
        Assert.Contains("There are no Samples to upload", phone.Last);
    }

    [Fact]
    public void DeleteAllRemovesLocalValuesAndGeneralViews()
    {
        // With nothing stored it says so; then a filled combination and a general photo of the tomato trial's
        // assessment 002 are gone after it.
        var phone = new Phone().Run(server, LoginThen("tap Delete All", "answer Accept", "answer Accept",
            "tap Late blight", "tap row: 002", "wait 1", "tap Button: FILL", "answer Fill in all values with 100", "answer Accept",
            "tap Change to General Views", "tap ic_camera", "answer Select from gallery", "back", "tap OK", "back",
            "tap Delete All", "answer Yes", "answer Yes", "tap Late blight", "tap row: 002", "wait 1"));
        // The first Delete All screen is the nothing-to-delete alert; the screen after it answers
        // that alert's Accept.
        var empty = phone.Screens.FindIndex(s => s.StartsWith("tap Delete All"));
        Assert.Contains("There are no Samples to delete", phone.Screens[empty]);
        Assert.Contains("There are no General Images or Videos to delete", phone.Screens[empty + 1]);
        Assert.Contains("LEAF/LEAF | 100 |", phone.After("answer Select from gallery"));
        Assert.Contains("AF_101_1002_1.jpg", phone.After("answer Select from gallery"));
        Assert.Contains("Do you want to delete also the General Images", phone.Screens.First(s => s.StartsWith("answer Yes")));
        Assert.DoesNotContain("| 100 |", phone.Last);
        Assert.DoesNotContain("AF_101_1002_1.jpg", phone.Last);
    }

    [Fact]
    public void ExportCopiesTheDatabaseToDownloads()
    {
        var phone = new Phone().Run(server, LoginThen("tap Download database"));
        Assert.Contains("has been downloaded in the DOWNLOAD directory", phone.Last);
        // The export must leave exactly one file in storage/Download under the phone's data
        // directory, named with the user; its name must appear on the screen.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(phone.Data, "storage", "Download"), "SELRAVAN_ana_*.db3"));
        Assert.Contains(Path.GetFileName(file), phone.Last);
    }

    [Fact]
    public void VersionIsShown()
    {
        var phone = new Phone().Run(server, LoginThen("tap Version"));
        Assert.Contains("version:", phone.Last);
        Assert.Contains("1.0.0", phone.Last);
    }

    [Fact]
    public void LogoutForgetsTheRememberedLogin()
    {
        // A remembered login opens the trial list on restart until the user logs out.
        var phone = new Phone().Run(server, "toggle 3", "type Username ana", "type Password ana-pass-1", "tap LOGIN", "answer Accept",
            "tap Logout", "answer Yes");
        Assert.Contains("(LoginPage)", phone.Last);
        // Running only screen restarts the app over the same data, and the login page shows that
        // logging out cleared the remembered login.
        phone.Run(server, "screen");
        Assert.Contains("(LoginPage)", phone.Last);
    }

    [Fact]
    public void SettingsOpenAndGoBack()
    {
        var phone = new Phone().Run(server, LoginThen("tap Settings", "back"));
        Assert.Contains("(AppSettingsView)", phone.After("tap Settings"));
        Assert.Contains("(TrialsPage)", phone.Last);
    }
}
