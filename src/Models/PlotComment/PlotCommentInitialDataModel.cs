using MiroLix.Models.Base;

namespace MiroLix.Models.PlotComment;

/// <summary>
/// Holds the data for a comment on one plot sample: ids for assessment, part rated and plot, the
/// treatment number, display fields, the comment text and an edit flag. The display and editable
/// fields notify on change; the ids and NumTreatment are plain properties.
/// </summary>
public class PlotCommentInitialDataModel : NotifyModel
{
    private long _numPlot;
    private long _numSample;
    private string _suuPR;
    private string _partRated;
    private string _comment;
    private bool _canEdit;
    /// <summary>
    /// These four properties raise no notifications, so changing them after binding leaves any
    /// bound view showing the old value.
    /// </summary>
    public long AssessmentId { get; set; }
    public long PartRatedId { get; set; }
    public long PlotId { get; set; }
    public long NumTreatment { get; set; }
    /// <summary>
    /// Each of these setters notifies unconditionally, even when the value does not change.
    /// </summary>
    public long NumPlot { get => _numPlot; set { _numPlot = value; OnPropertyChanged("NumPlot"); } }
    public long NumSample { get => _numSample; set { _numSample = value; OnPropertyChanged("NumSample"); } }
    public string SuuPR { get => _suuPR; set { _suuPR = value; OnPropertyChanged("SuuPR"); } }     
    public string PartRated { get => _partRated; set { _partRated = value; OnPropertyChanged("PartRated"); } }     
    public string Comment { get => _comment; set { _comment = value; OnPropertyChanged("Comment"); } }    
    /// <summary>
    /// Only the flag is stored here; nothing in this class stops Comment being set while it is
    /// false.
    /// </summary>
    public bool CanEdit{ get => _canEdit; set { _canEdit = value; OnPropertyChanged("CanEdit"); } }    
}
