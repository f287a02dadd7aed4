/*
 * Sets a move target and runs the movement step at the fixed tick rate until the target clears. It
 * then checks that the ship stopped within its hull's arrival radius.
 */
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class MovementTests
{
    [Fact]
    public void StepShipFliesToTheTargetAndStops()
    {
        var ship = Rules.CreateShipState(0, 0, 0);
        var hull = Rules.ShipById(HullCatalog.DefaultHulls[0].Id);
        var bounds = Rules.PlayerBoundsOf(Rules.BoundsFor("aurora"));
        Rules.SetMoveTarget(ship, 120, 80, bounds);
        // The 400-tick cap ends the loop if the ship never arrives.
        for (int tick = 0; tick < 400 && ship.HasTarget; tick++)
        {
            Rules.StepShip(ship, hull, Rules.TickMs / 1000.0, bounds);
        }
        Assert.False(ship.HasTarget);
        Assert.Equal(0, ship.Vel);
        Assert.True(JsNumbers.Hypot(ship.X - 120, ship.Z - 80) <= hull.ArriveRadius + 1e-9);
    }
}
