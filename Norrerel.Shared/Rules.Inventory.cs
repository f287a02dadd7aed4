using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Norrerel.Shared;

public static partial class Rules
{
    #region Inventory, loadout and ammunition

    /// <summary>A pilot's inventory read leniently from a save (null: a fresh pilot with the
    /// starter hull and the first laser's opening stock).</summary>
    public static Inventory CreateInventory(JsonElement? saved)
    {
        // default(JsonElement) has ValueKind Undefined. The readers below take it in place of a
        // missing save.
        var raw = saved ?? default;
        var inventory = new Inventory
        {
            Rockets = JsonReaders.ReadRockets(JsonReaders.Get(raw, "rockets")),
            Ammo = JsonReaders.ReadLaserAmmo(JsonReaders.Get(raw, "ammo")),
            SideModules = JsonReaders.ReadSideModules(raw),
            MainPieces = JsonReaders.ReadMainPieces(JsonReaders.Get(raw, "mainPieces")),
            MainSeeded = JsonReaders.ReadMainSeeded(JsonReaders.Get(raw, "mainSeeded")),
            HelperUntil = JsonReaders.ToWhole(JsonReaders.Get(raw, "helperUntil")),
        };
        var ships = JsonReaders.Get(raw, "ships");
        if (ships.ValueKind == JsonValueKind.Array)
        {
            foreach (var id in ships.EnumerateArray())
            {
                // Ids the catalog no longer knows are dropped, and a repeated id is kept once,
                // stored as the catalog's own id.
                var ship = FindShip(id);
                if (ship != null && !inventory.Ships.Contains(ship.Id))
                {
                    inventory.Ships.Add(ship.Id);
                }
            }
        }
        // A save with no recognised hull still gets the starter, so a pilot always owns at least
        // one ship.
        if (inventory.Ships.Count == 0)
        {
            inventory.Ships.Add(StarterShip().Id);
        }
        inventory.Hold = JsonHelpers.ReadCounts(JsonReaders.Get(raw, "hold"));
        inventory.Depot = JsonHelpers.ReadCounts(JsonReaders.Get(raw, "depot"));
        inventory.QuestsActive = JsonReaders.ReadQuestIds(JsonReaders.Get(raw, "questsActive"));
        inventory.QuestsDone = JsonReaders.ReadQuestIds(JsonReaders.Get(raw, "questsDone"));
        // Progress is read against the active quest list, so QuestsActive has to be filled first.
        inventory.QuestProgress = JsonReaders.ReadQuestProgress(JsonReaders.Get(raw, "questProgress"), inventory.QuestsActive);
        inventory.PortalPieces = ReadPortalPieces(JsonReaders.Get(raw, "portalPieces"));
        // Both the "portalGates" and the "portalGate" keys are handed to the reader.
        inventory.PortalGates = ReadPortalGates(JsonReaders.Get(raw, "portalGates"), JsonReaders.Get(raw, "portalGate"));
        inventory.Skins = ReadSkins(JsonReaders.Get(raw, "skins"));
        inventory.SkinOn = ReadSkinOn(JsonReaders.Get(raw, "skinOn"));
        ReadRetention(inventory, raw);
        return inventory;
    }

    /// <summary>A loadout read leniently from a save (null: the starter hull on the first laser).</summary>
    public static Loadout CreateLoadout(JsonElement? saved)
    {
        var raw = saved ?? default;
        var tier = JsonReaders.ToWhole(JsonReaders.Get(raw, "laserTier"), 1);
        // A saved tier with no LaserAmmo row falls back to tier 1, as does a missing one.
        return new Loadout
        {
            LaserTier = LaserAmmoByTier(tier) != null ? tier : 1,
            ShipId = FindShip(JsonReaders.Get(raw, "shipId"))?.Id ?? StarterShip().Id,
        };
    }

    public static LaserAmmo? LaserAmmoByTier(double tier)
    {
        return LaserAmmo.FirstOrDefault(ammo => ammo.Tier == tier);
    }

    /// <summary>The laser ammo a loot item id names: its tier, or 0 (rockets and the rest).</summary>
    public static double LootItemLaserTier(string id)
    {
        return LaserAmmo.FirstOrDefault(ammo => ammo.Id == id)?.Tier ?? 0;
    }

