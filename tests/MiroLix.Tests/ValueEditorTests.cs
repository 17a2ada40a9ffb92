/*
 * Each test drives a simulated Phone against the shared Server with a script of touch, type, say
 * and answer steps, then checks the screen text the Phone recorded. Editor prefixes every script
 * with the login and the path into assessment 002's value editor, so each test starts at plot 101,
 * sample 1. Assertions read a screen by the step that led to it (After), counting back from the
 * end (Screens[^n]), or at the end (Last). Some tests then run a second script on a new Phone to
 * check a related rule.
 */
using Xunit;

namespace MiroLix.Tests;

// The value editor (EditCombinationView) opened from an assessment, driven by EditAssessmentViewModel.
public class ValueEditorTests : IClassFixture<Server>
{
    /// <summary>
    /// xUnit creates this fixture once and shares it across every test in the class through
    /// IClassFixture.
    /// </summary>
    readonly Server server;
    public ValueEditorTests(Server server) => this.server = server;

    // Log in, open today's assessment 002 of the tomato trial and its value editor (plot 101, sample 1).
    static string[] Editor(params string[] touches) => Phone.Login.Concat(new[]
    {
        "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "tap ic_list_alt.png", "answer NO"
    }).Concat(touches).ToArray();

    /// <summary>
    /// Each prefix ends just before a field's value in the screen text, so Leaf + "25\n" matches a
    /// LEAF field holding exactly 25, and Leaf + "\n" matches an empty one.
    /// </summary>
    const string Leaf = "PHYTIN/DISINC/PERCENT/1/LEAF/LEAF\": ", Plot = "PHYTIN/CONTRO/PERCENT/1/PLOT/PLOT\": ";

    [Fact]
    public void KeypadValuesAreSavedAndShownAgain()
    {
        // The keys 2, 5, 0 give 250, and Del removes the 0 to leave 25. Next then moves to the
        // plot field, which takes Missing, and the editor is reopened so the checks read saved
        // values.
        var phone = new Phone().Run(server, Editor(
            "tap 1/LEAF/LEAF", "tap Button: 2", "tap Button: 5", "tap Button: 0", "tap Button: Del", "tap Button: Next",
            "tap Button: Missing", "tap Button: BACK", "back", "tap OK",
            "tap row: 002", "tap ic_list_alt.png", "answer NO"));
        Assert.Contains("(EditCombinationView", phone.After("tap Button: Next"));
        Assert.Contains("LEAF/LEAF | 25", phone.After("tap row: 002"));
        Assert.Contains("Plot: 101", phone.After("tap row: 002"));
        Assert.Contains(Leaf + "25\n", phone.Last);
        Assert.Contains(Plot + ".\n", phone.Last);

        // A value typed with a leading separator is saved as a number.
        phone = new Phone().Run(server, Editor("tap 1/LEAF/LEAF", "type 1/LEAF/LEAF .5", "tap Button: BACK"));
        // A typed ".5" is expected back as 0.5.
        Assert.Contains("LEAF/LEAF | 0.5 |", phone.Last);
    }

    [Fact]
    public void PercentAbove100IsRefused()
    {
        var phone = new Phone().Run(server, Phone.Login.Concat(new[]
        {
            "tap EU-ES-HER-MAI-PR07-0002", "tap row: 002", "tap ic_list_alt.png",
            "tap CONTRO/%/1/PLOT", "tap Button: 2", "tap Button: 0", "tap Button: 0", "answer Accept"
        }).ToArray());
        // Screens[^2] is the screen before the final answer: the third 0 would make 200, so the
        // refusal popup appears and accepting it leaves 20.
        Assert.Contains("You can only enter integers between 0 and 100", phone.Screens[^2]);
        Assert.Contains("CONTRO/%/1/PLOT/PLOT\": 20\n", phone.Last);
    }

    [Fact]
    public void StepsMoveBetweenPlotsAndSamples()
    {
        var phone = new Phone().Run(server, Editor(
            "tap Button: Next Sample", "tap Button: Next Plot", "tap Plot:", "answer 201 (Treat. number: 1)",
            "tap Button: Prev. Sample", "tap Button: Prev. Plot"));
        Assert.Contains("Plot: 101\nSample: 2", phone.After("tap Button: Next Sample"));
        Assert.Contains("Plot: 102\nSample: 1", phone.After("tap Button: Next Plot"));
        Assert.Contains("Plot: 201\nSample: 1", phone.After("answer 201"));
        // Plot numbers are not consecutive: the plot before 201 is 102, at its last sample.
        Assert.Contains("Plot: 102\nSample: 4", phone.After("tap Button: Prev. Sample"));
        Assert.Contains("Plot: 101\nSample: 1", phone.Last);

        // Treatment-number order (app settings) steps from the plot shown: 101, 201 (treatment 1), 102 (treatment 2).
        phone = new Phone().Run(server, Phone.Login.Concat(new[] {
            "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "tap Settings", "tap SAMPLES", "toggle Order: treatment number", "tap ACCEPT",
            "tap ic_list_alt.png", "answer NO", "tap Button: Next Plot", "tap Button: Next Plot", "tap Button: Prev. Plot" }).ToArray());
        // The last three screens follow Next Plot, Next Plot and Prev. Plot, starting from 101:
        // 201, then 102, then back to 201.
        Assert.Contains("Plot: 201\n", phone.Screens[^3]);
        Assert.Contains("Plot: 102\n", phone.Screens[^2]);
        Assert.Contains("Plot: 201\n", phone.Last);
    }

