/*
 * Checks the shared combat and movement rules in Rules directly, without a server: damage split,
 * effect stacking and refresh, angle wrapping, and clamping at the sector edge.
 */
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class CombatTests
{
    /// <summary>
    /// Hull 1000 throughout. Row one sends 100 damage: 70 to shield and 30 to hull. With absorb
    /// 0.5, half of that hull share moves to the shield, so the shield loses 85 and the hull 15.
    /// With only 50 shield, the rest reaches the hull. 5000 empties both and destroys.
    /// </summary>
    [Theory]
    [InlineData(500, 100, 0, 430, 970, false)]
    [InlineData(50, 100, 0, 0, 950, false)]
    [InlineData(500, 100, 0.5, 415, 985, false)]
    [InlineData(500, 5000, 0, 0, 0, true)]
    public void DamageDrainsShieldThenHull(double shield, double amount, double absorb, double shieldLeft, double hullLeft, bool destroyed)
    {
        var vitals = new VitalsState { Hull = 1000, Shield = shield, SinceHit = 9 };
        var result = Rules.ApplyDamage(vitals, amount, absorb: absorb);
        // SinceHit starts at 9 and must read 0 after any hit.
        Assert.Equal((shieldLeft, hullLeft, destroyed, 0d), (vitals.Shield, vitals.Hull, result.Destroyed, vitals.SinceHit));
        Assert.Equal((shield - shieldLeft, 1000 - hullLeft), (result.ShieldLost, result.HullLost));
    }

    [Fact]
    public void StackingEffectCapsAtMaxStacksDroppingTheOldest()
    {
        var set = Rules.CreateEffects();
        var def = Rules.EffectById("emberfall");
        // Six applications with magnitudes 1 to 6. Only the newest four stay, so the cap for
        // emberfall is four stacks.
        for (var n = 1; n <= 6; n++) Rules.ApplyEffect(set, def, new ApplyOptions { Magnitude = n });
        Assert.Equal(new double[] { 3, 4, 5, 6 }, set.Active.Select(entry => entry.Magnitude));
    }

    [Fact]
    public void RefreshEffectKeepsOneInstanceWithTheLongerClockAndStrongerHit()
    {
        var set = Rules.CreateEffects();
        var def = Rules.EffectById("snare");
        Rules.ApplyEffect(set, def, new ApplyOptions { Magnitude = 0.3, Duration = 4, Source = 1 });
        Rules.ApplyEffect(set, def, new ApplyOptions { Magnitude = 0.5, Duration = 2, Source = 2 });
        var only = Assert.Single(set.Active);
        // The refresh keeps the longer remaining time (4), the stronger magnitude (0.5) and the
        // latest source (2).
        Assert.Equal((4d, 0.5, 2d), (only.Remaining, only.Magnitude, only.Source));
        Rules.StepEffects(set, 1);
        // Mobility reads 0.5 while a 0.5 snare is active. Three more seconds use up the 4 s clock,
        // so the snare moves to Expired.
        Assert.Equal(0.5, set.Mods.Mobility, 9);
        Rules.StepEffects(set, 3);
        Assert.Empty(set.Active);
        Assert.Equal("snare", Assert.Single(set.Expired));
    }

    [Theory]
    [InlineData(3, -3, 2 * Math.PI - 6)]
    [InlineData(-3, 3, 6 - 2 * Math.PI)]
    [InlineData(0, 1.5 * Math.PI, -0.5 * Math.PI)]
    [InlineData(0.25, 0.75, 0.5)]
    public void AngleDeltaTakesTheShortWayRound(double from, double to, double delta)
    {
        Assert.Equal(delta, Rules.AngleDelta(from, to), 12);
    }

    [Fact]
    public void StepShipStopsAtTheSectorEdge()
    {
        var bounds = new SectorBounds { HalfX = 100, HalfZ = 100 };
        // The ship starts one unit from the edge at half-extent 100 with a target at 500. The step
        // must stop it at exactly 100 while it keeps its target.
        var ship = Rules.CreateShipState(99, 0, Math.PI / 2);
        ship.TargetX = 500;
        ship.HasTarget = true;
        Rules.StepShip(ship, Rules.ShipById("aitarion-warrior"), 0.5, bounds);
        Assert.Equal(100, ship.X);
        Assert.True(ship.HasTarget);
    }
}
