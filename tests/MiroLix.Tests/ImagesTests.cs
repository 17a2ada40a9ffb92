// General views, the image carousel, the photo and video viewers and the samples details of the tomato
// trial's assessment 002 (trial 101, assessment 1002, dated today; plots 101, 102, 201, 202; LEAF has 4 samples a plot).
namespace MiroLix.Tests;

public class ImagesTests(Server server) : IClassFixture<Server>
{
    static string[] Open(params string[] touches) => [.. Phone.Login, "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", .. touches];

    // Two sample photos of plot 101 (LEAF samples 1 and 2), past the tutorial, back on the assessment.
    static readonly string[] TwoPhotos = ["tap ic_camera", "answer NO", "tap ACCEPT", "tap ic_close", "tap CameraPreview", "tap CameraPreview", "back"];

    static List<T> Rows<T>(Phone phone) where T : new()
    {
        using var db = new SQLite.SQLiteConnection(Path.Combine(phone.Data, "SELRAVAN_ana.db3"));
        return db.Table<T>().ToList();
    }

    static List<Models.Sample> Photos(Phone phone) => Rows<Models.Sample>(phone).Where(s => s.ImageLocal != "noimages.png").ToList();

    // General photos from the gallery and the camera and a recorded video are saved as files and rows and shown in
    // the carousel.
    [Fact]
    public void GeneralPhotoAndVideoAreSavedAndShown()
    {
        var phone = new Phone().Run(server, Open("tap Change to General Views", "tap ic_camera", "answer Select from gallery",
            "tap ic_camera", "answer Take picture", "answer NO", "tap CameraPreview", "back", "tap ic_videocam.png", "answer Record video"));
        Assert.Contains("General Views", phone.Last);
        Assert.Contains("files/low/AF_101_1002_1.jpg", phone.Last);
        Assert.Contains("files/low/AF_101_1002_2.jpg", phone.Last);
        Assert.Contains("ic_play_circle.png", phone.Last);
        var images = Rows<Models.GeneralImage>(phone).OrderBy(i => i.ImageNumber).ToList();
        Assert.Equal([1, 2], images.Select(i => i.ImageNumber));
        Assert.All(images, i => Assert.True(i.forUpload && File.Exists(i.ImageLocal) && File.Exists(i.ImageLocalLow)));
        var video = Assert.Single(Rows<Models.GeneralVideo>(phone));
        Assert.EndsWith("AF_V_101_1002_1.mp4", video.ImageLocal);
        Assert.True(video.forUpload && new FileInfo(video.ImageLocal).Length > 0);
    }

    // The carousel's plot and sample labels jump between the photos, full screen toggles, and general views
    // replace the sample photos.
    [Fact]
    public void CarouselJumpsToSamplesAndSwitchesToGeneralViews()
    {
        var phone = new Phone().Run(server, Open([.. TwoPhotos, "tap Sample: 1", "answer 2", "tap Plot: 101", "answer Cancel",
            "tap ic_fullscreen.png", "tap Change to General Views"]));
        Assert.Contains("Plot: 101", phone.After("back"));
        Assert.Contains("low/AF_101_1002_101_2_71.jpg", phone.After("back"));
        Assert.Contains("Select Sample number:", phone.After("tap Sample: 1"));
        Assert.Contains("Sample: 2\n", phone.After("answer 2"));
        Assert.Contains("101 (Treat. number: 1)", phone.After("tap Plot: 101"));
        Assert.Contains("ic_fullscreen_exit.png", phone.After("tap ic_fullscreen.png"));
        Assert.DoesNotContain("AF_101_1002_101", phone.Last);
        Assert.DoesNotContain("Plot: 101", phone.Last);
    }

