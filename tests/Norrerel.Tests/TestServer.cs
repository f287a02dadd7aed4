using System.Net;
using System.Net.Sockets;

namespace Norrerel.Tests;

/// <summary>The game server stand-in, started once in this process on a free loopback port; a second one whose
/// new accounts begin with a grant (level 20, stars, crystal, materials) for the level-gated jobs.</summary>
public static class TestServer
{
    public const string Grant = "xp=3000000,stars=100000000,crystal=600000,aster=30,demir=30";

    /// <summary>
    /// Lazy starts each server once per process, on first use, and all tests share it.
    /// </summary>
    static readonly Lazy<int> port = new(() => Start());
    static readonly Lazy<int> grantedPort = new(() => Start("--grant", Grant));

    static int Start(params string[] extra)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int free = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // A background thread keeps the running Main from holding the test process open.
        new Thread(() => Norrerel.GameServer.Program.Main(new[] { "--port", free.ToString(), "--admin", "admiral" }.Concat(extra).ToArray())) { IsBackground = true }.Start();
        using var http = new HttpClient();
        // This polls /health for up to about 10 s (200 × 50 ms) until it reports protocol 40.
        // While the server is down, .Result throws AggregateException.
        for (int i = 0; i < 200; i++)
        {
            try { if (http.GetStringAsync($"http://127.0.0.1:{free}/health").Result.Contains("\"protocol\":40")) return free; }
            catch (AggregateException) { }
            Thread.Sleep(50);
        }
        throw new TimeoutException("the server stand-in did not start");
    }

    public static int Port => port.Value;
    public static string Url => $"ws://127.0.0.1:{Port}/play";
    public static string GrantedUrl => $"ws://127.0.0.1:{grantedPort.Value}/play";
}
