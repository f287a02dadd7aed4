/*
 * Runs depot actions through Rules.ApplyDepot on a DepotContext built by Pilot. It checks what is
 * charged, what is granted and which failure string comes back. Refused actions must leave the
 * wallet untouched, and portal spins are seeded so their outcome repeats.
 */
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class DepotTests
{
    /// <summary>
    /// A level 1 Aitarion pilot with the inventory and loadout that CreateInventory(null) and
    /// CreateLoadout(null) give, outside a sanctuary by default.
    /// </summary>
    private static DepotContext Pilot(double stars, double crystal = 0, double level = 1, bool sheltered = false) => new DepotContext
    {
        Wallet = new Wallet { Stars = stars, Crystal = crystal },
        Inventory = Rules.CreateInventory(null),
        Loadout = Rules.CreateLoadout(null),
        Level = level,
        Race = "aitarion",
        Sheltered = sheltered,
    };

    [Fact]
    public void BuyShipPaysWhenItCanAndRefusesWhenTooPoor()
    {
        // The assassin hull costs exactly 250000 stars. That leaves the rich pilot at 0, and one
        // star less is refused as too-poor.
        var rich = Pilot(250000);
        var bought = Rules.ApplyDepot(rich, new DepotActionBuyShip { Id = "aitarion-assassin" });
        Assert.True(bought.Ok);
        Assert.Equal(250000, bought.Spent);
        Assert.Equal(0, rich.Wallet.Stars);
        Assert.Contains("aitarion-assassin", rich.Inventory.Ships);

        var poor = Pilot(249999);
        var refused = Rules.ApplyDepot(poor, new DepotActionBuyShip { Id = "aitarion-assassin" });
        Assert.False(refused.Ok);
        Assert.Equal("too-poor", refused.Failure);
        Assert.Equal(249999, poor.Wallet.Stars);
        Assert.DoesNotContain("aitarion-assassin", poor.Inventory.Ships);
    }

    /// <summary>
    /// Each row expects the named refusal. already-owned shows the default inventory includes
    /// aitarion-warrior. needs-sanctuary follows from Sheltered being false.
    /// </summary>
    [Theory]
    [InlineData("buy-ship", "no-such-hull", "unknown-item")]
    [InlineData("buy-ship", "aitarion-warrior", "already-owned")]
    [InlineData("buy-ship", "varkon-assassin", "wrong-class")]
    [InlineData("buy-module", "md-esd", "level-too-low")]
    [InlineData("switch-ship", "aitarion-warrior", "needs-sanctuary")]
    [InlineData("switch-ship", "aitarion-tank", "not-owned")]
    public void DepotRefusesWithTheReasonAndChargesNothing(string kind, string id, string failure)
    {
        // A billion stars rules out cost as the reason. The last assert checks no stars were
        // taken.
        var context = Pilot(1e9);
        DepotAction action = kind switch
        {
            "buy-ship" => new DepotActionBuyShip { Id = id },
            "buy-module" => new DepotActionBuyModule { Id = id },
            _ => new DepotActionSwitchShip { Id = id },
        };
        var result = Rules.ApplyDepot(context, action);
        Assert.False(result.Ok);
        Assert.Equal(failure, result.Failure);
        Assert.Equal(1e9, context.Wallet.Stars);
    }

    [Fact]
    public void PortalSpinSpendsCrystalAndHandsOutPiecesOrRounds()
    {
        // 1000 crystal buys exactly ten spins, so each costs 100. Seeding Mulberry32 with 7 makes
        // every spin's result the same on each run.
        var context = Pilot(0, crystal: 1000);
        context.Random = Rules.Mulberry32(7);
        var roundsBefore = Rules.LaserAmmo.Sum(ammo => Rules.LaserRounds(context.Inventory, ammo.Tier));
        var result = Rules.ApplyDepot(context, new DepotActionPortalSpin { Count = 10 });
        Assert.True(result.Ok);
        Assert.Equal(1000, result.Spent);
        Assert.Equal(0, context.Wallet.Crystal);
        Assert.Equal(10, result.Spins.Count);
        Assert.Same(result.Spins[9], result.Spin);
        // Each spin yields either a portal piece or between 10 and 300 laser rounds. The inventory
        // must grow by exactly those pieces and rounds.
        var pieces = result.Spins.Count(spin => spin.Piece != null);
        Assert.Equal(pieces, context.Inventory.PortalPieces.Values.Sum());
        var rounds = result.Spins.Where(spin => spin.Piece == null).Sum(spin => spin.Count);
        Assert.All(result.Spins.Where(spin => spin.Piece == null), spin => Assert.InRange(spin.Count, 10, 300));
        Assert.Equal(roundsBefore + rounds, Rules.LaserAmmo.Sum(ammo => Rules.LaserRounds(context.Inventory, ammo.Tier)));
    }

    /// <summary>
    /// A missing Random, a count of 2, and 999 crystal for ten spins are each refused. The crystal
    /// must stay as it was.
    /// </summary>
    [Theory]
    [InlineData(false, 1, 1000, "no-random")]
    [InlineData(true, 2, 1000, "bad-quantity")]
    [InlineData(true, 10, 999, "not-enough-crystal")]
    public void PortalSpinRefusals(bool random, double count, double crystal, string failure)
    {
        var context = Pilot(0, crystal);
        if (random) context.Random = Rules.Mulberry32(1);
        var result = Rules.ApplyDepot(context, new DepotActionPortalSpin { Count = count });
        Assert.False(result.Ok);
        Assert.Equal(failure, result.Failure);
        Assert.Equal(crystal, context.Wallet.Crystal);
    }
}
