/*
 * Drives the game client through scripted runs and checks sign-in, remembered sign-in and refused
 * registration. Each test builds a script of wait, type, click, key and screen commands, runs it
 * through PlayerRun.Play, and asserts on the printed output and the screen dumps.
 */
using Xunit;

namespace Norrerel.Tests.Client;

public class SignInTests
{
    [Fact]
    public void RegisteredPilotChoosesACharacterThenSignsInAgainByPassword()
    {
        string pilot = PlayerRun.NewPilot();
        // The trailing screen command makes LastScreen the view reached after registering, which
        // is where the pilot and sector labels are checked.
        var first = PlayerRun.Play(PlayerRun.Register(pilot) + "screen\n");
        Assert.Contains("[game] signed in", first.Out);
        Assert.Contains($"Label#stat-pilot \"{pilot}\"", first.LastScreen);
        Assert.Contains("Label#sector-name \"A-1\"", first.LastScreen);
        Assert.DoesNotContain("Exception", first.Log + first.Out);

        // The second and third runs share this fresh directory, so whatever the remember toggle
        // saves in the second run is there when the third run starts.
        string data = Directory.CreateTempSubdirectory("norrerel-").FullName;
        var again = PlayerRun.Play($"""
            wait 6
            screen
            type signin-username {pilot}
            type signin-password secret-{pilot}
            click signin-remember
            click signin-submit
            wait 5
            screen
            """, data: data);
        Assert.Contains("TextField#signin-username", again.Out);
        Assert.Contains($"Label#stat-pilot \"{pilot}\"", again.LastScreen);

        // Remembered: the next start fills in the name and ticks the box, but no password is kept on disk.
        var third = PlayerRun.Play("wait 6\nscreen\n", data: data);
        Assert.Contains($"TextField#signin-username \"{pilot}\"", third.LastScreen);
        Assert.Contains("Toggle#signin-remember \"[x]", third.LastScreen);
        // Reads every file under the data directory, subfolders included, and checks that the
        // password text appears in none of them.
        Assert.DoesNotContain($"secret-{pilot}", string.Concat(Directory.GetFiles(data, "*", SearchOption.AllDirectories).Select(File.ReadAllText)));
    }

    [Fact]
    public void WrongPasswordShowsTheRefusalOnTheSignInView()
    {
        var run = PlayerRun.Play("""
            wait 6
            type signin-username nobody-here
            type signin-password wrong
            click signin-submit
            wait 3
            screen
            """);
        Assert.Contains("Label#signin-error \"Kullanıcı adı ya da parola yanlış\"", run.LastScreen);
        Assert.DoesNotContain("[game] signed in", run.Out);
    }

    [Fact]
    public void TakenPilotNameIsRefusedOnTheRegistrationPageAndEscapeStepsBack()
    {
        string taken = PlayerRun.NewPilot();
        // Wingman is given the name first so that the registration below finds it taken.
        SocialTests.Wingman(taken, out var pump);
        pump(3000);
        var run = PlayerRun.Play(PlayerRun.Register(taken) + """
            screen
            key Escape
            wait 1
            screen
            """);
        // screens[^2] is the dump taken after the refused registration and screens[^1] the one
        // after Escape, which shows the earlier page still holding the first name.
        var screens = run.Out.Split("[HUD]\n");
        Assert.Contains("Label#register-error \"Bu pilot adı alınmış — başka bir ad seç\"", screens[^2]);
        Assert.Contains($"TextField#register-pilot-name \"{taken}\"", screens[^2]);
        Assert.Contains("TextField#register-first-name \"Test\"", screens[^1]);
        Assert.DoesNotContain("[game] signed in", run.Out);
    }
}
