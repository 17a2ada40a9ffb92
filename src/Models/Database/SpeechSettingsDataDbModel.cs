/*
 * Speech options as flags: automatic progress, barge-in, echo of commands and values, position,
 * and vertical next-command orientation.
 */
namespace MiroLix.Models.Database;

public class SpeechSettingsDataDbModel
{
    public bool AutomaticProgress { get; set; }
    public bool BargeInEnabled { get; set; }
    public bool EchoCommandsOn { get; set; }
    public bool EchoValuesOn { get; set; }
    public bool PositionOn { get; set; }
    public bool IsNextCommandVerticalOrientation { get; set; }
}
