// Camera: sample photos, values and comments entered with them, and the tutorial video, on the tomato
// trial's assessment 002 (dated today; plots 101, 102, 201, 202; LEAF has 4 samples a plot).
namespace MiroLix.Tests;

public class CameraTests(Server server) : IClassFixture<Server>
{
    static readonly string[] Camera = [.. Phone.Login, "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "tap ic_camera", "answer NO"];

    // Settings, CAMERA section: the switches by their labels.
    static string[] Settings(params string[] switches) =>
        [.. Phone.Login, "tap Settings", "tap CAMERA", .. switches.Select(s => "toggle " + s), "tap ACCEPT"];

    static List<Models.Sample> Photos(Phone phone)
    {
        using var db = new SQLite.SQLiteConnection(Path.Combine(phone.Data, "SELRAVAN_ana.db3"));
        return db.Table<Models.Sample>().Where(s => s.ImageLocal != "noimages.png").OrderBy(s => s.SampleNumber).ToList();
    }

    // Two shots (after the tutorial) are plot 101's samples 1 and 2 of LEAF, saved as files and shown on return.
    [Fact]
    public void SamplePhotosAreSavedAndStepToTheNextSample()
    {
        var phone = new Phone().Run(server, [.. Camera, "tap ACCEPT", "tap ic_close", "tap CameraPreview", "tap CameraPreview", "back"]);
        Assert.Contains("Plot: 101", phone.Last);
        Assert.Contains("low/AF_101_1002_101_2_71.jpg", phone.Last);
        var photos = Photos(phone);
        Assert.Equal([1L, 2L], photos.Select(p => p.SampleNumber));
        Assert.All(photos, p => Assert.True(p.PlotNumber == 101 && p.PartRated == "LEAF" && p.forUpload && File.Exists(p.ImageLocal) && File.Exists(p.ImageLocalLow)));
    }

    // With values entered before the picture, the popup opens for sample 1; its comment and value go with
    // the photo, and the popup opens again for sample 2.
    [Fact]
    public void ValuesAndCommentEnteredBeforeThePhotoGoWithIt()
    {
        var phone = new Phone().Run(server, [.. Settings("How to take pictures tutorial", "Enter evaluations: before the picture"),
            "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "tap ic_camera", "answer NO",
            "tap ic_comment_green", "type Editor Near the path", "tap ACCEPT", "type MyEntry 42", "tap ACCEPT", "tap CameraPreview"]);
        Assert.Contains("Sample: 1", phone.After("answer NO"));
        Assert.Contains("PopupCombinationPage", phone.Last);
        Assert.Contains("Sample: 2", phone.Last);
        var photo = Assert.Single(Photos(phone));
        Assert.Equal("[{\"id\":4004, \"value\":42}]", photo.Combinations);
        Assert.Equal("Near the path", photo.Comment);
    }

    // With values entered after the picture, the popup is for the sample just taken; ACCEPT or CANCEL moves on, and
    // the camera opened again starts at the first sample still without a photo.
    [Fact]
    public void ValuesAfterThePhotoAreForThatSampleAndTheCameraMovesOn()
    {
        var phone = new Phone().Run(server, [.. Settings("How to take pictures tutorial", "Enter evaluations: after the picture"),
            "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "tap ic_camera", "answer NO", "screen",
            "tap CameraPreview", "type MyEntry 5", "tap ACCEPT", "tap CameraPreview", "tap CANCEL", "back",
            "tap ic_camera", "answer NO", "tap CameraPreview"]);
        Assert.StartsWith("screen\n== (CameraPage) ==", phone.Screens.First(s => s.StartsWith("screen")));
        var shots = phone.Screens.Where(s => s.StartsWith("tap CameraPreview")).ToList();
        for (int i = 0; i < 3; i++) Assert.Contains($"Plot: 101\nSample: {i + 1}", shots[i]);
        using var db = new SQLite.SQLiteConnection(Path.Combine(phone.Data, "SELRAVAN_ana.db3"));
        Assert.Equal("[{\"id\":4004, \"value\":5}]", db.Table<Models.CombinationsBD>().Single(c => c.NumPlot == 101 && c.NumSample == 1).Combination);
    }

    // Taking pictures needs the phone's location: with it off the app says so and stays; on, the camera opens.
    [Fact]
    public void LocationIsNeededToTakePictures()
    {
        var phone = new Phone().Run(server, [.. Phone.Login, "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "gps off", "tap ic_camera",
            "answer Accept", "gps on", "tap ic_camera", "answer NO"]);
        Assert.Contains("Location data is required to take pictures.", phone.Screens.First(s => s.StartsWith("tap ic_camera")));
        Assert.Contains("(EditAssessmentPage)", phone.After("answer Accept"));
        Assert.Contains("PopupWatchVideo, popup over CameraPage", phone.Last);
    }

    // The tutorial opens with the camera; "don't show again" keeps it closed the next time.
    [Fact]
    public void TutorialVideoCanBeTurnedOff()
    {
        var phone = new Phone().Run(server, [.. Camera, "toggle 1", "tap ACCEPT", "tap ic_close", "back", "tap ic_camera", "answer NO"]);
        Assert.Contains("PopupWatchVideo", phone.Screens.First(s => s.StartsWith("answer NO")));
        Assert.Contains("PopupVideo", phone.After("tap ACCEPT"));
        Assert.StartsWith("answer NO\n== (CameraPage) ==", phone.Last);
    }
}
