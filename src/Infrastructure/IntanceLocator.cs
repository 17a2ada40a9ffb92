using MiroLix.ViewModels;

namespace MiroLix.Infrastructure
{
    /// <summary>
    /// The App.xaml resource "Locator"; pages bind to its Main.
    /// </summary>
    public class IntanceLocator
    {
        // Built with App.xaml's resources, so LoginViewModel clears an unremembered login before App() reads it.
        public IntanceLocator() => MainViewModel.GetInstance();

        public MainViewModel Main => MainViewModel.GetInstance();
    }
}