    [Fact]
    public void MovePlotCarriesTheTypedValueToTheTarget()
    {
        var phone = new Phone().Run(server, Editor(
            "tap Button: SSU/PR", "answer LEAF", "tap 1/LEAF/LEAF", "tap Button: 2", "tap ic_cut", "answer 202 (Treat. number: 2)",
            "tap Plot:", "answer 101 (Treat. number: 1)"));
        // The target list left after the cut does not offer plot 101, the one being edited.
        Assert.DoesNotContain("101 (Treat. number: 1)", phone.After("tap ic_cut"));
        Assert.Contains("Plot: 202", phone.After("answer 202"));
        Assert.Contains(Leaf + "2\n", phone.After("answer 202"));
        // Back on 101, the LEAF field is empty because its 2 went with the move to 202.
        Assert.Contains(Leaf + "\n", phone.Last);
    }

    // A photo of 101's LEAF sample 1 moved onto 202, whose sample 1 already has one: the moved photo's file stays.
    [Fact]
    public void MovePlotKeepsTheMovedPhoto()
    {
        // The photo and move scripts run twice, so the second move lands on 202 after it already
        // holds the first photo.
        string[] shot = { "tap ic_camera", "answer NO", "tap ACCEPT", "tap ic_close", "tap CameraPreview", "back" };
        string[] move = { "tap ic_list_alt.png", "answer NO", "tap Button: SSU/PR", "answer LEAF", "tap ic_cut", "answer 202 (Treat. number: 2)" };
        var phone = new Phone().Run(server, Phone.Login.Concat(new[] { "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002" })
            .Concat(shot).Concat(move).Concat(new[] { "tap Plot:", "answer 101 (Treat. number: 1)", "tap 1/LEAF/LEAF", "tap Button: 2", "tap Button: BACK" })
            .Concat(shot).Concat(move).Concat(new[] { "tap Yes", "tap Button: BACK" }).ToArray());
        Assert.Contains("Selected Plot has already images", phone.After("answer 202"));
        // The stored sample row is read straight from the app's SQLite file to confirm that its
        // image path still points to a file on disk.
        using var db = new SQLite.SQLiteConnection(Path.Combine(phone.Data, "SELRAVAN_ana.db3"));
        var moved = db.Table<Models.Sample>().Single(s => s.PlotNumber == 202 && s.SampleNumber == 1);
        Assert.True(File.Exists(moved.ImageLocal), moved.ImageLocal);
    }

    [Fact]
    public void FilterOrdersAndHidesCombinations()
    {
        var phone = new Phone().Run(server, Editor(
            "tap ic_pencil.png", "tap NEXT", "tap Button: DOWN", "tap NEXT",
            "tap ic_pencil.png", "tap CheckBox", "tap NEXT", "tap NEXT"));
        // Screens[^5] is the screen after the first filter pass, where DOWN was pressed, counted
        // back past the second pass's four steps.
        var ordered = phone.Screens[^5];
        Assert.True(ordered.IndexOf(Plot) < ordered.IndexOf(Leaf), ordered);
        Assert.Contains(Plot, phone.Last);
        // The second pass ticks a CheckBox, which hides the LEAF combination while the plot field
        // stays.
        Assert.DoesNotContain(Leaf, phone.Last);
    }

    [Fact]
    public void PlotCommentIsKept()
    {
        var phone = new Phone().Run(server, Editor(
            "tap ic_comment_green", "type 1 Leaves wet", "tap ACCEPT", "tap Button: Next Sample", "tap Button: Prev. Sample",
            "tap ic_comment_green"));
        // ACCEPT on the comment dialog returns to the value editor.
        Assert.Contains("(EditCombinationView", phone.After("tap ACCEPT"));
        // The comment is still there after moving to sample 2 and back, so it belongs to the plot
        // rather than the sample.
        Assert.Contains("SSU/PR: LEAF\n[1] Editor \"Plot comment\": Leaves wet", phone.Last);
    }
}
