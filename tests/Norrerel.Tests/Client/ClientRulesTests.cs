/*
 * Checks the client's rules inside the test process, with no player process: the server address
 * from the command line or VS_NET, the health reply and farewell reasons, filling and translating
 * texts, counts and decimals, Turkish upper-casing, and a screen point projected onto the flight
 * plane. Tests that change the language, culture or environment restore them in a finally block.
 */
using System.Globalization;
using Norrerel.Client.Core;
using Norrerel.Client.Net;
using Norrerel.Client.UI;
using Norrerel.Client.World;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>Loc, the language and VS_NET are the process's: these run alone.</summary>
[CollectionDefinition(nameof(ClientRulesTests), DisableParallelization = true)]
public class ClientRulesCollection { }

/// <summary>The client-side rules the jobs rest on, in process: where to connect, the server's health,
/// texts and numbers on the screens, and a press on the screen as a point of the flight plane.</summary>
[Collection(nameof(ClientRulesTests))]
public class ClientRulesTests
{
    [Theory]
    [InlineData("-lang|en|-net|ws://h:1/play", "ws://h:1/play", true)]
    [InlineData("--net=ws://h:2/play", "ws://h:2/play", true)]
    [InlineData("-offline|-net|ws://h:3/play", null, true)]
    [InlineData("-lang|en|-net", null, false)]
    public void CommandLineChoosesTheServerOrOfflineAndABareNetDecidesNothing(string args, string url, bool found)
    {
        // A bare -net with no address leaves decided false, while -offline decides with a null
        // address even when -net follows it.
        Assert.Equal(url, ServerAddress.FromArgs(args.Split('|'), out bool decided));
        Assert.Equal(found, decided);
    }

    [Theory]
    [InlineData("ws://10.0.0.9:9000/play", "ws://10.0.0.9:9000/play")]
    [InlineData(null, "ws://localhost:8080/play")]
    public void WithoutACommandLineVsNetElseTheDevelopmentServer(string vsNet, string url)
    {
        // Cleared again in the finally, so the null case checks the fallback to the local
        // development server.
        Environment.SetEnvironmentVariable("VS_NET", vsNet);
        try { Assert.Equal(url, ServerAddress.Resolve()); }
        finally { Environment.SetEnvironmentVariable("VS_NET", null); }
    }

    /// <summary>
    /// ws maps to http and wss to https, the path (trailing slash included) becomes /health, and
    /// text that is not a URL gives null.
    /// </summary>
    [Theory]
    [InlineData("ws://127.0.0.1:8080/play", "http://127.0.0.1:8080/health")]
    [InlineData("wss://norrerel.example/play/", "https://norrerel.example/health")]
    [InlineData("not an address", null)]
    public void HealthIsAskedOnTheSocketsHost(string socket, string health) => Assert.Equal(health, Freshness.HealthUrl(socket));

    /// <summary>
    /// Only a JSON number under protocol on an object counts: a missing key, a string value, an
    /// array or an HTML page all give null.
    /// </summary>
    [Theory]
    [InlineData("{\"protocol\":40,\"release\":40}", 40.0)]
    [InlineData("{\"release\":40}", null)]
    [InlineData("{\"protocol\":\"40\"}", null)]
    [InlineData("[40]", null)]
    [InlineData("<html>bad gateway</html>", null)]
    public void HealthProtocolIsReadOnlyFromANumberOnAnObject(string body, double? protocol) =>
        Assert.Equal(protocol, Freshness.ParseHealthProtocol(body));

    /// <summary>
    /// A version after "v" is returned, a server update gives "release", and any other reason gives
    /// null.
    /// </summary>
    [Theory]
    [InlineData("protocol mismatch: server speaks v41", "41")]
    [InlineData("server updating", "release")]
    [InlineData("wrong username or password", null)]
    public void AFarewellAsksForAnUpdateOnlyWhenItIsAboutVersions(string reason, string version) =>
        Assert.Equal(version, Freshness.MismatchVersion(reason));

