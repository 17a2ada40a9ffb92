/*
 * The two steps of the edit-combination filter: part rated, then order.
 */
namespace MiroLix.Models.Enum;

public enum FilterEditCombinationStepEnum
{
    PartRatedSelector,
    OrderCombinationSelector
}
