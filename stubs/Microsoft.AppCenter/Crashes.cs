// Stand-in for Microsoft.AppCenter.Crashes: a reported error is written to the log.
namespace Microsoft.AppCenter.Crashes;

public static class Crashes
{
	public static void TrackError(Exception exception)
	{
		Log.Write("error", exception);
	}
}
