/*
 * Mopups popup page with no logic beyond loading its XAML layout.
 */
using Mopups.Pages;

namespace MiroLix.Views
{
    public partial class PopupOrderPlotTream : PopupPage
    {
        public PopupOrderPlotTream()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
