/*
 * Carries the header fields, enable flags, sample-plot groups and commands for one assessment
 * being edited. Selecting a sample-plot group is forwarded to the shared MainViewModel's
 * EditAssessment.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;
using System.Windows.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using MiroLix.Common;

namespace MiroLix.ViewModels;

public class EditAssessmentClass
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

    public bool EnabledNotes { get; set; }

    public bool EnabledDateNote { get; set; }

    public bool NoteReadOnly { get; set; }

    public int HeightList { get; set; }

    public string SelectionListMode { get; set; }

    public bool SaveSer { get; set; }

    public TextDecorations Uline { get; set; }

    /// <summary>
    /// Source for SelectedItemSamplePlot. Each entry carries the ids of its assessment and rated
    /// part, and the whole entry is what goSamplePlot receives.
    /// </summary>
    public List<GropsSamplePlot> GroupsSamplesPLot { get; set; }

    /// <summary>
    /// Write-only: a selection reaches goSamplePlot only while EnabledDate is true. Otherwise it is
    /// dropped, and the value can never be read back.
    /// </summary>
    public GropsSamplePlot SelectedItemSamplePlot
    {
        set
        {
            if (EnabledDate)
            {
                MainViewModel.GetInstance().EditAssessment.goSamplePlot(value);
            }
            
        }
    }

    public List<GropsAssessment> gropsAssessments { get; set; }
    public ICommand NotesCommand { get; set; }

    public ICommand SaveNotesCommand { get; set; }

    public ICommand SelectCode { get; set; }

    public ICommand ShowMessage { get; set; }
    public ICommand ShowMessageCancel { get; set; }


}
