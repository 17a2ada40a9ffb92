/*
 * Steps of the combination popup: part rated, combination, then order.
 */
namespace MiroLix.Models.Enum;

public enum PopupAssCombinationStepEnum
{
    PartRatedSelector,
    CombinationSelector,
    OrderCombinationSelector
}
