using MiroLix.Models.Base;

namespace MiroLix.Models.EditCombinations.Filter;

/// <summary>
/// Wraps one filtered combination as an entry in the reorder list, with flags for drag-source and
/// drop-target state.
/// </summary>
public class FilterCombinationOrderCombinationModel : NotifyModel
{
    private bool _isBeingDragged;
    private bool _isBeingDraggedOver;

    public FilterCombinationItemInitialDataModel CombinationData { get; set; }
    public string DisplayCombinationData { get; set; }

    /// <summary>
    /// The two drag flags notify on every assignment, while CombinationData and
    /// DisplayCombinationData are plain properties.
    /// </summary>
    public bool IsBeingDragged
    {
        get => _isBeingDragged;
        set
        {
            _isBeingDragged = value;
            OnPropertyChanged(nameof(IsBeingDragged));
        }
    }

    public bool IsBeingDraggedOver
    {
        get => _isBeingDraggedOver;
        set
        {
            _isBeingDraggedOver = value;
            OnPropertyChanged(nameof(IsBeingDraggedOver));
        }
    }
}
