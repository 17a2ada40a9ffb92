namespace MiroLix.Utils;

public static class LocationPathToCombination
{
    // Direction of a plot or sample step in the combination editor.
    public enum eStepSelect
    {
        ePrev,
        eNext
    }
}
