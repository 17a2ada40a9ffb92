/*
 * Wraps one combination for the ordering step, with DisplayCombinationData as its label.
 * IsBeingDragged and IsBeingDraggedOver notify on every set, even an unchanged value, so the row
 * can restyle while it is dragged or has another row dragged over it.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.AssCombination;

public class AssCombinationOrderCombinationModel : NotifyModel
{
    private bool _isBeingDragged;
    private bool _isBeingDraggedOver;

    public AssCombinationInitialDataModel CombinationData { get; set; }
    public string DisplayCombinationData { get; set; }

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
