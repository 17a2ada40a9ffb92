/*
 * Builds a popup banner whose content depends on a status keyword passed to the constructor.
 * "connect" and "GetGPS" produce a green info banner, and "No_Conect" produces a pale yellow
 * warning banner. Each banner is a 600 by 200 horizontal StackLayout holding a 60 by 60 icon and a
 * 300-wide label in 25-point text. MainViewModel.ShowInfo pushes it onto the Mopups popup stack.
 */
using MiroLix.Views;

namespace MiroLix.ViewModels;


/// <summary>
/// If the keyword matches none of the three cases, no branch assigns Content, so it stays as the
/// AlertUpdatePopup base constructor left it.
/// </summary>
public class InfoPage : AlertUpdatePopup
{
	public InfoPage(string statusCon)
	{
        // Matching is exact and case-sensitive. The three checks are separate ifs, but because the
        // keywords differ, at most one of them assigns Content.
        if(statusCon == "connect")
        {
            Content = new StackLayout
            {
                WidthRequest = 600,
                HeightRequest = 200,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#65AC1E"),
                Children =
                {
                    new Image { Source = "ic_info.png",
                        WidthRequest = 60,
                        HeightRequest=60,
                        Margin = 5,
                        HorizontalOptions= LayoutOptions.CenterAndExpand,
                    },
                    new Label { Text = "Info!, You are now connected to internet!",
                        WidthRequest = 300,
                        TextColor= Microsoft.Maui.Graphics.Color.FromArgb("#ffffff"),
                        FontSize= 25,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        VerticalOptions=LayoutOptions.CenterAndExpand
                    }                    
                }
            };
        }
        // The keyword is spelled "No_Conect", and callers must pass exactly this string to get the
        // warning banner with black text.
        if (statusCon == "No_Conect")
        {
            Content = new StackLayout
            {
                WidthRequest = 600,
                HeightRequest = 200,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#FCF8E3"),
                Children =
                {
                    new Image { Source = "ic_warning.png",
                        WidthRequest = 60,
                        HeightRequest=60,
                        Margin = 5,
                        HorizontalOptions= LayoutOptions.CenterAndExpand,
                    },
                    new Label { Text = "Warning!, No internet available!",
                        WidthRequest = 300,
                        TextColor= Microsoft.Maui.Graphics.Color.FromArgb("#000000"),
                        FontSize= 25,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        VerticalOptions=LayoutOptions.CenterAndExpand
                    }
                }
            };
        }

        // Uses the same green background, white text and info icon as the "connect" banner and
        // differs only in its label text.
        if (statusCon == "GetGPS")
        {
            Content = new StackLayout
            {
                WidthRequest = 600,
                HeightRequest = 200,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#65AC1E"),
                Children =
                {
                    new Image { Source = "ic_info.png",
                        WidthRequest = 60,
                        HeightRequest=60,
                        Margin = 5,
                        HorizontalOptions= LayoutOptions.CenterAndExpand,
                    },
                    new Label { Text = "Info!, Getting location, Please wait!",
                        WidthRequest = 300,
                        TextColor= Microsoft.Maui.Graphics.Color.FromArgb("#ffffff"),
                        FontSize= 25,
                        HorizontalOptions=LayoutOptions.CenterAndExpand,
                        VerticalOptions=LayoutOptions.CenterAndExpand
                    }
                }
            };
        }
	}
}
