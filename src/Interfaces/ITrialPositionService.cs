/*
 * Tracks whether a trial still needs its position set, records it, and uploads positions.
 */
namespace MiroLix.Interfaces;

public interface ITrialPositionService
{
    Task<bool> TrialNeedSetPosition(long trialId);
    Task SetTrialNeedPosition(long trialId, bool needSetPosition);
    Task SetTrialPosition(long trialId);
    Task UploadAllTrialPositionAsync();
    Task UploadTrialPositionAsync(long trialId);
}
