using System.Text.Json;
using Xunit;

namespace MiroLix.Tests;

// Uploading assessments, from their page and from the trial lists, through the upload popups.
public class UploadTests : IClassFixture<Server>
{
    readonly Server server;
    public UploadTests(Server server) => this.server = server;

    const string Tomato = "EU-ES-FUN-TOM-PR12-0001", Maize = "EU-ES-HER-MAI-PR07-0002";

    static string[] Touches(params object[] parts) =>
        parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

    // Today's assessment 002 of a trial, opened from the trial list.
    static string[] Open(string trial) => new[] { "tap " + trial, "tap row: 002" };

    // A value typed on the keypad of a trial's value editor into the first combination showing `combination`
    // (plot 1 or 101, sample 1); the tomato trial first asks to set its location.
    static string[] Value(string trial, string combination, params string[] keys) =>
        new[] { "tap ic_list_alt.png" }.Concat(trial == Tomato ? new[] { "answer NO" } : new string[0])
            .Append("tap " + combination).Concat(keys.Select(k => "tap Button: " + k)).Append("tap Button: BACK").ToArray();

    // The screen after the first touch that starts with `touch`.
    static string First(Phone phone, string touch) => phone.Screens.First(s => s.StartsWith(touch));

    // A general photo and a general video picked from the gallery.
    static readonly string[] GeneralViews =
        { "tap Change to General Views", "tap ic_camera", "answer Select from gallery", "tap ic_videocam.png", "answer Select from gallery" };

    // Leaves an assessment (closing its completeness summary) and its trial, back to the trial list.
    static readonly string[] ToTrials = { "back", "tap OK", "back" };

    static string Evaluations(Server s, long assessment, long plot) => s.Get($"/info/samples_decimal/?assessment={assessment}&plot={plot}");

    static (int images, int videos) Media(Server s, long trial, long assessment)
    {
        var a = JsonDocument.Parse(s.Get($"/info/assessments/?trial_id={trial}")).RootElement.GetProperty("Trial_assessments")
            .EnumerateArray().First(x => x.GetProperty("Id").GetInt64() == assessment);
        return (a.GetProperty("NumImages").GetInt32(), a.GetProperty("NumVideos").GetInt32());
    }

