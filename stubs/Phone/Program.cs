// The phone stand-in's program: starts the app on the phone and wires the console to it. Each line of standard
// input is a touch (`help` lists them); the screen is printed after each one, once the app is idle.
using Android.Runtime;

namespace Phone;

public static class Program
{
    // What Android does to start this app: its Application, then the launcher activity.
    public static void LaunchApp()
    {
        var application = new MiroLix.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        application.OnCreate();
        new MiroLix.MainActivity().PerformCreate(null);
    }

    public static Device Start(string dataDir = null, string server = null) => Device.Start(LaunchApp, dataDir, server);

    public const string Touches = "tap N | type N TEXT | enter N | pick N INDEX-or-TEXT | toggle N|LABEL | answer TEXT-or-N | back | net off|on|slow | gps off|on | wait [SECONDS] | say TEXT | screen | quit";

    public static int Main(string[] args)
    {
        string data = null, server = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--server") server = args[++i];
        }
        var phone = Start(data, server);
        Console.Write(phone.Screen);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            if (line == "help") { Console.WriteLine(Touches); continue; }
            try { Console.Write(phone.Do(line)); }
            catch (Exception e)
            {
                Console.WriteLine($"! {e.GetBaseException().Message}");
                if (e is not Device.Refused) Console.Error.WriteLine(e);
            }
        }
        phone.Stop();
        return 0;
    }
}
