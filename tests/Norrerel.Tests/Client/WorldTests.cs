using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>The drill, the galaxy map, gates and the star portal, as a pilot reaches them.</summary>
public class WorldTests
{
    [Fact]
    public void DrillInTheProvingGroundStartsShowsItsTallyAndStops()
    {
        // A click on the minimap at the Proving Ground gate (-1770, 0) routes the ship there; J jumps.
        // In the drill view, the click at (800, 650) is the first rival's count +.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            point 1288 779
            wait 60
            key J
            wait 5
            key T
            wait 1
            point 800 650
            click drill-start
            wait 4
            screen
            click drill-clear
            wait 3
            screen
            """, seconds: 150);
        // The sector line shows the 60 s flight reached the gate and J jumped.
        Assert.Contains("[game] sector proving (Proving Ground) — Jump", run.Out);
        // [^2] is the drill after the start, [^1] the field after clearing.
        var screens = run.Out.Split("[HUD]\n");
        Assert.Contains("Label#drill-notice \"Talim başladı: 1 rakip\"", screens[^2]);
        Assert.Contains("Label#drill-hud-standing \"1 / 1\"", screens[^2]);
        Assert.Contains("Label#sector-name \"Proving Ground\"", screens[^1]);
        Assert.Contains("Label#drill-notice \"Saha boşaltıldı\"", screens[^1]);
        Assert.DoesNotContain("#drill-hud", screens[^1]);
    }

    [Fact]
    public void GalaxyMapShowsTheSectorsAndTheAdmiralWarps()
    {
        // The fixed name "admiral" is the one whose warp this test checks; the other tests
        // register fresh names.
        var run = PlayerRun.Play(PlayerRun.Register("admiral") + """
            key M
            wait 1
            screen
            click galaxy-close
            click map-warp
            click A-2
            wait 4
            screen
            """);
        var screens = run.Out.Split("[HUD]\n");
        // The map lists 21 sectors and marks the pilot's own.
        Assert.Contains("Label#galaxy-subtitle \"21 sektör keşfedildi\"", screens[^2]);
        Assert.Contains("Label \"● BURADASIN\"", screens[^2]);
        Assert.Contains("Label \"E-3\"", screens[^2]);
        // A level 1 pilot: links into another race's belt read as shut, not as a level already reached.
        Assert.DoesNotContain("Label \"Seviye 1\"", screens[^2]);
        Assert.DoesNotContain("#galaxy-panel", screens[^1]);
        Assert.Contains("Label#sector-name \"A-2\"", screens[^1]);
    }

    [Fact]
    public void PilotFliesToAGateJumpsAndSeesTheStarPortalPage()
    {
        // An Elexis pilot's nearest gate (E-2) is open to level 1; AutoPilot flies there.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()).Replace("click character-begin", "click Elexis\nclick character-begin") + """
            wait 42
            key J
            wait 5
            key B
            click Yıldız Portalı
            wait 1
            screen
            """, "-vsgate");
        // -vsgate sends the auto pilot to the nearest gate; the 42 s wait covers the flight.
        Assert.Contains("[game] sector elexis-2 (E-2) — Jump", run.Out);
        Assert.Contains("Label#sector-name \"E-2\"", run.LastScreen);
        Assert.Contains("Label \"Çevirmek için en az 15. seviye\"", run.LastScreen);
        // Whatever the price, its button stays disabled below the level.
        Assert.Contains("Kristal\" [disabled]", run.LastScreen);
    }

    [Fact]
    public void GateAboveThePilotsLevelRefusesTheJump()
    {
        // An Aitarion pilot's nearest gate leads to A-3, which asks for level 2.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            wait 46
            key J
            screen
            """, "-vsgate");
        // Read straight after J, with no wait: the refusal shows on the gate prompt and in the
        // feed, and the pilot stays in A-1.
        Assert.Contains("Label#portal-text \"A-3 — seviye 2 gerekli\"", run.LastScreen);
        Assert.Matches("#killfeed\n[\\s\\S]*Label \"Seviye 2 gerekli\"", run.LastScreen);   // read in the frame after the key: a feed line lasts 3 s
        Assert.Contains("Label#sector-name \"A-1\"", run.LastScreen);
    }
}
