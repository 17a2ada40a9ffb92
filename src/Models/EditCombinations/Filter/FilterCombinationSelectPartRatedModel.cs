/*
 * One selectable part rated entry in the filter's first step, pairing an SSU code with a part
 * rated code and the combination items grouped under it. SsuPr joins the two codes for display.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.EditCombinations.Filter;

public class FilterCombinationSelectPartRatedModel : NotifyModel
{
    private string _ssuCode = string.Empty;
    private bool _isSelected;

    /// <summary>
    /// SsuCode starts as an empty string, so SsuPr begins as "/" plus the part code; e.g. SsuCode
    /// "A1" and PartRatedCode "LF" give "A1/LF".
    /// </summary>
    public string SsuPr => SsuCode + "/" + PartRatedCode;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public List<FilterCombinationItemInitialDataModel> GroupElements { get; set; }
    public FilterCombinationItemInitialDataModel ElementRef { get; set; }
    public string PartRatedCode { get; set; }
    public string PartRatedName { get; set; }

    /// <summary>
    /// Raises both SsuCode and SsuPr because SsuPr is derived from it; setting PartRatedCode raises
    /// no notification, so SsuPr is not reported then.
    /// </summary>
    public string SsuCode
    {
        get => _ssuCode;
        set
        {
            _ssuCode = value;
            OnPropertyChanged(nameof(SsuCode));
            OnPropertyChanged(nameof(SsuPr));
        }
    }
}
