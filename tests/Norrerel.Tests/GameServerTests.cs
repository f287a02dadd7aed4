/*
 * Runs the client's Session against the test server at TestServer.Url. It checks a fresh
 * registration and a refused password login. Nothing runs unless Update is called, so both tests
 * drive the session through the pumpUntil loop from Open.
 */
using Norrerel.Client.Net;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests;

/// <summary>The game server stand-in, started in process on a free loopback port, talked to by the client's Session.</summary>
public class GameServerTests
{
    static Session Open(out Func<Func<bool>, bool> pumpUntil)
    {
        var pilot = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        var session = new Session(TestServer.Url, Rules.HullFor(pilot.Race, pilot.ShipClass),
            new MemorySessionStore(), () => new NativeWebSocketTransport());
        session.Start();
        // Pumps for at most 1000 rounds of Update plus a 5 ms sleep, which is at least five
        // seconds. It returns done's final value, so a timeout shows as a false assert rather than
        // a hang.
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
        // Six hex characters of a fresh GUID give the name a new suffix on each run.
        Assert.True(session.SubmitRegistration("ada" + Guid.NewGuid().ToString("N")[..6], "secret", details, choice));
        Assert.True(pumpUntil(() => signedIn && inventory != null));

        int you = session.Link.Id;
        // A snapshot without the own ship keeps the last one seen, because of the fallback to own.
        session.Events.World += (tick, ships, hostiles) => own = ships.FirstOrDefault(s => s.Id == you) ?? own;
        Assert.True(pumpUntil(() => own != null));
        var ship = Rules.CreateShipState(own.X, own.Z, 0);
        // The target sits 60 units along both axes, about 84.9 units away. The wait below passes
        // once the server's snapshots show the ship more than 20 units from its start.
        Rules.SetMoveTarget(ship, ship.X + 60, ship.Z + 60, session.Link.PlayerBounds);
        session.Link.SyncIntent(ship, null, false, null, null, false);
        double startX = ship.X, startZ = ship.Z;
        Assert.True(pumpUntil(() => own != null && JsNumbers.Hypot(own.X - startX, own.Z - startZ) > 20));
    }

    [Fact]
    public void WrongPasswordIsRefusedWithTheClientsReason()
    {
        var session = Open(out var pumpUntil);
        string closed = null;
        session.Events.Closed += reason => closed = reason;
        // The closing reason arrives through Events.Closed, so the loop waits on that rather than
        // on a sign-in.
        Assert.True(session.SubmitPassword("nobody-" + Guid.NewGuid().ToString("N")[..6], "wrong", false));
        Assert.True(pumpUntil(() => closed != null));
        Assert.Equal("wrong username or password", closed);
    }
}
