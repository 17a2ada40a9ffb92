/*
 * Speech command: its type, its command, default and user words, and the action, navigation or
 * value data that goes with it. Unlike the settings word models, its lists have no initializer and
 * stay null until they are assigned.
 */
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.Speech.Settings;

public class SpeechCommandItemModel
{
    public SpeechCommandTypeEnum CommandType { get; set; }
    public List<string> CommandWords { get; set; }
    public List<string> DefaultWords { get; set; }
    public List<string> UserWords { get; set; }
    public SpeechActionItemModel CommandActionData { get; set; }
    public SpeechActionNavigationItemModel CommandNavigationData { get; set; }
    public SpeechValueItemModel CommandValueData { get; set; }
}
