/*
 * Wraps one combination as a checkable row. Only IsSelected notifies, so CombinationData and the
 * label text must be set before the row is shown.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.AssCombination;

public class AssCombinationSelectCombinationModel : NotifyModel
{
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

    public AssCombinationInitialDataModel CombinationData { get; set; }
    public string DisplayCombinationData { get; set; }
}
