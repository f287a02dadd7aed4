using System.Text.RegularExpressions;
using Xunit;

namespace Norrerel.Tests.Client;

public class CombatTests
{
    [Fact]
    public void AutoPilotDestroysACreatureAndPicksUpTheCrateItDrops()
    {
        // The mender's hull carries a loot magnet; circling its target, it is in reach of the crate the kill drops.
        string pilot = PlayerRun.NewPilot();
        // Forty-five rounds of "wait 2" give about 90 s of fighting with a screen every 2 s,
        // inside the 150 s limit; B then Profil print the journal the purse check reads.
        string script = string.Concat(Enumerable.Repeat("wait 2\nscreen\n", 45)) + "key B\nclick Profil\nscreen\n";
        var run = PlayerRun.Play(script, $"-vsuser {pilot} -vspass secret-{pilot} -vsregister -vsclass mender -vsfight -vsorbit 40", seconds: 150);
        // Used only in failure messages: the distinct target, XP and label lines, so a failed run
        // shows what the pilot saw.
        string seen = string.Join(" | ", run.Out.Split('\n').Where(l => l.Contains("target-meta") || l.Contains("stat-xp") || l.Contains("Label \"")).Distinct());
        Assert.Contains("[auto] locked creature", run.Out);
        Assert.True(Regex.IsMatch(run.Out, "Label \"[\\w ]+ yok edildi  \\+\\d+ ★\""), "no kill in the killfeed: " + seen);
        // A crate's credits reach the purse unannounced: they show as stars beyond the kills' pay, summed from the journal.
        double Stars(Match m) => double.Parse(m.Groups[1].Value.Replace(".", ""));
        var purse = Regex.Match(run.LastScreen, "Label#stat-credits \"([\\d.]+)\"");
        Assert.True(purse.Success, "no purse shown");
        double paid = Regex.Matches(Regex.Match(run.LastScreen, "VERİ GÜNLÜĞÜ[\\s\\S]*").Value, "yok edildi  \\+([\\d.]+) ★").Sum(Stars);
        // Either the pickup was announced, or the purse holds more than the kills paid, which only
        // a crate's credits explain.
        Assert.True(Regex.IsMatch(run.Out, "Label \"[\\w ]+ toplandı\"") || Stars(purse) > paid, "no haul: " + seen);
        Assert.DoesNotMatch("Label#stat-xp \"0\"", run.LastScreen);
        Assert.DoesNotMatch("Label#stat-credits \"0\"", run.LastScreen);
        Assert.DoesNotContain("Label#hold-count \"0 / 3.000\"", run.LastScreen);
    }

    [Fact]
    public void NewPilotsAbilitiesAndSideModulesAnswerLocked()
    {
        // Abilities open at levels 5/10/15 and side modules are bought at the market: a new pilot is told so.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            key Tab
            key Q
            key Alpha6
            wait 0.5
            screen
            """);
        Assert.Contains("Label \"sv5\"", run.LastScreen);
        Assert.Contains("Label \"Pür Dikkat — 5. seviyede açılır\"", run.LastScreen);
        Assert.Contains("Label \"EBR sende yok — Market'ten alınır\"", run.LastScreen);
        Assert.Contains("Label#stat-level \"1\"", run.LastScreen);
    }
}
