using MiroLix.Models.Base;

namespace MiroLix.Models;

/// <summary>
/// One evaluation row of the data entry grids. Entrytext is bound two-way to the row's entry and
/// is also changed from code.
/// </summary>
public class EditCombination : NotifyModel
{
    private string _entrytext;

    public long Id { get; set; }
    public string Crop { get; set; }
    public string Variety { get; set; }
    public string Organism { get; set; }
    public string Size { get; set; }
    public string RatingType { get; set; }
    public string Meethod { get; set; }
    public string Class { get; set; }
    public string Rated { get; set; }
    public string PhotoType { get; set; }
    public string Name { get; set; }
    public string Use { get; set; }
    public string PrevValue { get; set; }
    public bool IsEnab { get; set; }
    public long InternalOrder { get; set; }
    public long ServerOrder { get; set; }

    public string Entrytext { get => _entrytext; set { _entrytext = value; OnPropertyChanged(); } }

    public string DisplayData => $"{Organism}{Size}/{RatingType}/{Meethod}/{Class}/{Rated}";
    public string DisplayDataCrop => Variety == null || Variety == string.Empty ? $"{Crop}/{RatingType}/{Meethod}/{Class}/{PhotoType}/{Rated}" : $"{Variety}/{Crop}/{RatingType}/{Meethod}/{Class}/{PhotoType}/{Rated}";
}
