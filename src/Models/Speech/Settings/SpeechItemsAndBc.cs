namespace MiroLix.Models.Speech.Settings;

/// <summary>
/// Ties one grid cell model to the entry control and label that show it, with a template-edit flag.
/// </summary>
public class SpeechItemsAndBc
{
    public SpeechGridModel ItemBc { get; set; }
    public bool IsEditTemplate { get; set; }

    public MyEntry EntryItem { get; set; }
    public Label LabelItem { get; set; }
}
