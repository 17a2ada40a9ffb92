using System.Text.RegularExpressions;
using Xunit;

namespace MiroLix.Tests;

// App settings (AppSettingsView), the data-entry order pattern.
public class AppSettingsTests : IClassFixture<Server>
{
    readonly Server server;
    public AppSettingsTests(Server server) => this.server = server;

    static string[] LoginThen(params string[] touches) => Phone.Login.Concat(touches).ToArray();

    // After a restart the predefined evaluations are cached, so no alert follows the login.
    static string[] ReloginThen(params string[] touches) => Phone.Login.SkipLast(1).Concat(touches).ToArray();

    // "on" or "off": the switch shown beside `label` on `screen`.
    static string Switch(string screen, string label) =>
        Regex.Match(screen, Regex.Escape(label) + @"\n\[\d+\] Switch: (\w+)").Groups[1].Value;

    // Touches that open the maize trial's assessment 001 (closing the alert the page may show on opening).
    string[] OpenAssessment()
    {
        string[] open = LoginThen("tap EU-ES-HER", "tap row: 001");
        return new Phone().Run(server, open).Last.Contains("-- alert:") ? open.Append("answer Accept").ToArray() : open;
    }

    [Fact]
    public void AcceptSavesToTheDeviceAndCancelOrBackLeaveWithoutSaving()
    {
        // App settings from TrialsPage, where no assessment is open.
        var phone = new Phone().Run(server, LoginThen(
            "tap Settings", "toggle Offline mode", "tap ACCEPT",
            "tap Settings", "toggle Upload images only with Wi-Fi", "tap CANCEL",
            "tap Settings", "toggle Delete images and videos", "back"));
        Assert.Contains("(TrialsPage)", phone.After("tap ACCEPT"));
        Assert.Contains("(TrialsPage)", phone.Last);

        phone.Run(server, ReloginThen("tap Settings"));
        Assert.Equal("on", Switch(phone.Last, "Offline mode"));
        Assert.Equal("on", Switch(phone.Last, "Upload images only with Wi-Fi"));
        Assert.Equal("on", Switch(phone.Last, "Delete images and videos after uploading"));
    }

    [Fact]
    public void ChoosingAPatternOrderShowsItsPictureOnlyWhenChosen()
    {
        // The order pattern, and the page reached from the other three menus.
        var phone = new Phone().Run(server, OpenAssessment().Concat(new[] {
            "tap Settings", "tap SAMPLES", "toggle Order: within blocks" }).ToArray());
        Assert.Contains("(OrderDataImageView, popup over AppSettingsView)", phone.Last);
        Assert.Contains("withinblocks.jpg", phone.Last);

        phone = new Phone().Run(server, OpenAssessment().Concat(new[] {
            "tap Settings", "tap SAMPLES", "toggle Order: across blocks", "tap Close", "tap ACCEPT",
            "tap ic_view_list", "answer Yes", "tap Settings", "tap SAMPLES" }).ToArray());
        Assert.Contains("(AppSettingsView)", phone.After("tap Close"));
        Assert.Equal("on", Switch(phone.After("tap Close"), "Order: across blocks"));
        Assert.Equal("off", Switch(phone.After("tap Close"), "Order: plot number"));
        Assert.Contains("(EditAssessmentPage)", phone.After("tap ACCEPT"));
        // Reopened from AssessmentAnalysisPage: the saved order is shown, without its picture.
        Assert.DoesNotContain("OrderDataImageView", phone.After("tap Settings"));
        Assert.Equal("on", Switch(phone.Last, "Order: across blocks"));
    }
}
