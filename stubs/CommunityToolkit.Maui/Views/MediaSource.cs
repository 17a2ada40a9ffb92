// Stand-in for CommunityToolkit.Maui's MediaSource: where a video comes from, a file or a URI; a
// string converts to it as in the toolkit.
namespace CommunityToolkit.Maui.Views;

public abstract class MediaSource : Element
{
	public static MediaSource FromFile(string path) => new FileMediaSource { Path = path };

	public static MediaSource FromUri(Uri uri) => new UriMediaSource { Uri = uri };

	public static implicit operator MediaSource(string source) =>
		Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);

	public static implicit operator MediaSource(Uri uri) => FromUri(uri);
}

public class FileMediaSource : MediaSource
{
	public string Path { get; set; }

	public override string ToString() => Path;
}

public class UriMediaSource : MediaSource
{
	public Uri Uri { get; set; }

	public override string ToString() => Uri?.ToString();
}
