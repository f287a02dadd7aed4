using Norrerel.Client.Net;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests;

/// <summary>The game server stand-in, started in process on a free loopback port, talked to by the client's Session.</summary>
public class GameServerTests
{
    static Session Open(out Func<Func<bool>, bool> pumpUntil, string url = null)
    {
        var pilot = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        var session = new Session(url ?? TestServer.Url, Rules.HullFor(pilot.Race, pilot.ShipClass),
            new MemorySessionStore(), () => new NativeWebSocketTransport());
        session.Start();
        pumpUntil = done =>
        {
            for (int i = 0; i < 1000 && !done(); i++) { session.Update(); Thread.Sleep(5); }
            return done();
        };
        return session;
    }

    [Fact]
    public void RegisteredPilotGetsWelcomeOutfitAndMovingSnapshots()
    {
        var session = Open(out var pumpUntil);
        bool signedIn = false;
        Inventory inventory = null;
        ShipSnapshot own = null;
        session.SignedIn += () => signedIn = true;
        session.Events.Outfit += (inv, loadout, ledger, outcome) => inventory = inv;
        var details = new AccountDetails { FirstName = "Ada", LastName = "Lovelace", BirthDate = "1990-02-03", Email = "ada@example.org", Phone = "555" };
        var choice = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        Assert.True(session.SubmitRegistration("ada" + Guid.NewGuid().ToString("N")[..6], "secret", details, choice));
        Assert.True(pumpUntil(() => signedIn && inventory != null));

        int you = session.Link.Id;
        session.Events.World += (tick, ships, hostiles) => own = ships.FirstOrDefault(s => s.Id == you) ?? own;
        Assert.True(pumpUntil(() => own != null));
        var ship = Rules.CreateShipState(own.X, own.Z, 0);
        Rules.SetMoveTarget(ship, ship.X + 60, ship.Z + 60, session.Link.PlayerBounds);
        session.Link.SyncIntent(ship, null, false, null, null, false);
        double startX = ship.X, startZ = ship.Z;
        Assert.True(pumpUntil(() => own != null && JsNumbers.Hypot(own.X - startX, own.Z - startZ) > 20));
    }

    /// <summary>A granted pilot (level 20, the Aster pieces) signed in on the granted stand-in, with its last outfit,
    /// portal message and field of hostiles kept as they come.</summary>
    sealed class Granted
    {
        public Session Session;
        public Func<Func<bool>, bool> PumpUntil;
        public Inventory Inventory;
        public PortalMessage Portal;
        public IReadOnlyList<HostileSnapshot> Hostiles;
        public ShipSnapshot Own;

        public Granted()
        {
            Session = Open(out PumpUntil, TestServer.GrantedUrl);
            bool signedIn = false;
            Session.SignedIn += () => signedIn = true;
            Session.Events.Outfit += (inv, loadout, ledger, outcome) => Inventory = inv;
            Session.Events.Portal += message => Portal = message;
            var details = new AccountDetails { FirstName = "Ada", LastName = "Lovelace", BirthDate = "1990-02-03", Email = "ada@example.org", Phone = "555" };
            Assert.True(Session.SubmitRegistration("pilot" + Guid.NewGuid().ToString("N")[..6], "secret", details, new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] }));
            Assert.True(PumpUntil(() => signedIn && Inventory != null));
            Session.Events.World += (tick, ships, hostiles) => { Own = ships.FirstOrDefault(s => s.Id == Session.Link.Id) ?? Own; Hostiles = hostiles; };
            Assert.True(PumpUntil(() => Own != null));
        }

        /// <summary>Flies the ship to a point and waits until it is within reach of it.</summary>
        public bool FlyTo(double x, double z, double reach)
        {
            var ship = Rules.CreateShipState(Own.X, Own.Z, 0);
            Session.Link.SyncIntent(ship, null, false, null, null, false);   // a stop first, so the same course is sent again
            Rules.SetMoveTarget(ship, x, z, Session.Link.PlayerBounds);
            Session.Link.SyncIntent(ship, null, false, null, null, false);
            for (int i = 0; i < 12; i++)
                if (PumpUntil(() => JsNumbers.Hypot(Own.X - x, Own.Z - z) <= reach)) return true;
            return false;
        }
    }

    [Fact]
    public void StarPortalRunEntersItsWaveLeavesAndBreaksKeepingTheGate()
    {
        var pilot = new Granted();
        pilot.Session.Link.RequestDepot(new DepotActionPortalOpen { Kind = "aster" });
        Assert.True(pilot.PumpUntil(() => pilot.Inventory.PortalGates.Count == 1));
        var gate = pilot.Inventory.PortalGates[0];

        // Enter: the run's first wave, laid on the field by the shared plan the client lays too.
        Assert.True(pilot.FlyTo(gate.X, gate.Z, 40));
        pilot.Session.Link.RequestPortal("enter");
        Assert.True(pilot.PumpUntil(() => pilot.Portal?.Event == "entered"));
        var run = pilot.Portal.Run;
        Assert.Equal(("aster", Rules.StarPortalWing(Rules.Races[0]), 1.0, 1.0, 3.0, "fight"), (run.Kind, run.Wing, run.Wave, run.FieldWave, run.Lives, run.Phase));
        Assert.True(pilot.PumpUntil(() => pilot.Hostiles?.Count == Rules.PortalField(run).Count));

        // Leave: a life gone, the gate waits at home with the wave.
        pilot.Session.Link.RequestPortal("leave");
        Assert.True(pilot.PumpUntil(() => pilot.Portal.Event == "left"));
        Assert.Null(pilot.Portal.Run);
        Assert.Equal((1.0, 2.0), (pilot.Portal.Gates.Single().Wave, pilot.Portal.Gates.Single().Lives));

        // Back in, then a break: no life lost and the gate kept.
        Assert.True(pilot.FlyTo(gate.X, gate.Z, 40));
        pilot.Session.Link.RequestPortal("enter");
        Assert.True(pilot.PumpUntil(() => pilot.Portal.Event == "resumed"));
        pilot.Session.Link.RequestPortal("break");
        Assert.True(pilot.PumpUntil(() => pilot.Portal.Event == "break"));
        Assert.Equal(("aster", 1.0, 2.0), (pilot.Portal.Gates.Single().Kind, pilot.Portal.Gates.Single().Wave, pilot.Portal.Gates.Single().Lives));
    }

    [Fact]
    public void WrongPasswordIsRefusedWithTheClientsReason()
    {
        var session = Open(out var pumpUntil);
        string closed = null;
        session.Events.Closed += reason => closed = reason;
        Assert.True(session.SubmitPassword("nobody-" + Guid.NewGuid().ToString("N")[..6], "wrong", false));
        Assert.True(pumpUntil(() => closed != null));
        Assert.Equal("wrong username or password", closed);
    }
}
