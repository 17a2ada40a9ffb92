/*
 * Represents one cell in the speech-entry grid, placed by row and column and linked to a plot, a
 * combination and a sample number. The cell holds a nullable numeric value or a missing-value
 * mark, and ItemStringValue derives the displayed text from those two. Both setters also raise
 * ItemStringValue so its text stays current.
 */
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;

namespace MiroLix.Models.Speech.Settings;

public class SpeechGridModel : NotifyModel
{
    private bool _isMissingValue;
    public int RowPosition { get; set; }

    public int ColumnPosition { get; set; }

    /// <summary>
    /// Reads the derived text, so a cell marked missing counts as having a value because its text
    /// is "."; this property raises no notification of its own.
    /// </summary>
    public bool HasValue => !string.IsNullOrEmpty(ItemStringValue);

    /// <summary>
    /// Re-raises ItemStringValue because the displayed text depends on this flag.
    /// </summary>
    public bool IsMissingValue
    {
        get => _isMissingValue;
        set
        {
            _isMissingValue = value;
            OnPropertyChanged(nameof(IsMissingValue));
            OnPropertyChanged(nameof(ItemStringValue));
        }
    }

    public string ItemStringValue
    {
        get
        {
            var strValue = string.Empty;

            // The missing mark takes priority: with IsMissingValue true and ItemDoubleValue 3 the
            // text is "."; otherwise 2.5 becomes "2.5" under the current culture (or "2,5" where a
            // comma is the decimal separator), and null gives an empty string.
            if (IsMissingValue) strValue = ".";
            else if (ItemDoubleValue.HasValue) strValue = ItemDoubleValue.ToString();

            return strValue;
        }
    }

    private double? _itemDoubleValue;

    /// <summary>
    /// Setting null clears the number; the text becomes empty unless the cell is marked missing.
    /// </summary>
    public double? ItemDoubleValue
    {
        get => _itemDoubleValue;
        set
        {
            _itemDoubleValue = value;
            OnPropertyChanged(nameof(ItemDoubleValue));
            OnPropertyChanged(nameof(ItemStringValue));
        }
    }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    /// <summary>
    /// A plain flag with no notification, false by default.
    /// </summary>
    public bool IsEditTemplate { get; set; } = false;

    public Plot PlotData { get; set; }

    public AssCombinationInitialDataModel CombinationData { get; set; }

    public int SampleNumber { get; set; }
}
