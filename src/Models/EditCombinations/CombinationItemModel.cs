/*
 * Flattens one combination (crop, organism, rating type, method, class, part rated) into strings
 * plus references to the source objects, and builds two slash-joined display labels from those
 * fields.
 */
namespace MiroLix.Models.EditCombinations;

public class CombinationItemModel
{
    public Combination Combination { get; set; }
    public Organism Organism { get; set; }
    public Crop CropData { get; set; }
    public long Id { get; set; }
    public string Crop { get; set; }
    public string Size { get; set; }
    public string Variety { get; set; }
    public string OrganismName { get; set; }
    public string RatingType { get; set; }
    public string EvalMethod { get; set; }
    public string Class { get; set; }
    public string PartRatedCode { get; set; }
    public string PhotoTypeCode { get; set; }
    public string PartRatedName { get; set; }
    public bool IsEnab { get; set; }
    public string Use { get; set; }
    public string Meethod { get; set; }
    public string PrevValue { get; set; }
    public string Entrytext { get; set; }
    public bool IsUpload { get; set; }
    public bool IsImage { get; set; }
    public PartRated PartRated { get; set; }
    public long PartRatedId { get; set; }

    /// <summary>
    /// Organism is the object here, not OrganismName, so its string conversion is used; a null part
    /// becomes an empty string, e.g. Size "L" and RatingType "R" with null Organism give "L/R/...".
    /// </summary>
    public string DisplayData => $"{Organism}{Size}/{RatingType}/{Meethod}/{Class}/{PartRatedCode}";
    /// <summary>
    /// Variety is prepended only when it is neither null nor empty: Variety "V1", Crop "Wheat"
    /// gives "V1/Wheat/..." while Variety "" gives "Wheat/...".
    /// </summary>
    public string DisplayDataCrop => Variety == null || Variety == string.Empty ? $"{Crop}/{RatingType}/{Meethod}/{Class}/{PhotoTypeCode}/{PartRatedCode}" : $"{Variety}/{Crop}/{RatingType}/{Meethod}/{Class}/{PhotoTypeCode}/{PartRatedCode}";
}
