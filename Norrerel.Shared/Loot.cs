/*
 * Data shapes for dropped loot, crate ammo entries and bonus-box rules, plus fixed cargo tables.
 * LootState is a drop in the world with position, contents, age, grade, an owner and a wing list,
 * matching LootClaim's owner and wing. CargoTables.CargoByTier lists, for each of nine tiers,
 * weighted outcomes that are either a star payout or a rocket bundle.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    public sealed class LootConfig
    {
        public string Label = "";
        public string Model = "";
        public double ModelScale;
        public double Credits;
        public double Repair;
        public double Charge;
        public double Weight;
    }

    public sealed class LootItem
    {
        public string Id = "";
        public double Count;
        /// <summary>
        /// Returns a separate LootItem, so changing the copy's Count leaves the original alone.
        /// </summary>
        public LootItem Clone() => new LootItem { Id = Id, Count = Count };
    }

    public sealed class CrateAmmoEntry
    {
        public string Id = "";
        public double Weight;
        public double Min;
        public double Max;
    }

    public sealed class LootContents
    {
        public double Credits;
        public List<LootItem> Items = new List<LootItem>();
    }

    public sealed class LootClaim
    {
        public double Owner;
        public List<double> Wing = new List<double>();
    }

    public sealed class LootState
    {
        public double X;
        public double Z;
        public string Kind = "cargo";
        public double Credits;
        public List<LootItem> Items = new List<LootItem>();
        public List<MaterialStack> Materials = new List<MaterialStack>();
        public double Age;
        public bool Alive;
        public double Owner;
        public List<double> Wing = new List<double>();
        public double Follow;
        public double Grade;
    }

    sealed class WeightedLoot
    {
        public double Weight;
        public double? Stars;
        public LootItem? Item;
    }

    static class CargoTables
    {
        /// <summary>
        /// Helpers for table entries; each entry sets either Stars or a rocket Item, never both.
        /// </summary>
        static WeightedLoot Money(double weight, double stars) => new WeightedLoot { Weight = weight, Stars = stars };
        static WeightedLoot Rockets(double weight, double count) => new WeightedLoot { Weight = weight, Item = new LootItem { Id = "rocket", Count = count } };

        /// <summary>
        /// Indexed from 0. From the first tier to the last, rocket weight rises from 15 to 32,
        /// rocket count from 2 to 10, and star amount from 0.5 to 1.2.
        /// </summary>
        public static readonly List<List<WeightedLoot>> CargoByTier = new List<List<WeightedLoot>>
        {
            new List<WeightedLoot> { Money(70, 0.5), Rockets(15, 2) },
            new List<WeightedLoot> { Money(62, 0.7), Rockets(18, 3) },
            new List<WeightedLoot> { Money(56, 0.8), Rockets(20, 4) },
            new List<WeightedLoot> { Money(60, 0.9), Rockets(22, 5) },
            new List<WeightedLoot> { Money(58, 1), Rockets(24, 6) },
            new List<WeightedLoot> { Money(56, 1.05), Rockets(26, 7) },
            new List<WeightedLoot> { Money(54, 1.1), Rockets(28, 8) },
            new List<WeightedLoot> { Money(52, 1.15), Rockets(30, 9) },
            new List<WeightedLoot> { Money(50, 1.2), Rockets(32, 10) },
        };
    }

    public sealed class BonusGrade
    {
        public double StarsMin, StarsMax;
        public double Ammo;
    }

    public sealed class BonusBoxRule
    {
        public double Count;
        public double Grade;
        public double CrystalChance;
        /// <summary>
        /// Defaults to 1 when not set.
        /// </summary>
        public double CrystalMax = 1;
    }

    public sealed class BonusContents
    {
        public double Stars;
        public double Crystal;
        public List<LootItem> Items = new List<LootItem>();
    }
}
