namespace MiroLix.Models;

/// <summary>
/// Predefined evaluation (ResponsePredefinedEvaluations.PredefinedEvaluations) with the
/// combinations it adds to an assessment. The server's key keeps its spelling,
/// Predefined_Combintaions.
/// </summary>
public class PredefinedEvaluations
{
    public string Name { get; set; }
    public string Description { get; set; }
    public List<PredefinedCombination> Predefined_Combintaions { get; set; }

    public class PredefinedCombination
    {
        /// <summary>Null when the user must pick the organism.</summary>
        public PredefinedOrganismType Organism_type { get; set; }
        public EvalMethodType Eval_method_type { get; set; }
        public RatingType Rating_type { get; set; }
        public PartRated Part_rated { get; set; }
        public long Sample_class { get; set; }
        /// <summary>Null when the user must type the sample size.</summary>
        public long? Sample_size { get; set; }
        public long Subsamples_number { get; set; }
    }
}
