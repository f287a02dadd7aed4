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

    [Fact]
    public void BonusBoxFlownToIsPickedAndPaidIntoTheHaul()
    {
        // A level 20 pilot (the granted stand-in) flies to the nearest bonus box of its sector; the boxes lie anywhere in it.
        var session = Open(out var pumpUntil, TestServer.GrantedUrl);
        bool signedIn = false;
        session.SignedIn += () => signedIn = true;
        var choice = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        Assert.True(session.SubmitRegistration("bonus" + Guid.NewGuid().ToString("N")[..6], "secret", null, choice));
        Assert.True(pumpUntil(() => signedIn));
        double bonus = Rules.LootKinds.IndexOf("bonus");
        IReadOnlyList<LootSnapshot> loot = null;
        HaulEvent haul = null;
        ShipSnapshot own = null;
        session.Events.Economy += (crates, purse, picked, full) => { loot = crates; if (picked?.Kinds.Contains(bonus) == true) haul = picked; };
        session.Events.World += (tick, ships, hostiles) => own = ships.FirstOrDefault(s => s.Id == session.Link.Id) ?? own;
        Assert.True(pumpUntil(() => own != null && loot != null && loot.Any(c => c.K == bonus)));

        var box = loot.Where(c => c.K == bonus).MinBy(c => JsNumbers.Hypot(c.X - own.X, c.Z - own.Z));
        var ship = Rules.CreateShipState(own.X, own.Z, 0);
        Rules.SetMoveTarget(ship, box.X, box.Z, session.Link.PlayerBounds);
        session.Link.SyncIntent(ship, null, false, null, null, false);
        for (int i = 0; i < 20 && haul == null; i++) pumpUntil(() => haul != null);
        Assert.NotNull(haul);
        Assert.True(haul.Stars > 0 || haul.Items.Single().N > 0, "the box paid stars or laser rounds");
        Assert.DoesNotContain(loot, c => c.Id == box.Id);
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