    /// <summary>Rounds held of one laser tier.</summary>
    public static double LaserRounds(Inventory inventory, double tier)
    {
        var ammo = LaserAmmoByTier(tier);
        return ammo != null && inventory.Ammo.TryGetValue(ammo.Id, out var have) ? have : 0;
    }

    public static void GrantLaserRounds(Inventory inventory, double tier, double count)
    {
        var ammo = LaserAmmoByTier(tier);
        // An unknown tier, or a zero or negative count, leaves the inventory untouched.
        if (ammo == null || count <= 0)
        {
            return;
        }
        inventory.Ammo[ammo.Id] = LaserRounds(inventory, tier) + count;
    }

    /// <summary>Rounds one volley spends: as many as the laser module's level.</summary>
    public static double VolleyCost(double laserLevel)
    {
        // Example: level 3.7 spends 3 rounds. A level below 1 still spends 1.
        return Math.Max(1, Math.Floor(laserLevel));
    }

    /// <summary>The laser that fires next: the chosen tier while it holds a volley, else the
    /// highest lower tier that does; salvo ammo (with a cooldown) never stands in. Null when dry.</summary>
    public static LaserAmmo? LaserInUse(Inventory inventory, Loadout loadout, double laserLevel)
    {
        var cost = VolleyCost(laserLevel);
        // Example: chosen tier 3 with 2 rounds left and a volley cost of 3 falls to tier 2 if it
        // holds at least 3. A tier above the chosen one is never used.
        return LaserAmmo
            .Where(ammo => ammo.Cooldown == null && ammo.Tier <= loadout.LaserTier && LaserRounds(inventory, ammo.Tier) >= cost)
            .OrderByDescending(ammo => ammo.Tier)
            .FirstOrDefault();
    }

    /// <summary>Spend one volley of the laser in use; the ammo fired, or null when dry.</summary>
    public static LaserAmmo? SpendLaserRound(Inventory inventory, Loadout loadout, double laserLevel)
    {
        var ammo = LaserInUse(inventory, loadout, laserLevel);
        if (ammo != null)
        {
            // Cannot go negative: LaserInUse only returns ammo holding at least one volley.
            inventory.Ammo[ammo.Id] = LaserRounds(inventory, ammo.Tier) - VolleyCost(laserLevel);
        }
        return ammo;
    }

    /// <summary>Spend one volley of salvo ammo (the tiers with a cooldown); null when none holds a volley.</summary>
    public static LaserAmmo? SpendSalvoRound(Inventory inventory, double laserLevel)
    {
        var cost = VolleyCost(laserLevel);
        // Takes the first salvo row in LaserAmmo order that holds a volley, not the highest tier.
        var ammo = LaserAmmo.FirstOrDefault(candidate => candidate.Cooldown != null && LaserRounds(inventory, candidate.Tier) >= cost);
        if (ammo != null)
        {
            inventory.Ammo[ammo.Id] = LaserRounds(inventory, ammo.Tier) - cost;
        }
        return ammo;
    }

    /// <summary>A crate's ammo: one CrateAmmo row by weight, a whole count between its bounds.</summary>
    public static LootItem RollCrateAmmo(Func<double> rng)
    {
        // Weighted pick. Example: weights 1 and 3 give a roll in [0, 4). A roll of 0.5 picks the
        // first row and 2.0 picks the second.
        var roll = rng() * CrateAmmo.Sum(entry => entry.Weight);
        // Falls back to the last row when the subtraction never dips below zero, e.g. an rng that
        // returns exactly 1.
        var pick = CrateAmmo[CrateAmmo.Count - 1];
        foreach (var entry in CrateAmmo)
        {
            roll -= entry.Weight;
            if (roll < 0)
            {
                pick = entry;
                break;
            }
        }
        // Both bounds are inclusive. Example: Min 5, Max 10 gives 5 + floor(rng * 6), so 5 to 10.
        return new LootItem { Id = pick.Id, Count = pick.Min + Math.Floor(rng() * (pick.Max - pick.Min + 1)) };
    }

