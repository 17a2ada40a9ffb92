using System.Text.Json.Nodes;

namespace MiroLix.Tests;

// Work queued offline is sent when the connection returns, or from app settings.
public class OfflineSyncTests : IClassFixture<Server>
{
    readonly Server server;
    public OfflineSyncTests(Server server) => this.server = server;

    // Queued rows left in the phone's database: copies, assessment edits and growth-stage changes.
    static long Queued(Phone phone)
    {
        using var db = new SQLite.SQLiteConnection(Path.Combine(phone.Data, "SELRAVAN_ana.db3"));
        return db.ExecuteScalar<long>("select count(*) from AssesmentBD where CopyId > 0 or SaveSer = 1")
            + db.ExecuteScalar<long>("select count(*) from GSChangesBD");
    }

    string Assessments(int trial) => server.Get("/info/assessments/?trial_id=" + trial);

    static readonly string Later = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd");

    // A copy, an assessment date edit and a crop growth-stage change, made offline.
    [Fact]
    public void ReconnectShowsTheBannerAndSendsOfflineWork()
    {
        var phone = new Phone().Run(server, [.. Phone.Login, "tap Late blight", "net off", "wait 6",
            "tap ic_file_copy", "type 1 003", "tap ACCEPT", "tap row: 002", "type DatePicker: " + Later,
            "tap GS 61/65", "type 2 69", "tap ACCEPT", "answer Accept", "net on", "wait 6"]);
        Assert.Contains("No internet available", phone.After("net off"));
        Assert.Contains("You are now connected to internet", phone.After("net on"));
        var sent = Assessments(101);
        Assert.Contains("\"EvNumber\":\"003\"", sent);
        Assert.Contains("\"EvNumber\":\"002\",\"EvDate\":\"" + Later, sent);
        Assert.Contains("\"GsTo\":\"69\"", sent);
        Assert.Equal(0, Queued(phone));
    }

    // Samples per plot changed offline on two trials' assessments: every assessment's pending part rates are sent, not only the last one's.
    [Fact]
    public void ReconnectSendsThePendingPartRatesOfEveryAssessment()
    {
        new Phone().Run(server, [.. Phone.Login, "tap EU-ES-HER-MAI", "back", "tap EU-ES-FUN-TOM", "net off", "wait 6", "tap row: 002", "wait 1",
            "tap Samples/plot (LEAF)", "type 1 7", "answer ACCEPT", "answer Accept", "back", "tap OK", "back",
            "tap EU-ES-HER-MAI", "tap row: 002", "wait 1", "tap Samples/plot (PLOT)", "type 1 3", "answer ACCEPT", "answer Accept", "net on", "wait 6"]);
        long Samples(int trial, long id) => (long)JsonNode.Parse(Assessments(trial))["Trial_assessments"].AsArray()
            .First(a => (long)a["Id"] == id)["Crops"][0]["Organisms"][0]["Combinations"][0]["Subsamples_number"];
        Assert.Equal((3L, 7L), (Samples(102, 1004), Samples(101, 1002)));
    }

    [Fact]
    public void ReconnectAfterAnOfflineLoginLogsInAgainBeforeSending()
    {
        var phone = new Phone().Run(server, [.. Phone.Login, "tap Late blight"]);
        phone.Run(server, "net off", "type Username ana", "type Password ana-pass-1", "tap LOGIN", "answer Accept",
            "tap Late blight", "tap ic_file_copy", "type 1 006", "tap ACCEPT", "net on", "wait 6");
        Assert.Contains("\"EvNumber\":\"006\"", Assessments(101));
        Assert.Contains("(TrialAssessmentsPage)", phone.Last);
        Assert.Equal(0, Queued(phone));
    }

    [Fact]
    public void OfflineModeShowsNoConnectionBanner()
    {
        var phone = new Phone().Run(server, [.. Phone.Login, "tap Settings", "toggle 4", "tap ACCEPT", "net off"]);
        Assert.DoesNotContain("InfoPage", phone.After("net off"));
        Assert.DoesNotContain("No internet available", phone.After("net off"));
    }

    // On the camera page (under its tutorial popup, whose flag takes one more back) the connection handler leaves the queue alone; app settings' ACCEPT sends it.
    [Fact]
    public void SettingsAcceptSendsWorkLeftQueued()
    {
        var phone = new Phone().Run(server, [.. Phone.Login, "tap Pre-emergence", "tap row: 002", "net off", "wait 6",
            "type DatePicker: " + Later, "tap ic_camera", "net on", "back", "back", "back", "tap Settings", "tap ACCEPT"]);
        Assert.DoesNotContain("connected to internet", phone.After("net on"));
        Assert.Contains("\"EvNumber\":\"002\",\"EvDate\":\"" + Later, Assessments(102));
        Assert.Equal(0, Queued(phone));
    }
}
