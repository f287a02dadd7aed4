using System.Diagnostics;

namespace Norrerel.Tests.Client;

/// <summary>
/// Runs the game as its user does: example/Player (the host of the Boot and Game scenes) in its own process,
/// against the server stand-in, with an input script; gives back what it printed (the screens) and logged.
/// </summary>
public sealed class PlayerRun
{
    public string Out = "", Log = "";
    public int ExitCode;

    static string PlayerDll()
    {
        // Walks up from the test binaries to the folder holding Norrerel.sln; Player.dll is found
        // below it.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Norrerel.sln"))) dir = dir.Parent;
        // Player must be built in the same configuration as the tests, chosen by whether the test
        // path contains "Release".
        string config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
        return Path.Combine(dir!.FullName, "example", "Player", "bin", config, "net10.0", "Player.dll");
    }

    /// <summary>Runs the script (one command a line, as example/Player reads it) with the extra arguments;
    /// each run keeps its own PlayerPrefs in a fresh data folder unless one is given; against the plain server unless a url is given.</summary>
    public static PlayerRun Play(string script, string args = "", string data = null, int seconds = 120, string url = null)
    {
        // The script goes to a temp file, handed to Player by --input.
        string file = Path.GetTempFileName();
        File.WriteAllText(file, script);
        var start = new ProcessStartInfo("dotnet", $"\"{PlayerDll()}\" -net {url ?? TestServer.Url} --input \"{file}\" {args}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // PlayerPrefs land under XDG_DATA_HOME, so a fresh folder per run keeps settings apart;
        // passing data shares them across runs.
        start.Environment["XDG_DATA_HOME"] = data ?? Directory.CreateTempSubdirectory("norrerel-").FullName;
        using var process = Process.Start(start)!;
        // Both streams are read asynchronously before the wait, so a full pipe on either side
        // cannot stall the child.
        var output = process.StandardOutput.ReadToEndAsync();
        var log = process.StandardError.ReadToEndAsync();
        // On timeout the whole process tree is killed; the second wait lets the exit code and both
        // reads complete.
        if (!process.WaitForExit(seconds * 1000)) process.Kill(true);
        process.WaitForExit();
        return new PlayerRun { Out = output.Result, Log = log.Result, ExitCode = process.ExitCode };
    }

    /// <summary>The script lines that register a new pilot and choose the character shown first.</summary>
    public static string Register(string pilot) => $"""
        wait 6
        click signin-toggle
        type register-first-name Test
        type register-last-name Pilot
        type register-birth-date 1990-04-12
        type register-email {pilot}@example.com
        type register-phone +15550100200
        click register-next
        type register-pilot-name {pilot}
        type register-password secret-{pilot}
        type register-again secret-{pilot}
        click register-next
        wait 2
        click character-begin
        wait 6

        """;

    /// <summary>
    /// "p" plus 8 hex digits of a new GUID: a fresh pilot name each call.
    /// </summary>
    public static string NewPilot() => "p" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>The last screen printed (from its last document header block on).</summary>
    public string LastScreen => Out[Math.Max(0, Out.LastIndexOf("[HUD]", StringComparison.Ordinal))..];
}
