/*
 * When evaluations are entered around taking pictures: never, before, or after.
 */
namespace MiroLix.Models.Enum;

public enum CameraEnterEvaluationsEnum
{
    Never,
    BeforeTakingPictures,
    AfterTakingPictures
}
