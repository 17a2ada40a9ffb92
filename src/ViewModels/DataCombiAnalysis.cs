/*
 * Holds one rating combination for display: settable ids, labels and commands that the list binds
 * to, plus linked records that only this assembly can set. DisplayData joins the labels into one
 * slash-separated line.
 */
using MiroLix.Models;
using System.Windows.Input;

namespace MiroLix.ViewModels
{    
    public class DataCombiAnalysis : BaseViewModel
    {
        public long idAss { get; set; }
        public string? Organism { get; set; }
        public string? Variety { get; set; }
        public string? RatingType { get; set; }
        public string? Meethod { get; set; }
        public string? Rated { get; set; }
        public string? PhotoType { get; set; }
        public string? Size { get; set; }
        public string? Gs { get; set; }
        public long SampleSize { get; set; }
        public long IdOrganism { get; set; }
        public long Indication { get; set; }
        public string? ValueComb { get; set; }
        public string? ColorFondSel { get; set; }
        public long IdCombGr { get; set; }
        public ICommand? SeeValuesData { get; set; }
        public ICommand? SelectCode { get; set; }

        /// <summary>
        /// Built on each read with no change notification. Variety goes first when it is non-empty,
        /// and Size is appended to Organism after a space unless it is null, empty or contains
        /// "None". For example, Organism "A", Size "S", RatingType "R", Meethod "M", PhotoType "P",
        /// Rated "X" and no Variety give "A S/R/M/P/X". A null part leaves an empty segment between
        /// slashes.
        /// </summary>
        public string? DisplayData
        {
            get
            {
                if (Variety == null || Variety == "")
                {
                    if (Size == null || Size == "" || Size.Contains("None"))
                        return $"{Organism}/{RatingType}/{Meethod}/{PhotoType}/{Rated}";
                    else
                        return $"{Organism} {Size}/{RatingType}/{Meethod}/{PhotoType}/{Rated}";
                }
                else
                {
                    if (Size == null || Size == "" || Size.Contains("None"))
                        return $"{Variety}/{Organism}/{RatingType}/{Meethod}/{PhotoType}/{Rated}";
                    else
                        return $"{Variety}/{Organism} {Size}/{RatingType}/{Meethod}/{PhotoType}/{Rated}";
                }

            }
        }

        /// <summary>
        /// The internal setters let only code in this assembly attach these related records.
        /// </summary>
        public Crop? CropData { get; internal set; }
        public Organism? OrganismData { get; internal set; }
        public Combination? CombinationData { get; internal set; }
        public PartRated? PartRatedData { get; internal set; }
        public long PartRatedId { get; internal set; }
        public string? RatedName { get; internal set; }

    }
}
