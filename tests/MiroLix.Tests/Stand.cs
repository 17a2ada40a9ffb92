// Test helpers: start the trials server stand-in and run the phone stand-in with typed touches, as the README's commands do.
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace MiroLix.Tests;

public sealed class Server : IDisposable
{
    readonly Process process;
    public string Url { get; }

    public Server()
    {
        process = Launch("TrialsServer", "--port 0");
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening on ")) { }
        Url = line?[(line.IndexOf("http"))..].Trim() ?? throw new InvalidOperationException("the server did not start");
    }

    // Runs a stand-in from its own build output (stubs/NAME/bin/CONFIG/net10.0, or bin/NAME/CONFIG under an artifacts path).
    internal static Process Launch(string name, string args)
    {
        var here = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        var bin = Path.Combine(here.Parent.Parent.FullName, name, here.Name); // with --artifacts-path: bin/PROJECT/CONFIG
        if (here.Parent.Name != "MiroLix.Tests")
        {
            var dir = here;
            while (!File.Exists(Path.Combine(dir.FullName, "MiroLix.sln"))) dir = dir.Parent;
            bin = Path.Combine(dir.FullName, "stubs", name, "bin", here.Parent.Name, here.Name);
        }
        return Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(bin, name + ".dll")}\" {args}")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            WorkingDirectory = bin,
        });
    }

    // A reply of the running server, for checking what the app sent.
    public string Get(string path, string user = "ana", string password = "ana-pass-1")
    {
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() }) { BaseAddress = new Uri(Url) };
        const string P = "/selravan/rest_api/app_mobile";
        http.PostAsync(P + "/auth/login/", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = user, ["password"] = password })).Result.EnsureSuccessStatusCode();
        return http.GetStringAsync(P + path).Result;
    }

    public void Dispose()
    {
        try { process.Kill(true); } catch (InvalidOperationException) { }
        process.Dispose();
    }
}

// One run of the phone: the app started fresh on a phone whose data folder is `Data`, the touches typed one a line.
public sealed class Phone
{
    public string Data { get; } = Directory.CreateTempSubdirectory("phone-").FullName;
    public List<string> Screens { get; } = new();
    public string Last => Screens[^1];
    public string All => string.Join("\n", Screens);

    public Phone Run(Server server, params string[] touches)
    {
        using var p = Server.Launch("Phone", $"--server {server.Url} --data \"{Data}\"");
        var err = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(string.Join("\n", touches) + "\n");
        p.StandardInput.Close();
        var output = p.StandardOutput.ReadToEndAsync();
        if (!p.WaitForExit(180_000)) { p.Kill(true); throw new TimeoutException("the phone did not finish: " + output.Result); }
        Screens.Clear();
        Screens.AddRange(Regex.Split(output.Result, @"^> ", RegexOptions.Multiline));
        Assert.DoesNotContain("! ", string.Join("\n", Screens.Select(s => s.Split('\n').Skip(1).FirstOrDefault() ?? "")));
        return this;
    }

    // The screen printed after the touch that starts with `touch`.
    public string After(string touch) => Screens.Last(s => s.StartsWith(touch));

    // Touches that log a seeded user in and close the predefined-evaluations alert.
    public static readonly string[] Login = { "type Username ana", "type Password ana-pass-1", "tap LOGIN", "answer Accept" };
}
