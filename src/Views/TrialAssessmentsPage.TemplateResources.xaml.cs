namespace MiroLix.Views
{
    public partial class TrialAssessmentsPage
    {
        private sealed partial class RowTemplate
        {
            /// <summary>
            /// Elements whose resources FindColor searches before the application's; none unless
            /// the creator of the template sets them.
            /// </summary>
            internal object[] parentValues = System.Array.Empty<object>();
        }
    }
}