    [Fact]
    public void UploadSendsPhotosValuesAndGeneralViewsAndLeavesNothingPending()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Open(Tomato), GeneralViews, "tap Change to Sample images",
            "tap ic_camera", "answer NO", "tap ACCEPT", "tap ic_close", "tap CameraPreview", "back", // a photo of plot 101's first LEAF sample
            Value(Tomato, "DISINC/PERCENT/1/LEAF", "2", "5"),
            "tap ic_upload.png", "tap YES", "answer ACCEPT", "tap YES", "answer ACCEPT", "tap ic_upload.png", "answer Accept"));
        Assert.Contains("All Samples have been correctly uploaded", First(phone, "tap YES"));
        Assert.Contains("The photos/videos has been uploaded", phone.Screens[^4]);
        Assert.Contains("There are no Samples to upload", phone.Screens[^2]);
        Assert.Contains("There are no General Images or Videos to upload", phone.Last);
        // One sample on the server: the photo with its value.
        Assert.Contains("\"evaluations\":[{\"combination_id\":4004,\"value\":25}]}]", Evaluations(server, 1002, 111));
        Assert.Equal((2, 1), Media(server, 101, 1002));
        // The setting "delete images and videos after uploading" is on by default: only the small copies stay.
        Assert.Empty(Directory.GetFiles(Path.Combine(phone.Data, "files"), "AF_*"));
    }

    [Fact]
    public void UploadAllAsksForEachAssessmentOfEveryTrial()
    {
        using var own = new Server(); // the answer No must leave the tomato value off the server
        var phone = new Phone().Run(own, Touches(Phone.Login,
            Open(Tomato), Value(Tomato, "CONTRO/PERCENT/1/PLOT", "4", "0"), ToTrials,
            Open(Maize), Value(Maize, "CONTRO/%/1/PLOT", "3"), ToTrials,
            "tap Upload All", "tap No", "tap Yes", "answer ACCEPT"));
        Assert.Contains(Tomato + "\n002\nThere are uncompleted Samples", phone.After("tap Upload All"));
        Assert.Contains(Maize + "\n002\nThere are uncompleted Samples", phone.After("tap No"));
        Assert.Contains("All Samples have been correctly uploaded", phone.After("tap Yes"));
        Assert.Contains("There are no General Images or Videos to upload", phone.Last);
        Assert.DoesNotContain("4005", Evaluations(own, 1002, 111));
        Assert.Contains("\"combination_id\":4015,\"value\":3", Evaluations(own, 1004, 121));
    }

    [Fact]
    public void TrialUploadAllSendsTheTrialsAssessments()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Open(Maize), Value(Maize, "CONTRO/PERCENT/1/PLOT", "7"), "back", "tap OK",
            "tap Upload All", "toggle Apply selected option", "tap Yes"));
        Assert.Contains("Apply selected option (YES/NO) to all Assessments", phone.After("tap Upload All"));
        Assert.Contains("There are no General Images or Videos to upload", phone.Last);
        Assert.Contains("\"combination_id\":4008,\"value\":7", Evaluations(server, 1004, 121));
    }

    [Fact]
    public void CancelStopsTheRunningUploadAndKeepsTheRestPending()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Open(Maize), GeneralViews,
            "tap ic_upload.png", "answer Accept", "net slow", "tap YES", "tap CANCEL", "answer Yes", "wait 8", "net on",
            "tap ic_upload.png", "answer Accept", "tap YES"));
        Assert.Contains("CANCEL", First(phone, "tap YES"));
        Assert.Contains("you want to cancel the upload?", phone.After("tap CANCEL"));
        // Still pending: the next upload offers the general views again and sends them, once each.
        Assert.Contains("Do you want to upload the General Images and Videos", phone.Screens[^2]);
        Assert.Contains("The photos/videos has been uploaded", phone.Last);
        Assert.Equal((1, 1), Media(server, 102, 1004));

        // Cancelled while sending four sample photos (on a server of its own): those sent stay sent, and neither "Upload ok"
        // nor the general views' upload follows.
        using var own = new Server();
        phone = new Phone().Run(own, Touches(Phone.Login, Open(Tomato), "tap ic_camera", "answer NO", "tap ACCEPT", "tap ic_close",
            "tap CameraPreview", "tap CameraPreview", "tap CameraPreview", "tap CameraPreview", "back", GeneralViews, "tap Change to Sample images",
            "tap ic_upload.png", "net slow", "tap YES", "wait 2", "tap CANCEL", "answer Yes", "wait 8"));
        Assert.Contains("(EditAssessmentPage)", phone.Last);
        Assert.DoesNotContain("-- alert", phone.Last);
        Assert.InRange(Media(own, 101, 1002).images, 1, 3);
    }

    [Fact] // no connection
    public void OfflineUploadIsRefusedAndTheValuesStayPending()
    {
        var phone = new Phone().Run(server, Touches(Phone.Login, Open(Tomato), Value(Tomato, "CONTRO/PERCENT/1/PLOT", "6"),
            "net off", "wait 6", "tap ic_upload_off.png", "answer Accept", "tap Upload All"));
        Assert.Contains("Uploading is disabled when there is no connection with the SelraVan server", phone.After("tap ic_upload_off.png"));
        Assert.Contains("Uploading is disabled when there is no connection with the SelraVan server", phone.Last);
        Assert.DoesNotContain("4005", Evaluations(server, 1002, 111));
        phone.Run(server, Touches(Phone.Login[..3], Open(Tomato), "tap Upload All", "tap Yes"));
        Assert.Contains("All Samples have been correctly uploaded", phone.Last);
        Assert.Contains("\"combination_id\":4005,\"value\":6", Evaluations(server, 1002, 111));
    }
}
