/*
 * Holds the state of the combination grid currently being edited: plot, treatment and sample
 * counters, the plot itself, and two sets of combination items. The counters and the upload-info
 * lists report changes through OnPropertyChanged, so bound views follow them. The item lists and
 * CurrentPlot are plain properties and report nothing.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.EditCombinations;

public class CurrentCombinationDataModel : NotifyModel
{
    private long _currentNumPlotCom;
    private long _currentPlotId;
    private long _currentTreatmentCom;
    private long _currentNumSampCom;

    /// <summary>
    /// Each setter writes its value and then raises the notification by literal name, with no
    /// equality check, so assigning the same value still notifies.
    /// </summary>
    public long CurrentNumPlotCom { get => _currentNumPlotCom; set { _currentNumPlotCom = value; OnPropertyChanged("CurrentNumPlotCom"); } }
    public long CurrentPlotId { get => _currentPlotId; set { _currentPlotId = value; OnPropertyChanged("CurrentPlotId"); } }
    public long CurrentTreatmentCom { get => _currentTreatmentCom; set { _currentTreatmentCom = value; OnPropertyChanged("CurrentTreatmentCom"); } }
    public long CurrentNumSampCom { get => _currentNumSampCom; set { _currentNumSampCom = value; OnPropertyChanged("CurrentNumSampCom"); } }

    private List<CombinationIsUploadInfoModel> _partRatedImageIsUploadInfoItems = new();
    private List<CombinationIsUploadInfoModel> _partRatedImageIsUploadInfoItemsToShow = new();

    /// <summary>
    /// These are plain Lists: only assigning a new list raises a notification, while adding or
    /// removing items in place does not.
    /// </summary>
    public List<CombinationIsUploadInfoModel> PartRatedImageIsUploadInfoItems
    {
        get => _partRatedImageIsUploadInfoItems;
        set
        {
            _partRatedImageIsUploadInfoItems = value;
            OnPropertyChanged(nameof(PartRatedImageIsUploadInfoItems));
        }
    }

    public List<CombinationIsUploadInfoModel> PartRatedImageIsUploadInfoItemsToShow
    {
        get => _partRatedImageIsUploadInfoItemsToShow;
        set
        {
            _partRatedImageIsUploadInfoItemsToShow = value;
            OnPropertyChanged(nameof(PartRatedImageIsUploadInfoItemsToShow));
        }
    }

    /// <summary>
    /// Neither list raises notifications; both start empty, and this class does not derive one list
    /// from the other.
    /// </summary>
    public List<CombinationItemModel> CombinationItems { get; set; } = new();
    public List<CombinationItemModel> AllCombinationItems { get; set; } = new();

    public Plot CurrentPlot { get; set; }
}
