namespace MiroLix.Models;

/// <summary>
/// Evaluation of an organism in an assessment. Id is the combination id used in the values JSON;
/// InternalOrder is the local order (0 = not yet computed).
/// </summary>
public class Combination
{
    public long Id { get; set; }
    public long ServerOrder { get; set; }
    public long InternalOrder { get; set; }
    public string Class { get; set; }
    public string Use { get; set; }
    public long Sample_size { get; set; }
    public long Subsamples_number { get; set; }
    public PartRated PartRated { get; set; }
    public RatingType RatingType { get; set; }
    public EvalMethodType EvalMethodType { get; set; }
}
