using Norrerel.Client.Net;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Client;

/// <summary>Clans through the client's own Session in this process: the founding form's fields cannot be typed into
/// from example/Player, so the founding goes to the server as the form sends it.</summary>
public class ClanTests
{
    [Fact]
    public void FoundingSendsTheNewClanState()
    {
        string name = PlayerRun.NewPilot(), tag = name[1..5].ToUpperInvariant();
        var choice = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        var session = new Session(TestServer.GrantedUrl, Rules.HullFor(choice.Race, choice.ShipClass),
            new MemorySessionStore(), () => new NativeWebSocketTransport());
        ClanInfoMessage info = null;
        bool synced = false;
        session.Events.ClanInfo += i => info = i;
        session.Events.World += (tick, ships, hostiles) => synced = true;
        session.Start();
        Assert.True(session.SubmitRegistration(name, "secret-" + name, null, choice));
        void Pump(Func<bool> until) { for (int i = 0; i < 400 && !until(); i++) { session.Update(); Thread.Sleep(25); } }
        Pump(() => synced);

        session.Link.RequestDepot(new DepotActionClanFound { Name = "Clan " + name, Tag = tag });
        Pump(() => info != null);

        Assert.True(info.Member);
        Assert.Equal(tag, info.Mine.Tag);
        Assert.Equal("leader", info.Mine.Role);
        Assert.Contains(info.List, card => card.Tag == tag);
    }
}
