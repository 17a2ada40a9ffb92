// Stand-in for OxyPlot.Maui.Skia's builder extension. The real one registers the plot view's touch
// handling; there is no touch screen here.
namespace OxyPlot.Maui.Skia;

public static class AppHostBuilderExtensions
{
	public static MauiAppBuilder UseOxyPlotSkia(this MauiAppBuilder builder)
	{
		return builder;
	}
}