    [Theory]
    [InlineData("{{name}} · {{count}} kristal", "Ada · 2.5 kristal")]
    [InlineData("{{name}} · {{level}}. seviye", "Ada · {{level}}. seviye")]
    [InlineData("{{name}} · {{count", "Ada · {{count")]
    public void TemplatesAreFilledByNameLeavingWhatHasNoValue(string template, string shown)
    {
        var culture = CultureInfo.CurrentCulture;
        // Under tr-TR a culture-formatted 2.5 would read "2,5", so the expected "2.5" shows values
        // are written culture-invariantly.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("tr-TR");
        try { Assert.Equal(shown, Loc.F("test.template", template, ("name", "Ada"), ("count", 2.5))); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    // The game in English, its table holding what these tests ask of it.
    static void InEnglish(Action check)
    {
        // Writes an English table holding only the keys these tests use, then the language is
        // switched to it.
        string file = Path.Combine(Application.dataPath, "Resources", "Locales", "en.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, """
            {"server": {"Başvurun gönderildi.": "Your application was sent.", "{{name}} gruba katıldı": "{{name}} joined the group"},
             "clan": {"needLevel": "You need level {{need}} to found a clan (now {{have}})."}}
            """);
        try { Loc.Set("en"); check(); }
        finally { Loc.Set(Loc.Source); }
    }

    /// <summary>
    /// The second case matches the {{name}} template and carries the name across; text in neither
    /// table stays Turkish.
    /// </summary>
    [Theory]
    [InlineData("Başvurun gönderildi.", "Your application was sent.")]
    [InlineData("Ayşe Kaya (L12) gruba katıldı", "Ayşe Kaya (L12) joined the group")]
    [InlineData("Sunucu yeniden başlıyor", "Sunucu yeniden başlıyor")]
    public void ServerTurkishIsTranslatedWholeOrByItsTemplate(string turkish, string english) =>
        InEnglish(() => Assert.Equal(english, Loc.Server(turkish)));

    [Fact]
    public void ClientTextsFillTheChosenLanguagesTemplateOrKeepTheTurkish() => InEnglish(() =>
    {
        Assert.Equal("You need level 20 to found a clan (now 1).", Strings.Clan.NeedLevel("20", "1"));
        // A refusal with no English entry keeps its Turkish text.
        Assert.Equal("Birlik dolu.", Strings.Clan.Refusal("clan-full"));
    });

    /// <summary>
    /// 1234567.4 rounds to 1234567 grouped with dots, 2.5 rounds up to 3, and -3 is clamped to 0.
    /// </summary>
    [Theory]
    [InlineData(1234567.4, "1.234.567")]
    [InlineData(2.5, "3")]
    [InlineData(-3.0, "0")]
    public void CountsAreWholeGroupedTheTurkishWayAndNeverNegative(double value, string shown) => Assert.Equal(shown, value.Count());

    /// <summary>
    /// 0.125 is exact in binary, so "0.13" shows halves round away from zero rather than to even;
    /// 7.0 keeps its trailing zero.
    /// </summary>
    [Theory]
    [InlineData(0.125, 2, "0.13")]
    [InlineData(7.0, 1, "7.0")]
    public void FixedKeepsItsDecimalsRoundingHalfAway(double value, int digits, string shown) => Assert.Equal(shown, value.Fixed(digits));

    /// <summary>
    /// With vs-upper, i becomes İ and ı becomes I; another class leaves the text as set.
    /// </summary>
    [Theory]
    [InlineData("vs-upper", "birlik ılık", "BİRLİK ILIK")]
    [InlineData("shop__status", "birlik", "birlik")]
    public void UpperLabelsUpperCaseByTurkishRules(string className, string text, string shown)
    {
        var label = new Label();
        label.AddToClassList(className);
        UiText.Set(label, text);
        Assert.Equal(shown, label.text);
    }

    [Theory]
    [InlineData(50f, true)]
    [InlineData(10f, false)]
    public void APressOnTheScreenIsThePointOfTheFlightPlaneUnderIt(float pitch, bool meets)
    {
        var cam = new GameObject("camera").AddComponent<Camera>();
        cam.transform.position = new Vector3(100f, 300f, -200f);
        cam.transform.rotation = Quaternion.Euler(pitch, 20f, 0f);
        // The ship at protocol (160, 80) seen on the screen, or the top edge of a camera looking over the horizon.
        Vector3 seen = meets ? cam.WorldToScreenPoint(WorldSpace.ToUnity(160f, 80f)) : new Vector3(Screen.width / 2f, Screen.height - 1f);
        // Rounding to one decimal absorbs float error from the world-to-screen-and-back round
        // trip.
        Assert.Equal(meets, PointerNav.Project(cam, seen, out float x, out float z));
        if (meets) Assert.Equal((160f, 80f), (MathF.Round(x, 1), MathF.Round(z, 1)));
        UnityEngine.Object.DestroyImmediate(cam.gameObject);
    }
}
