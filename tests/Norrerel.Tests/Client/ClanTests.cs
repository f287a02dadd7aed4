/*
 * Drives the player process through registration, the depot's clan page and the founding form
 * against the granted server, then checks the last screen for the charged crystal and the new
 * clan's entry.
 */
using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>A granted pilot (level 20, 600.000 crystal) founds a clan from the depot's clan page, as a user would.</summary>
public class ClanTests
{
    [Fact]
    public void FoundingChargesTheCrystalAndShowsTheNewClanOnItsPage()
    {
        // The pilot is "p" plus eight hex digits, so the tag is the next four, uppercased:
        // "p3fa91c07" gives "3FA9".
        string pilot = PlayerRun.NewPilot(), tag = pilot[1..5].ToUpperInvariant();
        var run = PlayerRun.Play(PlayerRun.Register(pilot) + $"""
            click depot-launch
            wait 1
            click Birlik
            wait 2
            click Yeni Birlik Oluştur
            wait 1
            type "3–24 karakter" Clan {pilot}
            type "2–4 harf ya da rakam" {tag}
            click BİRLİĞİ KUR · 5.000 KRİSTAL
            wait 2
            click Birliğim
            wait 1
            screen
            """, url: TestServer.GrantedUrl);
        // 600.000 minus the 5.000 fee, grouped with dots.
        Assert.Contains("Label#stat-crystal \"595.000\"", run.LastScreen);
        Assert.Contains($"Label \"[{tag}] Clan {pilot}\"\n          Label \"Aitarion · 1 üye, 1 çevrimiçi · Lider\"", run.LastScreen);
    }
}
