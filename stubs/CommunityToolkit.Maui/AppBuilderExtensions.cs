// Stand-in for CommunityToolkit.Maui.MediaElement's builder extension. The real one registers the
// MediaElement's platform handler; there is no platform player here.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
	public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder)
	{
		return builder;
	}
}
