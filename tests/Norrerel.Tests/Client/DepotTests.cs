using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>The depot as a new pilot uses it: the HUD's launcher, the day's reward from the missions tab, then rounds from the market.</summary>
public class DepotTests
{
    [Fact]
    public void NewPilotClaimsTheDailyRewardAndBuysLaserRounds()
    {
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            click depot-launch
            wait 1
            click Görevler
            click Günlük
            click ÖDÜLÜ AL
            wait 2
            screen
            click Market
            wait 1
            click 1000 AL
            wait 2
            screen
            """);
        // Splitting on the header leaves one piece per printed screen: [^2] is the screen after
        // the claim, [^1] the one after the purchase.
        var screens = run.Out.Split("[HUD]\n");
        Assert.Contains("Label#stat-credits \"20.000\"", screens[^2]);
        Assert.Contains("Button \"YARIN GEL\" [disabled]", screens[^2]);
        Assert.Contains("Label#shop-heading \"Market\"", screens[^1]);
        // The purse falls from 20.000 to 10.000 between the two screens: the 1000 rounds cost
        // 10.000 credits.
        Assert.Contains("Label#stat-credits \"10.000\"", screens[^1]);
        Assert.Contains("Label \"11k\"", screens[^1]);
        // Any line the player logs under "input:" fails the run.
        Assert.DoesNotContain("input:", run.Log);
    }

    [Fact]
    public void GrantedPilotListsIronAtTheBazaarByTypingPriceAndCount()
    {
        // The click on the price's heading takes the focus off the count field, as a click beside it would.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            key B
            wait 1
            click Pazar
            wait 2
            click Sat
            wait 1
            click Demir
            wait 1
            type "Örn. 250" 900
            type "1" 5
            click FİYAT (KRİSTAL)
            wait 1
            click PAZARA KOY
            wait 3
            click İlanlarım
            wait 2
            screen
            """, url: TestServer.GrantedUrl);
        // The listing shows the count and the price exactly as typed into the two fields.
        Assert.Contains("Label \"Demir ×5\"", run.LastScreen);
        Assert.Contains("Label \"900 Kristal\"", run.LastScreen);
        Assert.DoesNotContain("input:", run.Log);
    }
}
