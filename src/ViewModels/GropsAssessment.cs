/*
 * Defines the entry and group types for the assessment lists: a sample-plot entry with its label,
 * and a group that is itself a list of DataGrop rows.
 */
using System.Windows.Input;

namespace MiroLix.ViewModels;

public class GropsSamplePlot
{
    public long SamplesPlot { get; set; }
    public string PartRates { get; set; }

    public string InfoGSamplePlot
    {
        get
        {

            // For example, PartRates "Leaf" and SamplesPlot 5 give "Samples/plot (Leaf): 5".
            return "Samples/plot (" + PartRates + "): " + SamplesPlot.ToString();
        }
    }

    public long IdAssessment { get; set; }

    public long IdPartRated { get; set;}
}

public class GropsAssessment : List<DataGrop>
{
    public string name { get; set; }

    public string GsFrom { get; set; }
    public string GsTo { get; set; }

    public bool ChangeComb { get; set; }

    public bool IsSample { get; set; }

    public string IconAddOrgPre { get; set; }

    /// <summary>
    /// Returns the group itself, not a copy.
    /// </summary>
    public List<DataGrop> dataGrop { get { return this; } }

    public ICommand GoAddOrg { get; set; }

    public ICommand ChangeGsCrop { get; set; }
}
