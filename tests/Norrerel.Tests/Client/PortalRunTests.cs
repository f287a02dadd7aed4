using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>A granted pilot's level-gated jobs in flight: the star portal run and a side module.</summary>
public class PortalRunTests
{
    [Fact]
    public void StarPortalRunEntersItsWaveLeavesAndBreaksKeepingTheGate()
    {
        // The Aster gate opens beside the Aitarion base at (1004, 564); the minimap click at (1509, 695) routes the ship there.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            key B
            click Yıldız Portalı
            wait 1
            click AÇ
            wait 1
            click shop-close
            point 1509 695
            wait 12
            key J
            wait 3
            screen
            click Portaldan çık
            click Emin misin? 1 can gider — tekrar bas
            wait 1
            screen
            point 1509 695
            wait 12
            key J
            wait 2
            click Mola ver
            click Evet
            wait 1
            key B
            click Yıldız Portalı
            wait 1
            screen
            """, seconds: 150, url: TestServer.GrantedUrl);
        var screens = run.Out.Split("[HUD]\n");
        Assert.Contains("[world] starportal: 11 creatures", run.Out);
        Assert.Contains("Label \"Dalga 1 / 20\"", screens[^3]);
        Assert.Contains("Label \"Rex korunuyor — kalan 10 yaratık\"", screens[^3]);
        Assert.Contains("Label \"Portaldan çıktın — 1 can gitti, kalan can: 2. Kapın 1. haritada bekliyor.\"", screens[^2]);
        Assert.Contains("Label \"Mola — kapın 1. haritada dalga 1 ile bekliyor.\"", screens[^1]);
        Assert.Contains("Label \"Kaldığın yer: dalga 1 / 20 · kalan can 2\"", screens[^1]);
    }

    [Fact]
    public void SideModuleFiresByItsCatalogueKey()
    {
        // EBR is the catalogue's second module, on key 6; it is the only one owned.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            key B
            click Market
            wait 1
            click 6.000.000 ★ İLE AL
            wait 1
            click shop-close
            key Alpha6
            wait 0.5
            screen
            """, url: TestServer.GrantedUrl);
        Assert.Contains("Label \"Bulkhead\"", run.LastScreen[run.LastScreen.IndexOf("#effects")..]);
        Assert.Contains("Label \"60\"\n      Label \"6\"", run.LastScreen[run.LastScreen.IndexOf("#modulebar")..]);
    }
}
