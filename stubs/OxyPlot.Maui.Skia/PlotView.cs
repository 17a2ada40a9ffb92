// Stand-in for OxyPlot.Maui.Skia's PlotView: a view that keeps its PlotModel. There is no screen to
// draw on; ExportPng draws the model as it is at that moment with OxyPlot.SkiaSharp.
using OxyPlot;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Maui.Skia;

public class PlotView : View
{
	public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

	public PlotModel Model
	{
		get => (PlotModel)GetValue(ModelProperty);
		set => SetValue(ModelProperty, value);
	}

	// Text shaping is off: it needs HarfBuzz's native library, which is not served for Linux here.
	public void ExportPng(string path, int width = 800, int height = 600)
	{
		using var stream = File.Create(path);
		new PngExporter { Width = width, Height = height, UseTextShaping = false }.Export(Model, stream);
	}
}
