/*
 * Shows one image above a Close button as a Mopups popup page. The page is empty until NewImag
 * builds the layout, and each call replaces the whole content. The Close button pops the top popup
 * through TryPopAsyncMopupService.
 */
using Mopups.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MiroLix.Views.Settings;

public class OrderDataImageView : PopupPage
{
    public void NewImag(string imag)
    {

        // AspectFit scales the image to fit the fixed 280 by 480 box without cropping.
        Image image = new Image
        {
            Source = imag,
            WidthRequest = 280,
            HeightRequest = 480,
            Aspect = Aspect.AspectFit
        };

        Button closeButton = new Button
        {
            Text = "Close",
            CornerRadius = 15,
            TextColor = Color.FromArgb("#65AC1E"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromArgb("#CCCCCC"),
        };
        closeButton.Clicked += async (sender, args) =>
        {
            await TryPopAsyncMopupService(); // Закрываем PopupPage
        };

        // Контейнер для изображения и кнопки
        StackLayout container = new StackLayout
        {
            Children = { image, closeButton },
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        Content = container; // Добавляем контейнер в контент PopupPage
    }

    private static async Task TryPopAsyncMopupService()
    {
        // With an empty popup stack the pop is skipped, so Close does nothing; otherwise the top
        // popup is popped, whichever it is.
        if (Mopups.Services.MopupService.Instance.PopupStack.Any())
        {
            await Mopups.Services.MopupService.Instance.PopAsync();
        }
    }
}
