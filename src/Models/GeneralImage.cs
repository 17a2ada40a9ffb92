namespace MiroLix.Models;

/// <summary>
/// General (not sample) photo of an assessment. Id has no key attribute: rows are added with
/// InsertOrReplace and found by path or by trial and assessment.
/// </summary>
public class GeneralImage
{
    public int Id { get; set; }
    public long TrialId { get; set; }
    public long AssessmentId { get; set; }
    public string ImageLocal { get; set; }
    public string ImageLocalLow { get; set; }
    public string ImageUpload { get; set; }
    public bool forUpload { get; set; }
    public int ImageNumber { get; set; }
    public string DegreesImage { get; set; }
    public double? Altitude { get; set; }
    public double Longitude { get; set; }
    public double Latitud { get; set; }
    public bool IsFromGallery { get; set; }
}
