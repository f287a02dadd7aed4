/*
 * Runs the player process on flight scripts and checks ship positions read from its printed
 * screens and auto-pilot log lines: a world click steers the ship and X holds it, the auto-pilot
 * registers, wanders and quits by itself, and an unknown pilot stays on the sign-in view.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace Norrerel.Tests.Client;

public class FlightTests
{
    /// <summary>
    /// Each match's first two groups parse as integers, giving one (X, Z) per match in output
    /// order.
    /// </summary>
    static List<(int X, int Z)> Positions(string text, string pattern) =>
        Regex.Matches(text, pattern).Select(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToList();

    [Fact]
    public void ClickOnTheWorldFliesTheShipTowardItAndXHaltsIt()
    {
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            screen
            point 1590 850
            wait 1.5
            key X
            wait 1.5
            screen
            wait 2
            screen
            """);
        var at = Positions(run.Out, "Label#stat-pos \"(-?\\d+) : (-?\\d+)\"");
        // One position per screen command: before the click, after X, and two seconds later.
        Assert.Equal(3, at.Count);
        // Toward the click, right of the ship and below it; how far it turned by the X depends on when the server took the course.
        Assert.True(at[1].X > at[0].X && at[1].Z < at[0].Z - 10, $"the ship flew toward the click: {at[0]} -> {at[1]}");
        Assert.Equal(at[1], at[2]);   // halted short of the far point
        Assert.DoesNotContain("Exception", run.Log + run.Out);
    }

    [Fact]
    public void AutoPilotRegistersWandersAndQuitsByItself()
    {
        string pilot = PlayerRun.NewPilot();
        var clock = Stopwatch.StartNew();
        var run = PlayerRun.Play("wait 60\n", $"-vsuser {pilot} -vspass secret-{pilot} -vsregister -vswander -vsquit 30");
        // The script waits 60 s, so ending before 55 s shows -vsquit 30 stopped the run, not the
        // script's end or the timeout.
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(55), $"quit by itself after {clock.Elapsed}");
        Assert.Equal(0, run.ExitCode);
        Assert.Contains($"[auto] registering {pilot} as aitarion/warrior", run.Out);
        Assert.Contains("[auto] course to", run.Out);
        Assert.Contains("[auto] quitting", run.Out);
        // Only the whole part of each logged position is captured; at least three distinct ones
        // mean the ship moved.
        var at = Positions(run.Out, "\\[auto\\] t=[\\d.]+ sector=aurora pos=\\((-?\\d+)\\.\\d,(-?\\d+)\\.\\d\\)");
        Assert.True(at.Distinct().Count() >= 3, "the ship flew the box: " + string.Join(" ", at));
    }

    [Fact]
    public void AutoPilotWithAnUnknownPilotStaysOnTheSignInViewWithTheRefusal()
    {
        var run = PlayerRun.Play("wait 10\nscreen\n", "-vsuser nobody-flies -vspass wrong -vswander -vsquit 30");
        Assert.Contains("[game] sign-in refused: wrong username or password", run.Out);
        Assert.Contains("Label#signin-error \"Kullanıcı adı ya da parola yanlış\"", run.Out);
        Assert.DoesNotContain("[auto] course to", run.Out);
        Assert.Contains("[auto] sign-in failed", run.Log);
    }
}
