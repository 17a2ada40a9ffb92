// Stand-in for Microsoft.AppCenter's AppCenter: there is no AppCenter service here; starting it only
// writes to the log which services were asked for.
namespace Microsoft.AppCenter;

public static class AppCenter
{
	public static void Start(string appSecret, params Type[] services)
	{
		Log.Write("start", string.Join(", ", services.Select(s => s.Name)));
	}
}

internal static class Log
{
	// Never throws: the callers report from inside catch blocks.
	internal static void Write(string what, object value)
	{
		try
		{
			Console.Error.WriteLine($"[AppCenter] {what} {value}");
		}
		catch
		{
		}
	}
}
