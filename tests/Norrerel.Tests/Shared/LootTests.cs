/*
 * Checks the shared loot rules against fixed seeds. The Mulberry32 generator must reproduce a
 * known sequence. Bonus boxes rolled from it must hold either stars or one ammo item within the
 * grade's limits. When a crystal chance is passed, it is drawn before stars and ammo.
 */
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests.Shared;

public class LootTests
{
    [Fact]
    public void Mulberry32MatchesTheReferenceSequence()
    {
        // Seed 1 pins the first two outputs, so any change to the generator's arithmetic fails
        // here.
        var random = Rules.Mulberry32(1);
        Assert.Equal(0.6270739405881613, random());
        Assert.Equal(0.002735721180215478, random());
    }

    [Fact]
    public void BonusBoxRollsStarsOrAmmoWithinTheGrade()
    {
        var random = Rules.Mulberry32(99);
        // The assertions expect a level-2 roll to use the grade at index 1.
        var grade = Rules.BonusGrades[1];
        int stars = 0, ammo = 0;
        for (var roll = 0; roll < 200; roll++)
        {
            var box = Rules.RollBonusBox(2, random);
            Assert.Equal(0, box.Crystal);
            if (box.Items.Count == 0)
            {
                stars++;
                Assert.InRange(box.Stars, grade.StarsMin, grade.StarsMax);
                continue;
            }
            ammo++;
            var item = Assert.Single(box.Items);
            var row = Rules.CrateAmmo.Single(entry => entry.Id == item.Id);
            // An ammo count must fall within the crate row's range scaled by the grade's
            // multiplier and rounded.
            Assert.InRange(item.Count, Math.Round(row.Min * grade.Ammo), Math.Round(row.Max * grade.Ammo));
        }
        Assert.True(stars > 50 && ammo > 50);
    }

    [Theory]
    [InlineData(0.5, 5, 0)]
    [InlineData(0.7, 0, 1)]
    public void BonusBoxCrystalChanceComesBeforeStarsAndAmmo(double draw, double crystal, int items)
    {
        // Dequeue throws once the queue is empty, so the roll must use no more than these four
        // draws.
        var draws = new Queue<double>(new[] { draw, 0.99, 0.1, 0.1 });
        var box = Rules.RollBonusBox(1, () => draws.Dequeue(), crystalChance: 0.6, crystalMax: 5);
        Assert.Equal(crystal, box.Crystal);
        Assert.Equal(0, box.Stars);
        Assert.Equal(items, box.Items.Count);
    }
}
