namespace MiroLix.Models.Speech.Settings;

/// <summary>
/// Holds the speech grid's cells, the current selection and previously selected cells; both lists
/// start empty.
/// </summary>
public class SpeechItemsModel
{
    public List<SpeechItemsAndBc> ListGridItems { get; set; } = new();

    public SpeechItemsAndBc CurrentSelectedItem { get; set; }
    public List<SpeechItemsAndBc> PreviousSelectedGridItems { get; set; } = new();
}
