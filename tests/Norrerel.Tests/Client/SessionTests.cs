using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>The session's own choices: settings kept across runs, and signing out.</summary>
public class SessionTests
{
    [Fact]
    public void MuteChosenInSettingsIsKeptForTheNextRun()
    {
        string pilot = PlayerRun.NewPilot(), data = Directory.CreateTempSubdirectory("norrerel-").FullName;
        const string sound = """
            key B
            wait 1
            click Ayarlar
            click Ses
            wait 1

            """;
        var first = PlayerRun.Play(PlayerRun.Register(pilot) + sound + "screen\nclick SESSİZE AL\nwait 1\nscreen\n", data: data);
        Assert.Contains("Button \"SESSİZE AL\"", first.Out.Split("[HUD]\n")[^2]);
        Assert.Contains("Button \"SESİ AÇ\"", first.LastScreen);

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
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            click sign-out
            wait 3
            screen
            """);
        Assert.Contains("[game] signed in", run.Out);
        Assert.Contains("Label#signin-title \"Giriş\"", run.LastScreen);
        Assert.Contains("TextField#signin-username", run.LastScreen);
        Assert.DoesNotContain("register-first-name", run.LastScreen);
        Assert.DoesNotContain("Exception", run.Log + run.Out);
    }
}
