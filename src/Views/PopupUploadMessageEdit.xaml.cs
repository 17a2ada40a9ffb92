/*
 * Mopups popup page whose constructor only loads its XAML-declared layout.
 */
using Mopups.Pages;

namespace MiroLix.Views
{
    public partial class PopupUploadMessageEdit : PopupPage
    {
        public PopupUploadMessageEdit()
        {
            InitializeComponent();
        }
    }
}
