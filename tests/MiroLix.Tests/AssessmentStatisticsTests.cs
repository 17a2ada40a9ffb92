/*
 * These tests drive the app against a trials server through scripted touches, then read the
 * screens that Phone records: After gives the screen following a named step and Last the final
 * one. Most runs start from Statistics, which logs in, opens the tomato trial's assessment 001,
 * taps its heat-map icon and waits a second so the values fetched from the server are drawn. The
 * class's tests share one Server fixture, so a test that changes server data, such as duplicating
 * an assessment, starts its own.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MiroLix.Tests;

// An assessment's statistics and graphs (EditAssessmentAnalysisPage), opened from its page's heat-map icon.
public class AssessmentStatisticsTests : IClassFixture<Server>
{
    /// <summary>
    /// Given by xUnit through IClassFixture: one instance for all the tests in this class.
    /// </summary>
    readonly Server server;
    public AssessmentStatisticsTests(Server server) => this.server = server;

    // Logs in and opens the statistics of the tomato trial's assessment 001 (values from the server).
    static string[] Statistics(params string[] touches) =>
        [.. Phone.Login, "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 001", "tap ic_heat_map", "wait 1", .. touches];

    [Fact]
    public void HeatMapSumBoxPlotAndChosenCombinationAreDrawn()
    {
        var phone = new Phone().Run(server, Statistics("tap ic_comment"));
        // Plot 101 holds 12.5 and 7 for the leaf combination (average 9.75); plot 102's value is missing.
        Assert.Contains("row: FRUIT | FRUIT | Pages", phone.After("wait 1")); // each part rated's name and code
        Assert.Contains("Roma/PHYTIN/DISINC/PERCENT/LEAF/LEAF\n", phone.After("wait 1"));
        // The heat map shows an average by default: (12.5 + 7) / 2 = 9.75.
        Assert.Contains("101-1\n9.75\n", phone.After("wait 1"));
        Assert.Contains("102-2\n.\n", phone.After("wait 1"));
        Assert.Contains("First rating", phone.Last);
        // Index 1 takes the second "Image: ic_view.png" entry, and its bracketed number is what
        // the next run taps to pick the plot combination; the screen must list at least two such
        // images.
        var plotCombination = Regex.Matches(phone.After("wait 1"), @"\[(\d+)\] Image: ic_view.png")[1].Groups[1].Value;

        phone = new Phone().Run(server, Statistics("tap suma.png", "tap " + plotCombination, "tap ic_boxplot", "tap ic_fullscreen"));
        // After suma.png the same plot shows the sum, 12.5 + 7 = 19.5, rather than the average.
        Assert.Contains("101-1\n19.5\n", phone.After("tap suma.png"));
        Assert.Contains("Roma/PHYTIN/CONTRO/PERCENT/PLOT/PLOT\n", phone.After("tap " + plotCombination));
        Assert.Contains("101-1\n80\n", phone.After("tap " + plotCombination));
        Assert.Contains("Plot: BoxPlotSeries (2 items)", phone.After("tap ic_boxplot"));
        // Single fails unless exactly one plot-*.png was written to the phone's data folder, and
        // more than 1000 bytes shows a drawn picture rather than an empty file.
        Assert.True(new FileInfo(Directory.GetFiles(phone.Data, "plot-*.png").Single()).Length > 1000);
        Assert.Contains("ic_fullscreen_exit.png", phone.Last);
    }

    [Fact]
    public void PendingSamplesAreOfferedForUploadBeforeTheStatistics()
    {
        // Enters 2 on 1/LEAF/LEAF of assessment 002 without uploading it, so the heat-map icon
        // first offers to upload.
        var phone = new Phone().Run(server, [.. Phone.Login, "tap EU-ES-FUN-TOM-PR12-0001", "tap row: 002", "tap ic_list_alt.png",
            "answer NO", "tap 1/LEAF/LEAF", "tap Button: 2", "tap Button: BACK", "tap ic_heat_map", "answer Yes", "tap YES"]);
        Assert.Contains("Assessment 002 has Samples which have not been uploaded", phone.After("tap ic_heat_map"));
        Assert.Contains("Samples with values and no images", phone.After("answer Yes"));
        Assert.Contains("101-1\n2\n", phone.Last);
        // After the upload, the server holds the new value under combination 4004 for that
        // assessment and plot.
        Assert.Contains("\"combination_id\":4004,\"value\":2", server.Get("/info/samples_decimal/?assessment=1002&plot=111"));
    }

    [Fact]
    public void OfflineTheStatisticsWarnOfPendingChanges()
    {
        // The growth stage is changed while offline, which leaves an update pending that the
        // statistics page then warns about.
        var phone = new Phone().Run(server, [.. Phone.Login, "tap EU-ES-HER-MAI", "tap row: 002", "wait 1", "net off", "wait 6",
            "tap GS 16", "type 1 17", "tap ACCEPT", "answer Accept", "tap ic_heat_map", "answer Accept", "tap ic_warning.png"]);
        Assert.Contains("Assessment Analysis will manage only current Samples in the APP", phone.After("tap ic_heat_map"));
        Assert.Contains("Updating is pending in the server", phone.Last);
    }

    [Fact]
    public void AssessmentIsDuplicatedAndItsSamplesOpened()
    {
        // Its own server keeps the added assessment out of the shared fixture's data; using
        // disposes it at the end of the test.
        using var own = new Server(); // the copy adds an assessment to the trial
        // "type 1 00" first enters a two-character number, which is refused with the
        // three-character message before "003" is typed.
        var phone = new Phone().Run(own, Statistics("tap ic_copy.png", "type 1 00", "tap ACCEPT", "answer ACCEPT", "type 1 003",
            "tap ACCEPT", "tap Grid: Total", "back", "tap ic_boxplot", "tap Grid: Parameters"));
        Assert.Contains("Eval. number must be 3 characters", phone.All);
        Assert.Contains("(SamplesDetailsView)", phone.After("tap Grid: Total"));
        Assert.Contains("(SamplesDetailsView)", phone.Last);
        Assert.Contains("\"EvNumber\":\"003\"", own.Get("/info/assessments/?trial_id=101"));
    }
}
