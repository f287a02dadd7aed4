using System.Text.RegularExpressions;
using Norrerel.Client.Net;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>Groups and clans as pilots use them: the game in its own process (example/Player), and where a
/// second pilot is needed, the client's own Session in this process.</summary>
public class SocialTests
{
    /// <summary>A second pilot of the first race and class, registered through the client's Session and pumped here.</summary>
    internal static Session Wingman(string name, out Action<int> pump)
    {
        // The first race and class; the game's own pilot is free to differ.
        var choice = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        var session = new Session(TestServer.Url, Rules.HullFor(choice.Race, choice.ShipClass),
            new MemorySessionStore(), () => new NativeWebSocketTransport());
        session.Start();
        // Runs Session.Update every 5 ms for the given milliseconds on this thread; events fire
        // only inside a pump.
        pump = ms => { for (var until = DateTime.UtcNow.AddMilliseconds(ms); DateTime.UtcNow < until; Thread.Sleep(5)) session.Update(); };
        // Registers with no account details, which the session accepts.
        Assert.True(session.SubmitRegistration(name, "secret-" + name, null, choice));
        return session;
    }

    // The HUD's group list: the other members (the own pilot is the panel's title), up to the leave button.
    static string GroupList(string screen) => Regex.Match(screen, "#group-list[\\s\\S]*#group-leave").Value;

    [Fact]
    public async Task InviteReachesThePilotAcceptFormsTheGroupLeaveEndsIt()
    {
        string pilot = PlayerRun.NewPilot(), wing = PlayerRun.NewPilot();
        // The game runs on a pool thread while this thread drives the wingman; every wait loop
        // also ends when the game's run does, so a failed run cannot hang the test.
        var run = Task.Run(() => PlayerRun.Play(PlayerRun.Register(pilot) + """
            wait 8
            screen
            click group-accept
            wait 3
            screen
            click group-leave
            wait 3
            screen
            """));

        var session = Wingman(wing, out var pump);
        GroupView group = null;
        int most = 0;
        // most keeps the largest group seen; group turns null once the group ends.
        session.Events.Group += (g, invite, why) => { group = g; most = Math.Max(most, g?.Members.Count ?? 0); };
        // Until the game's pilot is online, the invite is refused as "not-found": it is sent each second until the
        // group forms. The waits end with the game's run, however slowly it goes.
        for (var next = DateTime.UtcNow; most < 2 && !run.IsCompleted; pump(50))
            if (DateTime.UtcNow > next) { session.Link.RequestGroup(new GroupActionInvite { Name = pilot }); next = DateTime.UtcNow.AddSeconds(1); }
        // Two members: the wingman and the game's pilot.
        Assert.Equal(2, most);
        while (group != null && !run.IsCompleted) pump(50);
        Assert.Null(group);

        var result = await run;
        var screens = result.Out.Split("[HUD]\n");
        Assert.Contains($"Label#group-invite-text \"Grup daveti: {wing}\"", screens[^3]);
        Assert.Contains("Label#group-title \"Grup\"", screens[^2]);
        // The inviter leads: the pilot's list shows the wingman with the leader mark.
        Assert.Contains($"Label \"{wing}\"\n          Label \"★ lider\"", GroupList(screens[^2]));
        Assert.DoesNotContain("#group-list", screens[^1]);
        Assert.DoesNotContain("Exception", result.Log + result.Out);
    }

    [Fact]
    public async Task PilotPickedInTheWorldIsInvitedFromTheAllyPanelAndTheLeaderDisbands()
    {
        string pilot = PlayerRun.NewPilot(), wing = PlayerRun.NewPilot();
        // The camera keeps the own ship at the screen's centre: the wingman parks on it, and the pilot clicks there.
        var run = Task.Run(() => PlayerRun.Play(PlayerRun.Register(pilot) + """
            wait 10
            point 800 450
            wait 1
            screen
            click ally-group
            wait 3
            screen
            click group-disband
            wait 3
            screen
            """));

        var session = Wingman(wing, out var pump);
        int them = -1;
        ShipSnapshot theirs = null;
        GroupView group = null;
        int most = 0;
        // them stays -1 until the pilot shows up in the roster or joins; a later roster without
        // the pilot keeps the old id.
        session.Events.Roster += (self, players) => them = players.FirstOrDefault(p => p.Name == pilot)?.Id ?? them;
        session.Events.Join += p => { if (p.Name == pilot) them = p.Id; };
        // theirs keeps the last snapshot seen of the pilot's ship.
        session.Events.World += (tick, ships, hostiles) => theirs = ships.FirstOrDefault(s => s.Id == them) ?? theirs;
        session.Events.Group += (g, invite, why) =>
        {
            // Any invite is accepted at once: the one the pilot sends from the ally panel.
            if (invite != null) session.Link.RequestGroup(new GroupActionAccept());
            group = g;
            most = Math.Max(most, g?.Members.Count ?? 0);
        };
        while (theirs == null && !run.IsCompleted) pump(50);
        Assert.NotNull(theirs);
        // The move target is the pilot's own position, so the wingman parks under the click at the
        // screen's centre.
        var ship = Rules.CreateShipState(theirs.X, theirs.Z, 0);
        Rules.SetMoveTarget(ship, theirs.X, theirs.Z, session.Link.PlayerBounds);
        session.Link.SyncIntent(ship, null, false, null, null, false);
        while ((most < 2 || group != null) && !run.IsCompleted) pump(50);
        Assert.Equal(2, most);
        Assert.Null(group);

        var result = await run;
        var screens = result.Out.Split("[HUD]\n");
        Assert.Contains($"Label#ally-name \"{wing}\"", screens[^3]);
        Assert.Contains("Button#ally-group \"Grup oluştur\"", screens[^3]);
        Assert.Contains("Label#group-title \"Grup · ★ lider sensin\"", screens[^2]);
        // As leader, the pilot sees a remove button beside each member.
        Assert.Contains($"Label \"{wing}\"\n          Button \"×\"", GroupList(screens[^2]));
        Assert.DoesNotContain("#group-list", screens[^1]);
    }

    [Fact]
    public void NewPilotSeesTheServersClanListAndIsToldFoundingNeedsLevelTwenty()
    {
        var run = PlayerRun.Play(PlayerRun.Register(PlayerRun.NewPilot()) + """
            click depot-launch
            wait 1
            click Birlik
            wait 2
            screen
            click Yeni Birlik Oluştur
            wait 1
            screen
            """);
        var screens = run.Out.Split("[HUD]\n");
        string list = screens[^2], create = screens[^1];
        Assert.Contains("Label#shop-heading \"Birlik\"", list);
        Assert.Contains("Label \"Birlik bulunamadı.\"", list);
        Assert.Contains("Label#shop-notice \"Bir birliğe tıklayınca açıklaması ve başvuru düğmesi sağda açılır.\"", list);
        Assert.Contains("Label \"Birlik kurmak için 20. seviye olmalısın (şu an 1).\"", create);
        Assert.Contains("Button \"BİRLİĞİ KUR · 5.000 KRİSTAL\" [disabled]", create);
        Assert.Contains("Label#shop-notice \"Ad ve kısaltma benzersiz olmalı; kurduğunda birliğin lideri olursun.\"", create);
        Assert.DoesNotContain("input: nothing shown", run.Log);
    }
}
