namespace MiroLix.Models;

/// <summary>
/// General video of an assessment; ImageLocal holds the video path. Rows are found by path or by
/// trial and assessment.
/// </summary>
public class GeneralVideo
{
    public int Id { get; set; }
    public long TrialId { get; set; }
    public long AssessmentId { get; set; }
    public string ImageLocal { get; set; }
    public string ImageLocalLow { get; set; }
    public string ImageUpload { get; set; }
    public bool forUpload { get; set; }
    public int VideoNumber { get; set; }
}
