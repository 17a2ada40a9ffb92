/*
 * Plain data types for the assessment analysis page. EditAssessmentAnalysisClass is the header and
 * holds the samples-per-plot groups and a list of GropsAssessmentAnalysis. Each
 * GropsAssessmentAnalysis is itself a list of DataGropAnalysis rows that also carries header
 * fields, so it binds as a grouped collection.
 */
using MiroLix.Common.Services;
using Microsoft.Maui.Controls.Internals;
using System.Windows.Input;

namespace MiroLix.ViewModels;

public class EditAssessmentAnalysisClass
{
    public string userAssess { get; set; }
    public string CodeTrial { get; set; }
    public string Code { get; set; }
    public string Date { get; set; }
    public DateTime EvDate { get; set; }
    public string Comment { get; set; }
    public long NumPlots { get; set; }
    public long SamplesPlot { get; set; }
    public bool VisibleNotas { get; set; }
    public bool EnabledDate { get; set; }
    public bool EnabledDateNote { get; set; }
    public int HeightList { get; set; }
    public bool SaveSer { get; set; }
    public List<GropsSamplePlotAnalysis> GroupsSamplesPLot { get; set; }
    public List<GropsAssessmentAnalysis> gropsAssessments { get; set; }
    public ICommand NotesCommand { get; set; }
    public ICommand ShowMessage { get; set; }
    public ICommand ShowMessageCancel { get; set; }
    /// <summary>
    /// The page's list templates reach the view model through this section's binding context.
    /// </summary>
    public EditAssessmentAnalysisViewModel EditAssessmentAnalysis => MainViewModel.GetInstance().EditAssessmentAnalysis;
}

public class GropsSamplePlotAnalysis
{
    public long SamplesPlot { get; set; }
    public string PartRates { get; set; }
    public string NameCode { get; set; }
    /// <summary>
    /// Example: PartRates "Leaf" and SamplesPlot 5 give "Samples/plot (Leaf): 5".
    /// </summary>
    public string InfoGSamplePlot { get { return "Samples/plot (" + PartRates + "): " + SamplesPlot.ToString(); } }
    public long IdAssessment { get; set; }
    public long IdPartRated { get; set; }
}

/// <summary>
/// Header fields of one group; the rows are the list's own items.
/// </summary>
public class GropsAssessmentAnalysis : List<DataGropAnalysis>
{
    public string name { get; set; }
    public string GsFrom { get; set; }
    public string GsTo { get; set; }
    public bool ChangeComb { get; set; }
    public bool IsSample { get; set; }
    /// <summary>
    /// Returns the group itself, so templates can bind its rows by name.
    /// </summary>
    public List<DataGropAnalysis> dataGrop { get { return this; } }
    public ICommand GoAddOrg { get; set; }
}


public class DataGropAnalysis : BaseViewModel
{
    public string Organism { get; set; }
    public string Variety { get; set; }
    public string RatingType { get; set; }
    public string Meethod { get; set; }
    public string Rated { get; set; }
    public string PhotoType { get; set; }
    public string Size { get; set; }
    public string Gs { get; set; }
    public long SampleSize { get; set; }
    public long IdOrganism { get; set; }
    public long Indication { get; set; }
    public string ValueComb { get; set; }
    public string ColorFondSel { get; set; }

    public string Class { get; set; }
    public long IdCombGr { get; set; }
    /// <summary>
    /// Slash-joined label. Variety leads only when non-empty, and Size follows the organism after a
    /// space unless it is empty or contains "None". Example: Organism "A", Size "5", RatingType
    /// "B", Meethod "C", PhotoType "D", Rated "E" give "A 5/B/C/D/E"; with Variety "V" the label
    /// becomes "V/A 5/B/C/D/E".
    /// </summary>
    public string DisplayData
    {
        get
        {
            if(Variety == null || Variety == "") 
            {
                if (Size == null || Size == "" || Size.Contains("None"))
                {
                    return $"{Organism}/{RatingType}/{Meethod}/{PhotoType}/{Rated}";
                }
                else
                {
                    return $"{Organism} {Size}/{RatingType}/{Meethod}/{PhotoType}/{Rated}".ToString();
                }
            }
            else
            {
                if (Size == null || Size == "" || Size.Contains("None"))
                {
                    return $"{Variety}/{Organism}/{RatingType}/{Meethod}/{PhotoType}/{Rated}";
                }
                else
                {
                    return $"{Variety}/{Organism} {Size}/{RatingType}/{Meethod}/{PhotoType}/{Rated}".ToString();
                }
            }
        } 
    }

    public ICommand SeeValuesData { get; set; }
    public ICommand SelectCode { get; set; }
}
