// Stand-in for SkiaSharp.Views.Maui's builder extension. The real one registers the handlers of the
// SkiaSharp views; the app shows none of them, so nothing is registered here.
namespace SkiaSharp.Views.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder)
		{
			return builder;
		}
	}
}

// Imported by the app, nothing taken from it; a namespace exists in another assembly only if it holds a type.
namespace SkiaSharp.Views.Maui.Controls
{
	internal static class NamespaceMarker { }
}