    // A sample photo and a general video are opened from the carousel and deleted: rows and files go.
    [Fact]
    public void PhotoAndVideoAreViewedAndDeleted()
    {
        var phone = new Phone().Run(server, Open([.. TwoPhotos, "tap low/AF_101_1002_101_2_71.jpg", "tap delete.png", "answer Yes",
            "tap Change to General Views", "tap ic_videocam.png", "answer Record video", "tap ic_play_circle.png", "tap delete.png", "answer Yes"]));
        Assert.Contains("(SeeImageView)", phone.After("tap low/AF_101_1002_101_2_71.jpg"));
        Assert.Contains("files/AF_101_1002_101_2_71.jpg", phone.After("tap low/AF_101_1002_101_2_71.jpg"));
        Assert.DoesNotContain("AF_101_1002_101_2_71.jpg", phone.After("answer Yes"));
        Assert.Contains("(SeeVideoView)", phone.After("tap ic_play_circle.png"));
        Assert.DoesNotContain("ic_play_circle.png", phone.Last);
        var photo = Assert.Single(Photos(phone));
        Assert.Equal(1, photo.SampleNumber);
        Assert.False(File.Exists(Path.Combine(phone.Data, "files", "AF_101_1002_101_2_71.jpg")));
        Assert.Empty(Rows<Models.GeneralVideo>(phone));
        Assert.Empty(Directory.GetFiles(Path.Combine(phone.Data, "files"), "AF_V_*"));
    }

    // A photo whose sample has values asks whether to delete them too; cancel keeps the photo, accept without the
    // tick removes the photo and keeps the value (no longer marked as an image's).
    [Fact]
    public void PhotoWithValuesKeepsThemUnlessTicked()
    {
        var phone = new Phone().Run(server, Open([.. TwoPhotos, "tap ic_list_alt.png", "answer NO", "tap 1/LEAF/LEAF", "tap Button: 7",
            "tap Button: BACK", "tap low/AF_101_1002_101_1_71.jpg", "tap delete.png", "tap CANCEL", "tap delete.png", "tap ACCEPT"]));
        Assert.Contains("This sample image has evaluation data.", phone.After("tap delete.png"));
        Assert.Contains("(SeeImageView)", phone.After("tap CANCEL"));
        Assert.DoesNotContain("AF_101_1002_101_1_71.jpg", phone.Last);
        Assert.Equal(2, Assert.Single(Photos(phone)).SampleNumber);
        var value = Assert.Single(Rows<Models.CombinationsBD>(phone), c => c.NumPlot == 101 && c.NumSample == 1 && c.PartRated == "LEAF");
        Assert.Contains("7", value.Combination);
        Assert.False(value.IsImage);
    }

    // Samples details, opened right after the editor closes, counts the values of each sample by part rated; the
    // filter shows every plot and sample.
    [Fact]
    public void SamplesDetailsCountsValuesPerSample()
    {
        var phone = new Phone().Run(server, Open("tap ic_list_alt.png", "answer NO", "tap 1/LEAF/LEAF", "tap Button: 3", "tap Button: 5",
            "tap 1/PLOT/PLOT", "tap Button: 4", "tap Button: 0", "tap Button: Sample >", "tap 1/LEAF/LEAF", "tap Button: 8", "tap Button: BACK",
            "tap Samples details", "tap Filter", "tap Filter", "tap BACK"));
        var details = phone.After("tap Samples details");
        Assert.Contains("group: LEAF\n", details);
        Assert.Contains("row: Plot 101 | Sample 1 | 1/1\n[3] row: Plot 101 | Sample 2 | 1/1", details);
        Assert.Contains("group: PLOT\n[4] row: Plot 101 | Sample 1 | 1/1", details);
        var grid = phone.Screens.First(s => s.StartsWith("tap Filter"));
        Assert.Contains("row: Plot 202 | Sample 4 | 0/1", grid);
        Assert.Contains("group: PLOT\n", grid);
        Assert.DoesNotContain("Plot 202", phone.Screens.Last(s => s.StartsWith("tap Filter")));
        Assert.Contains("(EditAssessmentPage)", phone.Last);
    }
}
