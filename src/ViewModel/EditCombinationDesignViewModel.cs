namespace MiroLix.ViewModel
{
    /// <summary>
    /// Binding context that EditCombinationView(EditCombinationDesignViewModel) receives; its grid
    /// rows bind to their own items, not to members of this class.
    /// </summary>
    public class EditCombinationDesignViewModel
    {
    }
}
