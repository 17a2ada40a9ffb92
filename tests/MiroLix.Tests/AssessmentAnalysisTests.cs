using Xunit;

namespace MiroLix.Tests;

// The assessment analysis (AssessmentAnalysisPage and its popups).
public class AssessmentAnalysisTests : IClassFixture<Server>
{
    readonly Server server;
    public AssessmentAnalysisTests(Server server) => this.server = server;

    // The tomato trial's analysis from its assessments page: only today's 002 is in the table at first.
    static readonly string[] Analysis = [.. Phone.Login, "tap Late blight", "tap Assess. Analysis", "tap ic_view_list"];
    // The wizard's first tick in step 2 is assessment 001's first combination (LEAF on the server's samples).
    static readonly string[] AddFirst001 = ["tap Select and order", "tap Next >", "tap Operation Squel", "tap Next >", "tap ACCEPT"];

    [Fact]
    public void TableShowsTheServersSamplesAsAverageOrSum()
    {
        var phone = new Phone().Run(server, [.. Analysis, .. AddFirst001, "tap suma.png", "tap P-T", "answer Accept"]);
        // Plot 101 has 12.5 and 7 on the server, plot 102 a missing value.
        var table = phone.After("tap ACCEPT");
        Assert.Contains("001\nPHYTIN/DISINC/PERCENT/LEAF/LEAF", table);
        Assert.Contains("\n9.75\n.\n", table);
        Assert.Contains("\n19.5\n.\n", phone.After("tap suma.png"));
        Assert.Contains("Each row shows Plot - Treatment", phone.After("tap P-T"));
    }

    [Fact] // Offline: the samples fetched online are kept in the phone's database and shown without a connection.
    public void OfflineTableComesFromThePhonesDatabase()
    {
        var phone = new Phone().Run(server, [.. Analysis, .. AddFirst001, "back", "net off", "wait 6", "tap ic_view_list", "answer Accept", .. AddFirst001]);
        Assert.Contains("Assessment Analysis will manage only current Samples in the APP", phone.After("tap ic_view_list"));
        Assert.Contains("\n9.75\n.\n", phone.Last);
    }

    [Fact]
    public void WizardSelectsAndOrdersTheColumns()
    {
        var phone = new Phone().Run(server, [.. Analysis, "tap Select and order", "tap Event start", "tap Next >",
            "tap Operation Squel", "tap Next >", "tap Button: Down", "tap ACCEPT"]);
        Assert.Contains("001 PHYTIN/CONTRO/PERCENT/PLOT/PLOT", phone.After("tap Operation Squel"));
        var table = phone.Last;
        Assert.DoesNotContain("LEAF/LEAF", table);
        Assert.Contains("002\nPHYTIN/CONTRO/PERCENT/PLOT/PLOT\n001\nPHYTIN/CONTRO/PERCENT/PLOT/PLOT", table);
        Assert.Contains("\n80\n", table);
    }

    [Fact]
    public void PlotOrderIsKeptAndColumnsFollowTheChosenGrouping()
    {
        // The wizard's columns 001 LEAF, 002 LEAF, 002 PLOT, 001 PLOT, grouped by combination, then by assessment.
        var phone = new Phone().Run(server, [.. Analysis, "tap ic_order_list.png", "toggle Growing treatment number", "tap ACCEPT",
            "tap Select and order", "tap Next >", "toggle 6", "toggle 12", "tap Next >", "tap 9", "tap ACCEPT",
            "tap Order combinations", "toggle Order Assessesments", "tap ACCEPT", "tap Order combinations", "toggle Order Combination", "tap ACCEPT",
            "tap suma.png"]);
        Assert.Contains("101-1\n201-1\n102-2\n202-2", phone.After("tap ACCEPT"));
        const string L = "PHYTIN/DISINC/PERCENT/LEAF/LEAF\n", P = "PHYTIN/CONTRO/PERCENT/PLOT/PLOT\n";
        var accepts = phone.Screens.Where(s => s.StartsWith("tap ACCEPT")).ToList();
        Assert.Contains($"001\n{L}002\n{L}002\n{P}001\n{P}", accepts[^3]);
        Assert.Contains($"001\n{L}002\n{L}001\n{P}002\n{P}", accepts[^2]);
        Assert.Contains($"001\n{L}001\n{P}002\n{L}002\n{P}", accepts[^1]);
        Assert.Contains("ic_media.png", phone.Last);
        // The plot order is an app setting: a restart keeps it.
        phone.Run(server, [.. Phone.Login[..3], "tap Late blight", "tap Assess. Analysis", "tap ic_view_list"]);
        Assert.Contains("101-1\n201-1\n102-2\n202-2", phone.Last);
    }

    [Fact]
    public void KeypadValuesAreSavedAndShownAfterEditing()
    {
        var phone = new Phone().Run(server, [.. Analysis, "tap ic_create.png", "answer NO", "tap MyEntry",
            "tap Button: 4", "tap Button: 2", "tap Button: Copy down", "back", "answer Accept"]);
        Assert.Contains("P-S-T", phone.After("answer NO"));
        Assert.Contains("All values were already saved.", phone.After("back"));
        // Plot 101's two samples of 002's LEAF column hold 42 each; the table is read back from the phone's database.
        Assert.Contains("PHYTIN/CONTRO/PERCENT/PLOT/PLOT\n101-1\n102-2\n201-1\n202-2\n42\n", phone.Last);
    }
}
