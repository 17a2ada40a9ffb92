using Microsoft.Maui.Controls;
using MiroLix.Models.Base;

namespace MiroLix.Models;

/// <summary>
/// Trial as the trials server sends it (TrialResponse.Trials) and as the trial list shows it.
/// StringCrops, StringOrganisms, IsFavorite, IconFavorite, ColorBorder and FavoriteTappedCommand
/// are set by the app; the favourite fields change while the list is shown.
/// </summary>
public class Trial : NotifyModel
{
    private bool _isFavorite;
    private string _iconFavorite;
    private string _colorBorder;

    public long Id { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
    public int Year { get; set; }
    public string Use { get; set; }
    public string[] Crops { get; set; }
    public string[] Organisms { get; set; }
    public OrganismCodes[] Organism_codes { get; set; }
    public long Owner_group_id { get; set; }
    public int NumAssessments { get; set; }
    public int NumImages { get; set; }
    public int NumPlots { get; set; }
    public DateTime Latest_assessment_date { get; set; }
    public DateTime Latest_assessment_date_ignoring_samples { get; set; }
    public DateTime Latest_assessment_date_ignoring_samples_until_today { get; set; }
    public Plot[] Plots { get; set; }
    public object Positioning { get; set; }

    public string StringCrops { get; set; }
    public string StringOrganisms { get; set; }
    public Command<Trial> FavoriteTappedCommand { get; set; }

    public bool IsFavorite { get => _isFavorite; set { _isFavorite = value; OnPropertyChanged(); } }
    public string IconFavorite { get => _iconFavorite; set { _iconFavorite = value; OnPropertyChanged(); } }
    public string ColorBorder { get => _colorBorder; set { _colorBorder = value; OnPropertyChanged(); } }
}