    public static SideModule? SideModuleById(string id)
    {
        return SideModules.FirstOrDefault(module => module.Id == id);
    }

    /// <summary>The number key a side-module slot answers to.</summary>
    public static double SideModuleKeyAt(int slot)
    {
        // The slot must be a valid index into SideModuleKeys. No bounds check is made here.
        return SideModuleKeys[slot];
    }

    /// <summary>Fly another owned hull.</summary>
    public static bool SwitchShip(Inventory inventory, Loadout loadout, string id)
    {
        // The hull must be both owned and still in the catalog.
        if (!inventory.Ships.Contains(id) || FindShip(id) == null)
        {
            return false;
        }
        loadout.ShipId = id;
        return true;
    }

    #endregion

    #region Materials

    public static double MaterialTotal(Dictionary<string, double> materials)
    {
        return materials.Values.Sum();
    }

    /// <summary>Move the whole ship hold into the pilot depot (which has no cap); the amount moved.</summary>
    public static double EmptyHold(Dictionary<string, double> hold, Dictionary<string, double> depot)
    {
        var moved = 0.0;
        foreach (var (id, count) in hold)
        {
            depot[id] = (depot.TryGetValue(id, out var have) ? have : 0) + count;
            moved += count;
        }
        // Cleared after the loop, because removing entries while enumerating the dictionary would
        // throw.
        hold.Clear();
        return moved;
    }

    /// <summary>What a kill can drop: a zektor draws from its form's pool; anything else the
    /// sector's rows, which a matching creature rule replaces or extends.</summary>
    public static List<MaterialDrop> MaterialDropsFor(string sectorId, string? species, string? variant)
    {
        // The pool list is returned as is, not copied, so callers must not change it.
        if (species == "zektor" && ZektorPools.TryGetValue(variant ?? "", out var pool))
        {
            return pool;
        }
        // ToList builds a fresh list, so the AddRange below never touches the sector rule rows.
        var drops = MaterialSectorDrops.Where(rule => rule.Sectors.Contains(sectorId)).SelectMany(rule => rule.Drops).ToList();
        foreach (var rule in MaterialCreatureDrops)
        {
            // A null Variant or Sectors on a rule matches any. Species must match exactly.
            if (rule.Species != species || (rule.Variant != null && rule.Variant != variant) || (rule.Sectors != null && !rule.Sectors.Contains(sectorId)))
            {
                continue;
            }
            // A replace discards everything gathered so far, including extensions from earlier
            // rules, so the order of MaterialCreatureDrops matters.
            if (rule.Mode == "replace")
            {
                drops = rule.Drops.ToList();
            }
            else
            {
                drops.AddRange(rule.Drops);
            }
        }
        return drops;
    }

    #endregion

    #region Helper rental

    /// <summary>Rent the helper for one of the HelperPlans, paid in crystal; renting again extends it.</summary>
    public static DepotResult RentHelper(DepotContext context, double days)
    {
        var plan = HelperPlans.FirstOrDefault(entry => entry.Days == days);
        if (plan == null)
        {
            return new DepotResult { Ok = false, Failure = "unknown-item" };
        }
        // The expiry is built from Now, so an unset clock is refused before anything is charged.
        if (context.Now <= 0)
        {
            return new DepotResult { Ok = false, Failure = "no-clock" };
        }
        if (context.Wallet.Crystal < plan.Crystal)
        {
            return new DepotResult { Ok = false, Failure = "not-enough-crystal" };
        }
        context.Wallet.Crystal -= plan.Crystal;
        // An expired rental restarts from now, and an active one extends from its old end.
        // Example: 2 days left plus a 7-day plan gives 9 days from now.
        context.Inventory.HelperUntil = Math.Max(context.Inventory.HelperUntil, context.Now) + plan.Days * 86400;
        return new DepotResult { Ok = true, Spent = 0, Label = JsNumbers.Str(plan.Days) + " gün" };
    }

    /// <summary>Whether a rented helper is still on duty (unix seconds).</summary>
    public static bool HelperActive(Inventory inventory, double now)
    {
        return inventory.HelperUntil > now;
    }

    #endregion
}
