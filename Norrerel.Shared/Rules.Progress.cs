using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrerel.Shared;

public static partial class Rules
{
    #region Levels, ranks and module ladders

    private static QuestDef Quest(string id, string title, double minLevel, double stars, double xp, QuestGoal[] goals)
    {
        return new QuestDef { Id = id, Title = title, MinLevel = minLevel, Stars = stars, Xp = xp, Goals = goals.ToList() };
    }

    /// <summary>Where a pilot's xp stands on the level line (LevelTable).</summary>
    public static LevelProgress ProgressFor(double xp)
    {
        // Level is index + 1, so the first table entry is level 1. With a table of 0, 100, 250, xp
        // 150 gives level 2, Into 50, Span 150 and Fraction 1/3.
        var table = LevelTable.LevelXp;
        var index = 0;
        while (index + 1 < table.Length && xp >= table[index + 1])
        {
            index++;
        }
        // Span is 0 on the top level, where there is no next threshold, and Fraction then reads 1.
        // Xp below the first entry gives a negative Into, but Fraction is clamped to 0.
        var span = index + 1 < table.Length ? table[index + 1] - table[index] : 0;
        return new LevelProgress
        {
            Level = index + 1, Into = xp - table[index], Span = span,
            Fraction = span > 0 ? Math.Max(0, Math.Min(1, (xp - table[index]) / span)) : 1,
        };
    }

    /// <summary>Xp a module needs to reach a level: the pilot level line, capped at the module's top level.</summary>
    public static double ModuleXpForLevel(double level, double maxLevel)
    {
        // Level is floored and held between 1 and the smaller of maxLevel and the table length, so
        // every level past the cap costs the cap's xp. Level 3.7 with maxLevel 10 reads
        // LevelXp[2].
        var whole = Math.Max(1, Math.Min(Math.Min(maxLevel, LevelTable.LevelXp.Length), Math.Floor(level)));
        return LevelTable.LevelXp[(int)whole - 1];
    }

    public static double ModuleLevelForXp(double xp, double maxLevel)
    {
        var level = 1.0;
        // Climbs from 1 while the next level's xp is met. A maxLevel of 1 or less leaves the
        // result at 1.
        while (level < maxLevel && xp >= ModuleXpForLevel(level + 1, maxLevel))
        {
            level++;
        }
        return level;
    }

    /// <summary>The rank a pilot's rank points reach on the Ranks line.</summary>
    public static double PilotRank(double points)
    {
        var whole = RankMath.Whole(points);
        // Ranks are 0-based, unlike the 1-based levels of ProgressFor: points below Ranks[1] are
        // rank 0.
        var rank = 0;
        while (rank + 1 < Ranks.Count && whole >= Ranks[rank + 1].Points)
        {
            rank++;
        }
        return rank;
    }

    public static PilotProgress PilotProgress(double points)
    {
        var whole = RankMath.Whole(points);
        var rank = (int)PilotRank(whole);
        var from = Ranks[rank].Points;
        // Span is 0 at MaxPilotRank and Fraction reads 1. Ranks[rank + 1] is read only below
        // MaxPilotRank, so MaxPilotRank must not exceed the last index of Ranks.
        var span = rank < MaxPilotRank ? Ranks[rank + 1].Points - from : 0;
        return new PilotProgress
        {
            Rank = rank, Points = whole, Into = whole - from, Span = span,
            Fraction = span > 0 ? Math.Max(0, Math.Min(1, (whole - from) / span)) : 1,
        };
    }

    /// <summary>The damage factor a rank gives: PowerPerRank per rank, +10% at the top.</summary>
    public static double PilotPower(double rank)
    {
        // Rank 3 gives 1 + 3 × PowerPerRank, after ClampRank.
        return 1 + PowerPerRank * RankMath.ClampRank(rank);
    }

    /// <summary>A hull's hull or shield pool at a pilot level: +5% of the base per level past the first.</summary>
    public static double VitalsAtLevel(double pool, double level)
    {
        // Level 5 on a pool of 1000 gives 1000 × 1.2 = 1200.
        return pool * (1 + 0.05 * (LevelMath.ClampLevel(level) - 1));
    }

    /// <summary>A piloted hull's rocket reach from its gun range.</summary>
    public static double RocketRangeFor(double weaponRange)
    {
        // A gun range of 120 gives a rocket reach of 144.
        return weaponRange * 1.2;
    }

