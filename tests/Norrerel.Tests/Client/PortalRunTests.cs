using System.Text.RegularExpressions;
using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>A granted pilot's level-gated jobs in flight: the star portal run and a side module.</summary>
public class PortalRunTests
{
    /// <summary>
    /// Leaving the portal takes two clicks: the first turns the button into the confirmation the
    /// second click hits.
    /// </summary>
    [Fact]
    public void StarPortalRunEntersItsWaveLeavesAndBreaksKeepingTheGate()
    {
        // The Aster gate opens beside the Aitarion base at (1004, 564); the minimap click at (1510, 734) routes the ship there.
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            key B
            wait 1
            click Yıldız Portalı
            wait 1
            click AÇ
            wait 2
            click shop-close
            point 1510 734
            wait 12
            key B
            wait 1
            screen
            key J
            wait 14
            screen
            click shop-close
            click Portaldan çık
            click Emin misin? 1 can gider — tekrar bas
            wait 4
            point 1510 734
            wait 12
            key J
            wait 4
            click Mola ver
            click Evet
            wait 3
            key B
            wait 1
            click Yıldız Portalı
            wait 1
            screen
            click Profil
            wait 1
            screen
            """, seconds: 150, url: TestServer.GrantedUrl);
        // Four screens from the end: [^4] at the gate with the depot open, [^3] inside after J,
        // [^2] the portal page after the break, [^1] the profile with the journal.
        var screens = run.Out.Split("[HUD]\n");
        // At the gate, the depot open: the prompt still shows, and J takes the pilot in.
        Assert.Contains("Label#shop-heading \"Yıldız Portalı\"", screens[^4]);
        Assert.Contains("Label#portal-text \"Aster Kapısı için tıkla ya da J'ye bas\"", screens[^4]);
        Assert.Contains("[world] starportal: 11 creatures", run.Out);
        // Read 14 s after J: the run is still on wave 1 of 20.
        Assert.Contains("Label \"Dalga 1 / 20\"", screens[^3]);
        Assert.Contains("Label \"Rex korunuyor — kalan 10 yaratık\"", screens[^3]);
        // After one exit the portal page keeps the wave and two lives; the break itself costs no
        // life.
        Assert.Contains("Label \"Kaldığın yer: dalga 1 / 20 · kalan can 2\"", screens[^2]);
        // The journal keeps the run's lines: out with a life gone, back in at the wave, then the break.
        string journal = Regex.Match(screens[^1], "VERİ GÜNLÜĞÜ[\\s\\S]*").Value;
        Assert.Contains("Label \"Portaldan çıktın — 1 can gitti, kalan can: 2. Kapın 1. haritada bekliyor.\"", journal);
        Assert.Contains("Label \"Portala geri döndün — dalga 1 yeniden başlıyor.\"", journal);
        Assert.Contains("Label \"Mola — kapın 1. haritada dalga 1 ile bekliyor.\"", journal);
    }

    /// <summary>
    /// Needs the granted server: the module costs 6.000.000 stars, which a new pilot lacks.
    /// </summary>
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
            wait 1
            screen
            """, url: TestServer.GrantedUrl);
        // The server took the press: key 6 cools down from 60 s (its Bulkhead effect lasts only 3 s).
        Assert.Matches("#modulebar\n[\\s\\S]*Label \"(60|5\\d)\"\n      Label \"6\"", run.LastScreen);
    }
}
