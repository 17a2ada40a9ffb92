using System.Text.RegularExpressions;
using Xunit;

namespace MiroLix.Tests;

// Voice data entry and the speech and keyboard settings of AssessmentAnalysisPage.
public class SpeechTests : IClassFixture<Server>
{
    readonly Server server;
    public SpeechTests(Server server) => this.server = server;

    // The tomato trial's analysis in edit mode (the keypad editing path): 002's LEAF column takes four samples a plot.
    static readonly string[] Editing = [.. Phone.Login, "tap Late blight", "tap Assess. Analysis", "tap ic_view_list", "tap ic_create.png", "answer NO"];
    // The microphone button, its first-time popup, then "listen" and its commands popup.
    static readonly string[] Listening = ["tap AnimatedButtonControl", "tap ACCEPT", "say listen", "tap ACCEPT"];

    // The values of the LEAF column's editable cells, top to bottom (plot 101's samples 1-4 first).
    static string[] Leaf(string screen) => Regex.Matches(screen, @"MyEntry ""\s*PHYTIN/DISINC/PERCENT/LEAF/LEAF"": (.*)")
        .Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void SpokenValuesGoIntoTheGridAndCommandsMove()
    {
        var phone = new Phone().Run(server, [.. Editing, "tap AnimatedButtonControl", "tap ACCEPT", "say 42", "say listen", "tap ACCEPT",
            "say 25", "say next", "say 7", "say where am i", "tap AnimatedButtonControl", "say 5", "back", "answer Accept"]);
        Assert.Contains("Say one of these words to start listening:\nlisten\nstart", phone.Screens.First(s => s.StartsWith("tap AnimatedButtonControl")));
        Assert.Equal("", Leaf(phone.After("say 42"))[0]); // not listening yet
        Assert.Contains("(AssessmentMessageCommandsPopup", phone.After("say listen"));
        Assert.Contains("Plot number 101., Sample number 4", phone.After("say where am i"));
        Assert.Equal(["25", "", "7", ""], Leaf(phone.After("say 5"))[..4]); // the button stopped listening
        // Saved in the phone: the table's plot 101 averages its samples.
        Assert.Contains("202-2\n16\n", phone.Last);
    }

    [Fact]
    public void SpeechHelpListsTheWords()
    {
        var help = new Phone().Run(server, [.. Editing, "tap Speech help"]).Last;
        Assert.Contains("Actions\nStart listening\nlisten\nstart\n", help);
        Assert.Contains("Values\nAdd missing value\nmissing\n", help);
        Assert.Contains("Navigation\nGo to column 'number'\ncolumn\n", help);
    }

    [Fact]
    public void NewCommandWordIsSavedAndHeard()
    {
        var phone = new Phone().Run(server, [.. Editing, "tap Speech commands", "tap 10", "tap LISTEN", "say skip", "tap ADD WORD",
            "say start", "tap ADD WORD", "answer Accept", "tap Button: BACK", "tap Button: BACK", .. Listening, "say 1", "say skip", "say 2",
            "tap Speech commands", "tap 10", "tap DELETE", "answer Yes"]);
        Assert.Contains("Default words\nnext\nnest\nUser words\nskip\n", phone.Screens.First(s => s.StartsWith("tap ADD WORD")));
        Assert.Contains("Command already exist on \"Start listening\"", phone.After("tap ADD WORD"));
        Assert.Equal(["1", "", "2"], Leaf(phone.After("say 2"))[..3]);
        // Reopened, the word is read back from the phone's database, and it can be removed.
        Assert.Contains("User words\nskip\n", phone.After("tap 10"));
        Assert.Contains("User words\n[", phone.Last);
    }

    [Fact]
    public void SpeechSettingsAreSavedAndUsed()
    {
        var phone = new Phone().Run(server, [.. Editing, "tap Speech settings", "toggle Echo commands", "toggle Barge in", "back", "tap Speech settings", "back",
            .. Listening, "say next"]);
        Assert.Contains("Echo commands On/Off\n[2] Switch: off", phone.Screens.First(s => s.StartsWith("tap Speech settings")));
        Assert.Contains("Echo commands On/Off\n[2] Switch: on", phone.After("tap Speech settings"));
        Assert.Contains("[phone] speaks: next", phone.Last);
        // Barge in needs a headset: without one the app says so and the switch stays off.
        Assert.Contains("speaks: Can't enable barge in, please, connect headsets", phone.After("toggle Barge in"));
        Assert.Contains("Barge in On/Off\n[5] Switch: off", phone.After("toggle Barge in"));
    }

    [Fact]
    public void KeyboardSettingsTurnCopyDownSideways()
    {
        var phone = new Phone().Run(server, [.. Editing, "tap Keyboard settings", "toggle Copy down moves vertically", "tap Button: BACK",
            "tap Keyboard settings", "tap Button: BACK", "tap MyEntry", "tap Button: 4", "tap Button: Copy down"]);
        Assert.Contains("Copy down moves vertically\n[1] Switch: off", phone.After("tap Keyboard settings"));
        Assert.Equal(["4", ""], Leaf(phone.Last)[..2]);
        Assert.Matches(@"PHYTIN/CONTRO/PERCENT/PLOT/PLOT"": 4\n", phone.Last);
    }

    [Fact] // Rules: numbers in words, going to a row, the missing-value word, words that are nothing, pause and exit.
    public void SpokenNumbersRowsMissingPauseAndExit()
    {
        var phone = new Phone().Run(server, [.. Editing, .. Listening, "say twenty five", "say three point five", "say row one", "say missing",
            "say banana", "say pause", "say 9", "say listen", "tap ACCEPT", "say 8", "say exit", "say listen", "say 6"]);
        Assert.Equal(["25", "3.5"], Leaf(phone.After("say three point five"))[..2]);
        Assert.Equal(["."], Leaf(phone.After("say missing"))[..1]);
        Assert.Equal(Leaf(phone.After("say missing")), Leaf(phone.After("say 9")));
        Assert.Equal([".", "8", ""], Leaf(phone.After("say 8"))[..3]);
        Assert.Equal(Leaf(phone.After("say 8")), Leaf(phone.Last)); // nothing is heard after "exit"

        // Each digit word after "point" takes the next place.
        phone = new Phone().Run(server, [.. Editing, .. Listening, "say one point two five", "say zero point zero five"]);
        Assert.Equal(["1.25", "0.05"], Leaf(phone.Last)[..2]);
    }

    [Fact] // Rules: the value command's words are listed and edited like the others, and a new one enters a missing value.
    public void MissingValueTakesANewWord()
    {
        var phone = new Phone().Run(server, [.. Editing, "tap Speech commands", "tap 22", "tap LISTEN", "say absent", "tap ADD WORD",
            "tap Button: BACK", "tap Button: BACK", .. Listening, "say absent"]);
        Assert.Contains("\"Add missing value\" commands", phone.After("tap 22"));
        Assert.Contains("Default words\nmissing\nmiss\nUser words\nabsent\n", phone.After("tap ADD WORD"));
        Assert.Equal(".", Leaf(phone.Last)[0]);
    }
}
