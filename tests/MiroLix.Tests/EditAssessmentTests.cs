/*
 * Each test types touches into a fresh phone run on assessment 002 of the maize or tomato trial,
 * then checks the printed screens and, where an edit must reach the server, reads the server's
 * assessment JSON back. Open adds the login, trial and row touches and a one-second wait in front
 * of the test's own touches. Every test in the class shares one fixture server, so its edits
 * persist for the others; the header test starts its own Server because its edits would change the
 * row the rest open.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace MiroLix.Tests;

// An assessment's page (header, samples per plot, GS, added combinations, fill, delete, leave, trial location).
public class EditAssessmentTests : IClassFixture<Server>
{
    readonly Server server;
    public EditAssessmentTests(Server server) => this.server = server;

    const string Maize = "EU-ES-HER-MAI", Tomato = "EU-ES-FUN-TOM";

    // Logs in, opens the trial and its assessment 002 (ana's, dated today), then the given touches.
    static string[] Open(string trial, params string[] touches) =>
        Phone.Login.Concat(new[] { "tap " + trial, "tap row: 002", "wait 1" }).Concat(touches).ToArray();

    /// <summary>
    /// Logs in as ana through Server.Get, lists the trial's assessments and picks the one whose Id
    /// matches; First throws if no entry has that Id.
    /// </summary>
    static JsonNode Assessment(Server server, long trialId, long id) =>
        JsonNode.Parse(server.Get($"/info/assessments/?trial_id={trialId}"))["Trial_assessments"].AsArray().First(a => (long)a["Id"] == id);

    [Fact]
    public void HeaderCommentNumberAndDateReachTheServer()
    {
        using var own = new Server(); // the number and date change the row other tests open
        var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        var phone = new Phone().Run(own, Open(Maize, "tap ic_comment", "type Editor weeds emerging", "tap SAVE", "type DatePicker " + tomorrow));
        // Captures the bracketed index printed before the row's number, e.g. a line "[7]  002"
        // yields "7", so the next run can tap that field.
        var code = Regex.Match(phone.Last, @"\[(\d+)\]  002").Groups[1].Value;
        // A new Phone gets a new data folder but talks to the same server; "0A" is refused with a
        // length message and accepted twice, then "00b" is entered and shown upper-cased.
        phone = new Phone().Run(own, Open(Maize, "tap " + code, "type 1 0A", "answer ACCEPT", "answer ACCEPT", "tap " + code, "type 1 00b", "answer ACCEPT"));
        Assert.Contains("Incorrect length", phone.All);
        Assert.Contains("00B", phone.Last);
        var a = Assessment(own, 102, 1004);
        // Comparing one tuple checks all three server fields in a single assert, so a failure
        // shows every value at once.
        Assert.Equal(("00B", tomorrow, "weeds emerging"), ((string)a["EvNumber"], (string)a["EvDate"], (string)a["Comment"]));
    }

    [Fact]
    public void SamplesPerPlotOfAPartRatedIsChanged()
    {
        var phone = new Phone().Run(server, Open(Tomato, "tap Samples/plot (LEAF)", "type 1 5", "answer ACCEPT"));
        Assert.Contains("Samples/plot (LEAF): 5", phone.Last);
        // The JSON path takes the first crop, its first organism and that organism's first
        // combination, which holds LEAF's subsample count.
        Assert.Equal(5, (long)Assessment(server, 101, 1002)["Crops"][0]["Organisms"][0]["Combinations"][0]["Subsamples_number"]);
    }

    [Fact]
    public void CropAndOrganismGrowthStagesAreSaved()
    {
        // The crop's GS 16 becomes 17 and the organism's GS To changes from 18 to 19, so the
        // screen and the server must show both changes.
        var phone = new Phone().Run(server, Open(Maize, "tap GS 16", "type 1 17", "tap ACCEPT", "tap Button: GS: 14 / 18", "type 2 19", "tap ACCEPT"));
        Assert.Contains("GS 17/18", phone.Last);
        Assert.Contains("GS: 14 / 19", phone.Last);
        var crop = Assessment(server, 102, 1004)["Crops"][0];
        Assert.Equal(("17", "19"), ((string)crop["GsFrom"], (string)crop["Organisms"][0]["GsTo"]));
    }

    [Fact]
    public void ASpecificOrganismIsAddedAsANewCombination()
    {
        var phone = new Phone().Run(server, Open(Maize, "tap ic_add_circle", "answer Add a specific Organism",
            "tap Select Indication", "tap HERBICIDES", "tap Select Organism", "tap CHEAL", "type 5 12", "type 6 14",
            "tap Select Rating", "tap CONTRO", "tap Select CALC", "tap PERCENT", "tap Select Sample Size", "tap Plot - Whole",
            "tap Select Part Rated", "tap row: PLOT", "type 12 1", "type 13 1", "tap ADD", "answer Yes"));
        Assert.Contains("The combination has been added successfully", phone.Last);
        // A second phone with an empty data folder shows the combination only if the first run
        // saved it to the server.
        phone = new Phone().Run(server, Open(Maize));
        Assert.Contains("CHEAL/CONTRO/PERCENT/1/PLOT/PLOT | GS: 12 / 14", phone.Last);
    }

    [Fact]
    public void APredefinedEvaluationIsAdded()
    {
        var phone = new Phone().Run(server, Open(Tomato, "tap ic_add_circle", "answer Add a predefined Evaluation",
            "tap Select Indication", "tap FUNGICIDES", "tap Select Eval. Name", "tap Blight", "tap Select Organism", "tap BOTRCI",
            "tap ADD", "answer Yes", "answer Accept"));
        Assert.Contains("Added the combintation", phone.After("answer Yes"));
        Assert.Contains("BOTRCI/DISINC/PERCENT/1/LEAF/LEAF", phone.Last);
    }

    [Fact]
    public void AWholeCombinationIsFilledInEveryPlot()
    {
        // The tomato trial's plots are numbered 101-202.
        var phone = new Phone().Run(server, Open(Tomato, "tap Button: FILL", "answer Fill in all values with 100", "answer Accept",
            "tap Button: FILL", "answer Fill in all values with 0"));
        Assert.Contains("The selected Combination has been completed successfully", phone.After("answer Fill in all values with 100"));
        Assert.Contains("PHYTIN/DISINC/PERCENT/1/LEAF/LEAF | 100 |", phone.After("answer Accept"));
        // The second fill, with 0, is refused because the first fill already put values in the
        // combination.
        Assert.Contains("The selected Combination already has values:", phone.Last);

        // Copy previous (app setting): assessment 001's LEAF 12.5 of plot 101 (seed) is copied exactly.
        phone = new Phone().Run(server, Open(Tomato, "tap Settings", "tap SAMPLES", "toggle Show evaluations of previous assessment",
            "tap ACCEPT", "tap Button: FILL", "answer Copy all values with previous Assessment values", "answer Accept"));
        Assert.Contains("PHYTIN/DISINC/PERCENT/1/LEAF/LEAF | 12.5 |", phone.Last);
    }

    [Fact]
    public void DeleteAllRemovesTheAssessmentsLocalValues()
    {
        // After Delete All the same fill with 0 must succeed, which shows the values stored on the
        // phone were removed.
        var phone = new Phone().Run(server, Open(Maize, "tap Button: FILL", "answer Fill in all values with 100", "answer Accept",
            "tap Delete All", "answer Yes", "answer Accept", "tap Button: FILL", "answer Fill in all values with 0"));
        Assert.Contains("Are you sure you want to delete all Sample evaluations", phone.After("tap Delete All"));
        Assert.Contains("The selected Combination has been completed successfully", phone.Last);
    }

    [Fact]
    public void LeavingWarnsAboutSamplesWithoutValues()
    {
        // Leaving with no values entered raises the uncompleted-samples warning, and OK still
        // returns to the trial's assessment list.
        var phone = new Phone().Run(server, Open(Maize, "back", "tap OK"));
        Assert.Contains("There are uncompleted Samples:", phone.After("back"));
        Assert.Contains("(TrialAssessmentsPage)", phone.Last);
    }

    [Fact]
    public void TrialLocationIsSetFromThePhonesPosition()
    {
        var phone = new Phone().Run(server, Open(Tomato, "tap ic_list_alt", "answer YES"));
        Assert.Contains("The Trial Location is going to be set to your current location", phone.After("tap ic_list_alt"));
        var trial = JsonNode.Parse(server.Get("/info/trials/"))["Trials"].AsArray().First(t => (long)t["Id"] == 101);
        // The latitude is compared exactly as a double, so it must equal the phone's reported
        // position with no rounding.
        Assert.Equal(40.4168, (double)trial["Positioning"]["Latitude"]);
    }

    [Fact]
    public void EditsAreRefusedWhereTheCodeSaysSo()
    {
        // A fungicide organism has no editable GS; a past assessment cannot be filled or given a new organism.
        var phone = new Phone().Run(server, Open(Tomato, "tap Button: GS__", "answer Accept", "back", "tap OK", "tap row: 001", "wait 1", "tap Button: FILL"));
        Assert.Contains("This Assessment has no editable Pest Gs fields", phone.After("tap Button: GS__"));
        // On 001, FILL must open no action sheet, and the add button and date picker must be
        // missing from the last screen.
        Assert.DoesNotContain("-- action sheet", phone.Last);
        Assert.DoesNotContain("ic_add_circle_outline", phone.Last);
        Assert.DoesNotContain("DatePicker", phone.Last);
    }
}
