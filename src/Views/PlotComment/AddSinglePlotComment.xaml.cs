/*
 * Popup page from the Mopups library whose content is declared entirely in its XAML.
 */
using MiroLix.ViewModels;
using Mopups.PreBuilt.Pages;
using Mopups.Services;
using Color = Microsoft.Maui.Graphics.Color;

namespace MiroLix.Views.PlotComment;

public partial class AddSinglePlotComment : Mopups.Pages.PopupPage
{
    public AddSinglePlotComment()
    {
        // Builds the controls declared in the XAML markup.
        InitializeComponent();
    }
}
