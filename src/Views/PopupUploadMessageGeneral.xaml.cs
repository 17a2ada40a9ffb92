/*
 * Code-behind for a Mopups popup page whose content is declared in XAML.
 */
using Mopups.Pages;

namespace MiroLix.Views
{
    public partial class PopupUploadMessageGeneral : PopupPage
    {
        public PopupUploadMessageGeneral()
        {
            // Loads the XAML-defined controls; they exist only after this call.
            InitializeComponent();
        }
    }
}
