/*
 * Holds the state of a popup with three steps for choosing assessment combinations: parts rated,
 * then combinations, then their order. InitialCombinations holds the input records, each step has
 * its own list of rows, and FinalCombinationsOrderedList holds the result. PopupAssCombinationStep
 * picks the current step, and the IsVisibleStep flags show the matching view.
 */
using System.Collections.ObjectModel;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;

namespace MiroLix.Models.AssCombination;

public class AssCombinationSelectorModel : NotifyModel
{
    private PopupAssCombinationStepEnum _popupAssCombinationStep;
    /// <summary>
    /// The lists start empty, not null, so bindings and loops can read them before any step fills
    /// them.
    /// </summary>
    private List<AssCombinationSelectPartRatedModel> _partRatedSelectorList = new();
    private List<AssCombinationSelectCombinationModel> _combinationsSelectorList = new();
    private ObservableCollection<AssCombinationOrderCombinationModel> _combinationsOrderList = new();

    public PopupAssCombinationStepEnum PopupAssCombinationStep
    {
        get => _popupAssCombinationStep;
        set
        {
            _popupAssCombinationStep = value;
            OnPropertyChanged(nameof(PopupAssCombinationStep));
            // The IsVisibleStep flags are computed, so a view sees them change only through these
            // calls; a new step needs its own flag and its own notice here.
            OnPropertyChanged(nameof(IsVisibleStepPartRatedSelector));
            OnPropertyChanged(nameof(IsVisibleStepCombinationSelector));
            OnPropertyChanged(nameof(IsVisibleStepOrderCombinationSelector));
        }
    }

    public bool IsVisibleStepPartRatedSelector => PopupAssCombinationStep == PopupAssCombinationStepEnum.PartRatedSelector;
    public bool IsVisibleStepCombinationSelector => PopupAssCombinationStep == PopupAssCombinationStepEnum.CombinationSelector;
    public bool IsVisibleStepOrderCombinationSelector => PopupAssCombinationStep == PopupAssCombinationStepEnum.OrderCombinationSelector;

    public List<AssCombinationInitialDataModel> InitialCombinations { get; set; } = new();

    public List<AssCombinationSelectPartRatedModel> PartRatedSelectorList
    {
        get => _partRatedSelectorList;
        set
        {
            _partRatedSelectorList = value;
            OnPropertyChanged(nameof(PartRatedSelectorList));
        }
    }

    public List<AssCombinationSelectCombinationModel> CombinationsSelectorList
    {
        get => _combinationsSelectorList;
        set
        {
            _combinationsSelectorList = value;
            OnPropertyChanged(nameof(CombinationsSelectorList));
        }
    }

    /// <summary>
    /// Unlike the two step lists, this is an ObservableCollection, so moving or removing items in
    /// place updates the view without replacing the collection.
    /// </summary>
    public ObservableCollection<AssCombinationOrderCombinationModel> CombinationsOrderList
    {
        get => _combinationsOrderList;
        set
        {
            _combinationsOrderList = value;
            OnPropertyChanged(nameof(CombinationsOrderList));
        }
    }

    /// <summary>
    /// Raises no change notice, so a view bound to it does not see a new list.
    /// </summary>
    public List<AssCombinationOrderCombinationModel> FinalCombinationsOrderedList { get; set; } = new();
}
