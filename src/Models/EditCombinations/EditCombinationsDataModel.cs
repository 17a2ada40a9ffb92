/*
 * Gathers everything the combination editor works on: plots, combinations, database rows, part
 * rated entries, sample groups, the assessment and the filter state. Only CurrentCombinations
 * reports replacement through OnPropertyChanged; the other properties are plain.
 */
using MiroLix.Models.Base;
using MiroLix.Models.EditCombinations.Filter;
using MiroLix.ViewModels;

namespace MiroLix.Models.EditCombinations;

public class EditCombinationsDataModel : NotifyModel
{
    public long NumMaxSamples { get; set; }
    /// <summary>
    /// It has no initializer, unlike the other lists, so it stays null until assigned.
    /// </summary>
    public List<Plot> Plots { get; set; }
    public List<Combination> Combinations { get; set; } = new();

    public List<CombinationsBD> CurrentDbCombinationsData { get; set; } = new();

    private CurrentCombinationDataModel _currentCombinations = new();
    public List<PartRated> PartRateds { get; set; } = new();
    /// <summary>
    /// Replacing the whole object notifies, but changes made inside the current instance are
    /// reported only by that instance's own setters.
    /// </summary>
    public CurrentCombinationDataModel CurrentCombinations { get => _currentCombinations; set { _currentCombinations = value; OnPropertyChanged("CurrentCombinations"); } }
    public List<GropsSamplePlot> GroupsSamplesPlot { get; set; } = new();
    public Assesment Assesment { get; set; }
    public long PlotsMaxBlock { get; set; }
    public long PlotsMaxColumnNumber { get; set; }

    public FilterCombinationsModel FilterData { get; set; } = new();
}
