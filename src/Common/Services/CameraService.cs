namespace MiroLix.Common.Services
{
    /// <summary>
    /// Type of EditAssessmentAnalysisViewModel's cameraService field, which nothing reads or sets.
    /// </summary>
    public class CameraService
    {
    }
}
