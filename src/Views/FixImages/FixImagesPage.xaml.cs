/*
 * Code-behind for a page that sends hardware back presses to the shared view model's go-back
 * command and sizes the sample image from its grid's measured size.
 */
using MiroLix.ViewModels;

using Microsoft.AppCenter.Crashes;

namespace MiroLix.Views.FixImages;

public partial class FixImagesPage
{
    public FixImagesPage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            var mainViewModel = MainViewModel.GetInstance();
            mainViewModel.FixImages?.GoBackCommand?.Execute(null);
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }

        // Returning true marks the press as handled, so the command alone decides navigation, even
        // when it threw.
        return true;
    }

    private void GridImage_OnSizeChanged(object sender, EventArgs e)
    {
        // Size changes with zero width or height are ignored.
        if ((sender is Grid grid) && (grid.Width > 0) && (grid.Height > 0))
        {
            ImageSample.HeightRequest = grid.Width;
            ImageSample.WidthRequest = grid.Height;
        }
    }
}
