using Microsoft.Maui.Controls;

namespace MiroLix.Models;

/// <summary>
/// Assessment as the trials server sends it (Trial_assessments) and as the app shows it. Copies of
/// the stored row are made in DataService from AssesmentBD. The commands and Bool* flags are set
/// by TrialAssessmentsViewModel before the list is shown.
/// </summary>
public class Assesment
{
    public long Id { get; set; }
    public long TrialId { get; set; }
    public string CodeTrial { get; set; }
    public string EvNumber { get; set; }
    public DateTime EvDate { get; set; }
    public string Comment { get; set; }
    public string User { get; set; }
    public string Use { get; set; }
    public string State { get; set; }
    public int NumImages { get; set; }
    public long NumPlots { get; set; }
    public int NumPlotsWithImages { get; set; }
    public int NumPlotsWithAssessments { get; set; }
    public string[] SampleTypes { get; set; }
    public PartRated[] PartsRated { get; set; }
    public Crop[] Crops { get; set; }

    // Local only.
    public long CopyId { get; set; }
    public bool CancelAssessment { get; set; }
    public bool SaveSer { get; set; }
    public bool SavePR { get; set; }
    public PartRatePen[] PartRatesPen { get; set; }
    public bool BoolCopy { get; set; }
    public bool BoolDel { get; set; }
    public bool ChangePEval { get; set; }
    public Command ShowMessage { get; set; }
    public Command ShowMessageCancel { get; set; }
    public Command CopyAssessment { get; set; }
    public Command DeleteAssessment { get; set; }
}
