/*
 * Pairs one assessment with one combination and the part rated, SSU code and row colour that label
 * it. These properties raise no change notices, so set them before binding.
 */
using MiroLix.Models.Base;
using MiroLix.ViewModels;

namespace MiroLix.Models.AssCombination;

public class AssCombinationInitialDataModel : NotifyModel
{
    public Assesment Assessment { get; set; }
    public DataCombiAnalysis Combination { get; set; }
    public long PartRatedId { get; set; }
    public string PartRatedName { get; set; }
    public string PartRatedCode { get; set; }
    public string SsuCode { get; set; }
    public Color BackgroundColor { get; set; }
}
