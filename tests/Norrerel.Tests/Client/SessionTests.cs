using System.Net;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Norrerel.GameServer;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>The session's own choices: settings kept across runs, and signing out.</summary>
public class SessionTests
{
    [Fact]
    public void MuteChosenInSettingsIsKeptForTheNextRun()
    {
        // Both runs get this folder as XDG_DATA_HOME, so the second sees the PlayerPrefs the first
        // saved.
        string pilot = PlayerRun.NewPilot(), data = Directory.CreateTempSubdirectory("norrerel-").FullName;
        // The trailing blank line ends the block with a newline, so the command appended after it
        // starts its own line.
        const string sound = """
            key B
            wait 1
            click Ayarlar
            click Ses
            wait 1

            """;
        var first = PlayerRun.Play(PlayerRun.Register(pilot) + sound + "screen\nclick SESSİZE AL\nwait 1\nscreen\n", data: data);
        // Before the click the button offers SESSİZE AL; after it, SESİ AÇ.
        Assert.Contains("Button \"SESSİZE AL\"", first.Out.Split("[HUD]\n")[^2]);
        Assert.Contains("Button \"SESİ AÇ\"", first.LastScreen);

        // Signs in with the pilot registered in the first run instead of registering again.
        var again = PlayerRun.Play($"""
            wait 6
            type signin-username {pilot}
            type signin-password secret-{pilot}
            click signin-submit
            wait 5

            """ + sound + "screen\n", data: data);
        Assert.Contains($"Label#stat-pilot \"{pilot}\"", again.LastScreen);
        Assert.Contains("Button \"SESİ AÇ\"", again.LastScreen);
    }

    [Fact]
    public void SignOutShowsTheSignInViewAgain()
    {
        // The sign-out counts down 3 s of calm (Rules.LogoutCalmIn); a busy machine's long frames count only part of theirs.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            click sign-out
            wait 5
            screen
            """);
        Assert.Contains("[game] signed in", run.Out);
        Assert.Contains("Label#signin-title \"Giriş\"", run.LastScreen);
        Assert.Contains("TextField#signin-username", run.LastScreen);
        Assert.DoesNotContain("register-first-name", run.LastScreen);
        Assert.DoesNotContain("Exception", run.Log + run.Out);
    }

    /// <summary>A server stand-in of the test's own: the first link into its world is cut after three seconds, and from
    /// then on it speaks a newer protocol (health says 41, every hello is refused with the mismatch).</summary>
    static string Outdating()
    {
        var world = new World(null);
        new Thread(world.Run) { IsBackground = true }.Start();
        // Shared by the health and play handlers; only the delayed task below flips it.
        bool newer = false;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.None);
        // Port 0 lets the system pick a free port, read back later from app.Urls.
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
        var app = builder.Build();
        app.UseWebSockets();
        app.MapGet("/health", () => "{\"protocol\":" + (newer ? 41 : 40) + "}");
        app.Map("/play", async (HttpContext context) =>
        {
            using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            // After the cut, each new connection is told of the mismatch and closed without
            // reaching the world.
            if (newer)
            {
                var bye = Encoding.UTF8.GetBytes(Rules.Encode(new ByeMessage { Reason = "protocol mismatch: server speaks v41" }));
                await socket.SendAsync(bye, WebSocketMessageType.Text, true, CancellationToken.None);
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                return;
            }
            // Three seconds after a connection opens, the protocol flips to 41 and this socket is
            // aborted.
            _ = Task.Delay(3000).ContinueWith(_ => { newer = true; socket.Abort(); });
            await world.Serve(socket);
        });
        app.StartAsync().Wait();
        // Turns the http listening address into a ws one with the /play path.
        return app.Urls.First().Replace("http", "ws") + "/play";
    }

    [Fact]
    public void UpdateNoticeInTheWorldLeavesItForTheSignInView()
    {
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            wait 12
            screen
            """, url: Outdating());
        Assert.Contains("[game] signed in", run.Out);
        Assert.Contains("[game] link closed: protocol mismatch: server speaks v41", run.Out);
        // The shown error is shorter than the logged reason, which also carries the server's
        // version.
        Assert.Contains("Label#signin-error \"protocol mismatch\"", run.LastScreen);
        Assert.DoesNotContain("Button#sign-out", run.LastScreen);
        Assert.DoesNotContain("Label#stat-pilot", run.LastScreen);
    }
}
