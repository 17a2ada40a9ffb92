/*
 * Drives a simulated phone through touch scripts on a trial's assessment list and checks the
 * screens it renders, sometimes alongside the server's own record of a trial's assessments. Each
 * test builds its script with Touches from the shared Phone.Login steps, a trial tap, network
 * toggles and page touches. Some tests call Run twice on one Phone and change or read the server
 * between the runs with CopyOnServer or Assessments. That way the second run starts from what the
 * first run left, both on the phone and on the server.
 */
using Xunit;

namespace MiroLix.Tests;

// A trial's assessments (TrialAssessmentsPage).
public class TrialAssessmentsTests : IClassFixture<Server>
{
    /// <summary>
    /// The class fixture gives every test of this class one instance. A copy one test adds stays on
    /// it for the others, and each test here uses its own eval number.
    /// </summary>
    readonly Server server;
    public TrialAssessmentsTests(Server server) => this.server = server;

    /// <summary>
    /// Uses the yyyy-MM-dd form in which, according to the assertions below, the list rows, the
    /// date picker and the server's EvDate all show dates.
    /// </summary>
    static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
    /// <summary>
    /// Touches that open each trial from the trial list by tapping text in its title.
    /// </summary>
    const string Maize = "tap Pre-emergence", Tomato = "tap Late blight";
    // Turning the network off or on shows a banner for five seconds.
    static readonly string[] Offline = { "net off", "wait 6" }, Online = { "net on", "wait 6" };
    // A second login on the same phone: the predefined evaluations are already up to date, so no alert.
    static readonly string[] Relogin = Phone.Login[..3];

    /// <summary>
    /// Flattens single touches and touch arrays into one script, keeping their order. For example,
    /// Touches(Offline, Maize) gives net off, wait 6, tap Pre-emergence. A part that is neither a
    /// string nor a string array makes the cast throw.
    /// </summary>
    static string[] Touches(params object[] parts) =>
        parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

    /// <summary>
    /// Returns the server's JSON for a trial's assessments as raw text; the tests search it for
    /// EvNumber and EvDate fields rather than parsing it.
    /// </summary>
    string Assessments(int trial) => server.Get($"/info/assessments/?trial_id={trial}");

