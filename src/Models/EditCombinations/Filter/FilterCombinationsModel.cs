/*
 * Holds the state of the two-step combination filter: a step enum picks which panel is visible,
 * the first step fills a list of part rated selectors, and the second holds a reorderable list of
 * combinations. Changing the step re-raises both visibility flags, which are computed from the
 * step. FilterCombinationItems keeps the incoming items, and FinalSelectedItemsAndOrder holds the
 * items that are to be used. Apart from the step, only replacing PartRatedSelectorList or
 * CombinationsOrderList raises this class's notifications; changes inside CombinationsOrderList
 * are reported by the ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;

namespace MiroLix.Models.EditCombinations.Filter;

public class FilterCombinationsModel : NotifyModel
{
    private FilterEditCombinationStepEnum _filterEditCombinationStep;
    private List<FilterCombinationSelectPartRatedModel> _partRatedSelectorList = new();
    private ObservableCollection<FilterCombinationOrderCombinationModel> _combinationsOrderList = new();

    /// <summary>
    /// The setter notifies both derived flags too, since they read this value and have no setters
    /// of their own.
    /// </summary>
    public FilterEditCombinationStepEnum FilterEditCombinationStep
    {
        get => _filterEditCombinationStep;
        set
        {
            _filterEditCombinationStep = value;

            OnPropertyChanged(nameof(FilterEditCombinationStep));
            OnPropertyChanged(nameof(IsVisibleStepPartRatedSelector));
            OnPropertyChanged(nameof(IsVisibleStepOrderCombinationSelector));
        }
    }

    /// <summary>
    /// If the step equals neither enum value, both flags are false and neither panel is visible.
    /// </summary>
    public bool IsVisibleStepPartRatedSelector => FilterEditCombinationStep == FilterEditCombinationStepEnum.PartRatedSelector;
    public bool IsVisibleStepOrderCombinationSelector => FilterEditCombinationStep == FilterEditCombinationStepEnum.OrderCombinationSelector;

    /// <summary>
    /// A plain List: selection changes are seen through each item's IsSelected, not through this
    /// property.
    /// </summary>
    public List<FilterCombinationSelectPartRatedModel> PartRatedSelectorList
    {
        get => _partRatedSelectorList;
        set
        {
            _partRatedSelectorList = value;
            OnPropertyChanged(nameof(PartRatedSelectorList));
        }
    }

    /// <summary>
    /// ObservableCollection raises collection-changed events for adds, removes and moves, so
    /// reordering in place is visible to bindings without replacing the property.
    /// </summary>
    public ObservableCollection<FilterCombinationOrderCombinationModel> CombinationsOrderList
    {
        get => _combinationsOrderList;
        set
        {
            _combinationsOrderList = value;
            OnPropertyChanged(nameof(CombinationsOrderList));
        }
    }

    /// <summary>
    /// These two lists raise no notifications and start empty.
    /// </summary>
    public List<FilterCombinationItemInitialDataModel> FilterCombinationItems { get; set; } = new();

    public List<FilterCombinationItemInitialDataModel> FinalSelectedItemsAndOrder { get; set; } = new();
}
