/*
 * Checks drill setup in Rules: SanitiseDrill cleans a requested rival list into a DrillSpec, and
 * PlanDrill turns it into spawn positions inside a sector. Both tests start from the same
 * sanitised spec, so the counts checked in one hold in the other.
 */
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class DrillTests
{
    /// <summary>
    /// A mix of entries: a count over the cap, an unknown rival, a fractional count with an
    /// excessive level, and a negative count.
    /// </summary>
    private static DrillSpec Sanitised() => Rules.SanitiseDrill(new List<DrillEntry>
    {
        new DrillEntry { Id = "rival-aitarion-tank", Count = 20 },
        new DrillEntry { Id = "no-such-rival", Count = 3 },
        new DrillEntry { Id = "rival-aitarion-warrior", Count = 20.9, Level = 50 },
        new DrillEntry { Id = "rival-aitarion-mage", Count = -2 },
    }, new SanitiseDrillOptions { Seed = 42.7 });

    [Fact]
    public void SanitiseCapsCountsAndLevelsAndDropsUnknownRivals()
    {
        var spec = Sanitised();
        // Counts are capped at 12 and the level at 30. 20.9 becomes 12, so the total is 24. The
        // unknown and negative entries are dropped, and warrior ends up ahead of tank. The seed
        // 42.7 truncates to 42.
        Assert.Equal(new[] { ("rival-aitarion-warrior", 12d, (double?)30), ("rival-aitarion-tank", 12d, null) },
            spec.Entries.Select(entry => (entry.Id, entry.Count, entry.Level)));
        Assert.Equal(24, Rules.DrillCount(spec));
        Assert.Equal(42, spec.Seed);
        Assert.False(spec.Respawn);
    }

    [Fact]
    public void PlanPlacesEveryRivalInsideTheSectorAwayFromGates()
    {
        var sector = Rules.SectorById("aurora");
        var plan = Rules.PlanDrill(Sanitised(), sector);
        Assert.Equal(24, plan.Count);
        Assert.All(plan.Take(12), spawn => Assert.Equal(Rules.RosterIndexOf("rival-aitarion-warrior"), spawn.Kind));
        foreach (var spawn in plan)
        {
            // Every spawn lies at least 90 units inside each edge and at least 144 from every
            // portal. Planning the same spec again gives identical positions.
            Assert.InRange(Math.Abs(spawn.X), 0, sector.Bounds.HalfX - 90);
            Assert.InRange(Math.Abs(spawn.Z), 0, sector.Bounds.HalfZ - 90);
            Assert.All(sector.Portals, portal => Assert.True(Math.Sqrt(Math.Pow(spawn.X - portal.X, 2) + Math.Pow(spawn.Z - portal.Z, 2)) >= 144));
        }
        Assert.Equal(plan.Select(spawn => (spawn.X, spawn.Z)), Rules.PlanDrill(Sanitised(), sector).Select(spawn => (spawn.X, spawn.Z)));
    }
}
