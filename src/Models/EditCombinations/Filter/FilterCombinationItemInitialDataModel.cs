/*
 * Describes one combination as it enters the filter, with organism, crop, part rated, photo type,
 * sampling and SSU fields, and builds two slash-joined display labels. It derives from
 * NotifyModel, but no property here raises notifications.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.EditCombinations.Filter;

public class FilterCombinationItemInitialDataModel : NotifyModel
{
    public Combination Combination { get; set; }
    public Organism Organism { get; set; }
    public Crop CropData { get; set; }

    public string PartRatedCode { get; set; }
    public string PhotoTypeCode { get; set; }

    public PartRated PartRated { get; set; }
    public string PartRatedName { get; set; }

    /// <summary>
    /// Organism is formatted through its string conversion, and null parts become empty strings in
    /// the interpolation.
    /// </summary>
    public string DisplayData => $"{Organism}{Size}/{RatingType}/{Meethod}/{Class}/{PartRatedCode}";
    /// <summary>
    /// This label uses PhotoType, not PhotoTypeCode; Variety is prepended only when non-empty, e.g.
    /// Variety "" and Crop "Corn" give "Corn/...".
    /// </summary>
    public string DisplayDataCrop => Variety == null || Variety == string.Empty ? $"{Crop}/{RatingType}/{Meethod}/{Class}/{PhotoType}/{PartRatedCode}" : $"{Variety}/{Crop}/{RatingType}/{Meethod}/{Class}/{PhotoType}/{PartRatedCode}";

    public string RatingType { get; set; }
    public string Meethod { get; set; }
    public string Rated { get; set; }
    public string PhotoType { get; set; }
    public string Size { get; set; }
    public long SampleSize { get; set; }
    public long IdOrganism { get; set; }
    public long Indication { get; set; }
    public string Class { get; set; }
    public long CombinationId { get; set; }
    public string Variety { get; set; }
    public string Crop { get; set; }

    public string SsuCode { get; set; }
}
