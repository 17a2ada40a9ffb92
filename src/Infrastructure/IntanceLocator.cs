using MiroLix.ViewModels;

namespace MiroLix.Infrastructure
{
    /// <summary>
    /// The App.xaml resource "Locator"; pages bind to its Main.
    /// </summary>
    public class IntanceLocator
    {
        public MainViewModel Main => MainViewModel.GetInstance();
    }
}