    // Another user of the trial adds an assessment on the server, as the app's copy does.
    void CopyOnServer(long assessment, string number)
    {
        // A fresh cookie container keeps the session from the login below for the second post and
        // shares it with no other client.
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() }) { BaseAddress = new Uri(server.Url) };
        const string P = "/selravan/rest_api/app_mobile";
        // Logs in as ben; EnsureSuccessStatusCode fails the test if the login is refused.
        http.PostAsync(P + "/auth/login/", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "ben", ["password"] = "ben-pass-2" })).Result.EnsureSuccessStatusCode();
        // The form carries the source assessment id, a three-character eval number and today's
        // date.
        var form = new MultipartFormDataContent { { new StringContent(assessment.ToString()), "assessment" }, { new StringContent(number), "ev_number" }, { new StringContent(Today), "ev_date" } };
        // Each .Result blocks on its async call, which keeps the helper synchronous; the reply
        // text must contain true.
        Assert.Contains("true", http.PostAsync(P + "/add/duplicate_assessment/", form).Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void ListShowsTheTrialsAssessmentsAndOpensOne()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Maize, "tap row: 002"));
        // Rows render as row: number | date; row 002 is expected to carry today's date.
        Assert.Contains("row: 001 |", phone.After(Maize));
        Assert.Contains("row: 002 | " + Today, phone.After(Maize));
        Assert.Contains("(EditAssessmentPage)", phone.Last);
    }

    [Fact]
    public void RefreshShowsWhatTheServerGainedAndRefusesOffline()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Maize));
        // The server gains copy 061 while the phone is closed, between the two runs.
        CopyOnServer(1003, "061");
        // The second run logs in again, goes offline, opens the list and refreshes, which is
        // refused with an alert to accept. It then comes back online and refreshes again.
        phone.Run(server, Touches(Relogin, Offline, Maize, "tap ic_autorenew", "answer Accept", Online, "tap ic_autorenew"));
        // The list opened offline has no row for 061.
        Assert.DoesNotContain("row: 061", phone.After(Maize));
        Assert.Contains("Assessment list cannot be updated", phone.All);
        Assert.Contains("row: 061 | " + Today, phone.Last);
    }

    [Fact]
    public void CalendarMarksTheDaysAndOpensAnAssessmentOfAChosenDay()
    {
        // The calendar marks a day that has assessments with a trailing asterisk, so this touch
        // names today's marked day.
        var day = $"tap {Today} *";
        // Copies an assessment of the tomato trial as 071 dated today, so that today has both 002
        // and 071. It then opens the calendar, picks today and chooses 071.
        var phone = new Phone().Run(server, Touches(Phone.Login, Tomato, "tap ic_file_copy", "type __ 071", "type DatePicker " + Today, "tap ACCEPT",
            "tap ic_calendar", day, "toggle Assessment 071", "tap ACCEPT"));
        Assert.Contains(Today + " *", phone.After("tap ic_calendar"));
        Assert.Contains("Assessment 002", phone.After(day));
        Assert.Contains("Assessment 071", phone.After(day));
        Assert.Contains("(EditAssessmentPage)", phone.Last);
    }

    [Fact]
    public void TrialDesignShowsThePlots()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Tomato, "tap ic_viewtab"));
        Assert.Contains("Trial Design", phone.Last);
        // The design view lists no assessment rows.
        Assert.DoesNotContain("row: 001", phone.Last);
    }

    [Fact]
    public void CopyChecksTheEvalNumberAndAddsTheCopyOnTheServer()
    {
        // Tomorrow's date, so the row and the server record checked below can only come from this
        // copy.
        var date = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        // Tries three numbers: 002 repeats an existing number, 31 is refused for its length, and
        // 031 is accepted with tomorrow's date.
        var phone = new Phone().Run(server, Touches(Phone.Login, Maize, "tap ic_file_copy", "type __ 002", "tap ACCEPT", "answer Accept",
            "type __ 31", "tap ACCEPT", "answer ACCEPT", "type __ 031", "type DatePicker " + date, "tap ACCEPT"));
        Assert.Contains("Eval. repeated number", phone.All);
        Assert.Contains("Eval. number must be 3 characters", phone.All);
        Assert.Contains("row: 031 | " + date, phone.Last);
        // The server's JSON for trial 102 must hold the copy's number and date as adjacent fields.
        Assert.Contains($"\"EvNumber\":\"031\",\"EvDate\":\"{date}", Assessments(102));
    }

    [Fact]
    public void AnOfflineCopyShowsItIsPendingAndCanBeDeleted()
    {
        // Made offline, copy 041 stays on the phone only. Its warning icon explains that it is
        // pending, and its delete icon removes it after confirmation.
        var phone = new Phone().Run(server, Touches(Phone.Login, Maize, Offline, "tap ic_file_copy", "type __ 041", "tap ACCEPT",
            "tap ic_warning", "answer Accept", "tap ic_delete_green", "answer Yes"));
        Assert.Contains("row: 041", phone.After("tap ACCEPT"));
        Assert.Contains("Updating is pending in the server", phone.After("tap ic_warning"));
        Assert.Contains("Are you sure you want to delete the assessment?", phone.After("tap ic_delete_green"));
        Assert.DoesNotContain("row: 041", phone.Last);
        // The other rows survive the delete.
        Assert.Contains("row: 001", phone.Last);
    }

    [Fact] // Queued offline changes are sent before the list is loaded
    public void AnOfflineCopyIsSentWhenTheListOpensOnline()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Maize, Offline, "tap ic_file_copy", "type __ 051", "tap ACCEPT"));
        // Before the second run, the copy made offline is not yet on the server.
        Assert.DoesNotContain("\"051\"", Assessments(102));
        // Opening the list online sends the queued copy; afterwards its row shows no pending
        // warning icon.
        phone.Run(server, Touches(Relogin, Maize));
        Assert.Contains("\"051\"", Assessments(102));
        Assert.Contains("row: 051", phone.Last);
        Assert.DoesNotContain("ic_warning", phone.Last);
    }

    [Fact]
    public void UploadAllAndDeleteAllSayWhenTheTrialHasNothingLocal()
    {
        // The tomato trial has no local samples or general views yet, so each Upload All and
        // Delete All ends in alerts to accept. Offline, Upload All is refused outright.
        var phone = new Phone().Run(server, Touches(Phone.Login, Tomato, "tap Upload All", "answer Accept", "answer Accept", "tap Delete All", "answer Accept", "answer Accept",
            Offline, "tap Upload All"));
        Assert.Contains("There are no Samples to upload", phone.All);
        Assert.Contains("There are no Samples to delete", phone.After("tap Delete All"));
        Assert.Contains("There are no General Images or Videos to delete", phone.All);
        Assert.Contains("Uploading is disabled when there is no connection", phone.Last);
    }

    [Fact]
    public void DeleteAllRemovesTheTrialsLocalValuesAndGeneralViews()
    {
        // Fills every value of assessment 002 with 100 and adds a gallery photo as a general view.
        // It then runs Delete All with both confirmations and reopens 002 to check.
        var phone = new Phone().Run(server, Touches(Phone.Login, Tomato, "tap row: 002", "wait 1", "tap Button: FILL",
            "answer Fill in all values with 100", "answer Accept", "tap Change to General Views", "tap ic_camera", "answer Select from gallery",
            "back", "tap OK", "tap Delete All", "answer Yes", "answer Yes", "tap row: 002", "wait 1"));
        Assert.Contains("LEAF/LEAF | 100 |", phone.After("answer Select from gallery"));
        Assert.Contains("AF_101_1002_1.jpg", phone.After("answer Select from gallery"));
        // The second confirmation asks about the general images and videos.
        Assert.Contains("delete all General Images and Videos", phone.Screens.First(s => s.StartsWith("answer Yes")));
        Assert.DoesNotContain("| 100 |", phone.Last);
        Assert.DoesNotContain("AF_101_1002_1.jpg", phone.Last);
    }

    [Fact]
    public void AssessmentAnalysisOpensFromTheTrial()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Tomato, "tap Assess. Analysis", "tap ic_view_list"));
        Assert.Contains("(AssessmentAnalysisPage)", phone.Last);
        Assert.Contains("EU-ES-FUN-TOM-PR12-0001", phone.Last);
    }
}
