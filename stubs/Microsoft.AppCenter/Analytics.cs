// Stand-in for Microsoft.AppCenter.Analytics: an event is written to the log.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
	public static void TrackEvent(string name)
	{
		Log.Write("event", name);
	}
}