    /// <summary>What a hull flies with: the laser (ship tier, laser module, rank), a shot of the
    /// laser in use, rockets, and the pools the fitted always-on modules widen.</summary>
    public static LoadoutStats LoadoutStats(Inventory inventory, Loadout loadout, PilotStanding standing)
    {
        // An unknown ship id flies with the starter ship's stats.
        var ship = FindShip(loadout.ShipId) ?? StarterShip();
        var xp = standing.MainXp ?? NumberDefaults.NoXp;
        var mastered = MainMastered(xp, ship.ShipClass);
        double hullShare = 0, shieldShare = 0;
        foreach (var (id, level) in standing.MainFitted ?? NumberDefaults.NoXp)
        {
            var def = MainModuleById(id);
            // Only always-on modules without a weapon widen the pools. Unknown module ids are
            // skipped.
            if (def == null || def.Trigger != "always" || def.Weapon != null)
            {
                continue;
            }
            hullShare += MainValue(def, "hull", level, mastered);
            shieldShare += MainValue(def, "shield", level, mastered);
        }
        var power = PilotPower(standing.PilotRank ?? 0);
        // The laser is rounded here, and ShotDamage multiplies this rounded value, not the raw
        // product.
        var laser = JsNumbers.Round(ship.Laser * TierDamage(standing.ShipTier ?? 0) * WeaponMultiplier(xp, LaserModule) * power);
        // Falls back to the ammo of the loadout's laser tier. If neither yields ammo, the shot
        // multiplier is 1.
        var ammo = LaserInUse(inventory, loadout, MainLevel(xp, LaserModule)) ?? LaserAmmoByTier(loadout.LaserTier);
        var pilotLevel = standing.Level ?? 1;
        // Each pool factor is floored at 0.5, so negative module shares can at most halve a pool:
        // a share of −0.7 still gives 0.5.
        return new LoadoutStats
        {
            LaserDamage = laser,
            ShotDamage = JsNumbers.Round(laser * (ammo?.Multiplier ?? 1)),
            RocketDamage = JsNumbers.Round(Rocket.Damage * WeaponMultiplier(xp, RocketModule) * power),
            MaxHull = JsNumbers.Round(VitalsAtLevel(ship.Vitals.MaxHull, pilotLevel) * Math.Max(0.5, 1 + hullShare)),
            MaxShield = JsNumbers.Round(VitalsAtLevel(ship.Vitals.MaxShield, pilotLevel) * Math.Max(0.5, 1 + shieldShare)),
            MaxSpeed = ship.MaxSpeed,
            LootMagnet = ship.LootMagnet,
            PayoutBonus = NumberDefaults.OrOne(ship.PayoutBonus),
        };
    }

    public static double EnemyMaxHull(EnemyConfig config)
    {
        return config.MaxHealth;
    }

    /// <summary>Creatures carry no shield; a piloted hull carries its kit's.</summary>
    public static double EnemyMaxShield(EnemyConfig config)
    {
        return config.Pilot?.MaxShield ?? 0;
    }

    #endregion

    #region Abilities

    /// <summary>The three abilities each class unlocks (at AbilityUnlockLevels).</summary>
    public static Dictionary<string, List<string>> ClassAbilities = new Dictionary<string, List<string>>
    {
        ["warrior"] = new List<string> { "purfocus", "bravado", "dominion" },
        ["assassin"] = new List<string> { "shadowcloak", "shadowstep", "execute" },
        ["tank"] = new List<string> { "provoke", "quake", "bastion" },
        ["mender"] = new List<string> { "hulltransfer", "shieldtransfer", "lifering" },
        ["mage"] = new List<string> { "multiember", "deathgrip", "elementpower" },
    };

    public static List<string> AbilitiesForClass(string shipClass)
    {
        // Returns a copy, so callers can change the list without touching ClassAbilities. An
        // unknown class gets an empty list.
        return ClassAbilities.TryGetValue(shipClass, out var abilities) ? abilities.ToList() : new List<string>();
    }

    public static AbilityDef? AbilityById(string id)
    {
        return Abilities.FirstOrDefault(ability => ability.Id == id);
    }

    /// <summary>The level an ability slot opens at; 0 past the last slot.</summary>
    public static double AbilityUnlockLevel(int slot)
    {
        return slot >= 0 && slot < AbilityUnlockLevels.Count ? AbilityUnlockLevels[slot] : 0;
    }

    #endregion

    #region Groups

    /// <summary>Pilots in a group; a pilot with none flies as one.</summary>
    public static double GroupSize(GroupView? group)
    {
        // An empty member list also counts as 1.
        return group == null ? 1 : Math.Max(1, group.Members.Count);
    }

    /// <summary>Whether a gate lets a group of this size through (GroupGates: the least group a
    /// sector asks for; sectors not listed are open to anyone).</summary>
    public static bool GroupGateOpen(string sectorId, double members)
    {
        return !GroupGates.TryGetValue(sectorId, out var need) || members >= need;
    }

    #endregion

    #region Combat record

    public static LedgerTotals LedgerTotals(CombatLedger ledger)
    {
        // Missing ledger columns count as 0. Deaths adds deaths to creatures, deaths to pilots and
        // Other.
        var deaths = ledger.Deaths ?? new CombatLedgerDeaths();
        return new LedgerTotals
        {
            CreatureKills = JsonHelpers.Sum(ledger.Creatures ?? new Dictionary<string, double>()),
            PilotKills = JsonHelpers.Sum(ledger.Pilots ?? new Dictionary<string, double>()),
            Deaths = JsonHelpers.Sum(deaths.Creatures ?? new Dictionary<string, double>())
                + JsonHelpers.Sum(deaths.Pilots ?? new Dictionary<string, double>()) + deaths.Other,
        };
    }

    /// <summary>A ledger column, most first (stable on ties).</summary>
    public static List<(string Key, double Count)> LedgerRanked(Dictionary<string, double> counts)
    {
        return counts.Select(entry => (entry.Key, Count: entry.Value)).OrderByDescending(entry => entry.Count).ToList();
    }

    /// <summary>A creature's display name from a roster row id or a "variant-species" key.</summary>
    public static string CreatureLabel(string key)
    {
        // A roster row id wins over a plain species key, which wins over a variant-species split.
        var row = EnemyRoster.FirstOrDefault(config => config.Id == key);
        if (row != null)
        {
            return row.Label;
        }
        if (CreatureNames.ContainsKey(key))
        {
            return CreatureDisplayName(key, "");
        }
        // Splits at the first dash, so "a-b" reads as variant "a" and species "b" only when both
        // are known. Any other key is returned unchanged.
        var dash = key.IndexOf('-');
        return dash > 0 && IsCreatureVariant(key.Substring(0, dash)) && CreatureNames.ContainsKey(key.Substring(dash + 1))
            ? CreatureDisplayName(key.Substring(dash + 1), key.Substring(0, dash))
            : key;
    }

    #endregion
}
