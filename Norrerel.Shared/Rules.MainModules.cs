using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrerel.Shared;

public static partial class Rules
{
    // The arena sector rolls no crystal, and neither does a sector outside
    // tiers three to seven; a boss pays double.
    public static double KillCrystal(SectorConfig sector, bool boss)
    {
        // Example: tier 5 pays 3 crystal, or 6 from a boss. Arena is compared with true because it
        // may be null.
        if (sector.Arena == true || sector.Tier < 3 || sector.Tier > 7) return 0;
        var crystal = sector.Tier - 2;
        return boss ? crystal * 2 : crystal;
    }

    public static BonusContents RollBonusBox(double grade, Func<double> rng,
        double crystalChance = 0, double crystalMax = 1)
    {
        // The grade is floored and clamped to the table. Grade 0 reads the first row and 2.9 reads
        // the second.
        var bonus = BonusGrades[(int)Math.Max(1, Math.Min(BonusGrades.Count, Math.Floor(grade))) - 1];
        // The number of rng calls differs per branch. A crystal draw happens only when
        // crystalChance is above 0, so a seeded sequence depends on this order.
        if (crystalChance > 0 && rng() < crystalChance)
            return new BonusContents { Crystal = 1 + Math.Floor(rng() * crystalMax) };
        // Without crystal, it is an even split between stars (inclusive bounds) and scaled crate
        // ammo.
        if (rng() < 0.5)
            return new BonusContents
            {
                Stars = bonus.StarsMin + Math.Floor(rng() * (bonus.StarsMax - bonus.StarsMin + 1)),
            };
        var ammo = RollCrateAmmo(rng);
        return new BonusContents
        {
            Items = [new LootItem { Id = ammo.Id, Count = JsNumbers.Round(ammo.Count * bonus.Ammo) }],
        };
    }

    public static List<string> Arenas => ModuleCatalog.Arenas;


    // ==============================================================
    // One shape
    // ==============================================================

    public static double ClockFor(MainModuleDef def, double arena)
        => def.Trigger == "combat" && arena == 1
            ? 1 // the arena arms a combat clock early, nothing else
            : 0;

    public static double MainMaxLevel => 10;
    /// <summary>
    /// Example: level 7 gives 0.7. Level 0 gives 0.1, and anything past 10 gives 1.
    /// </summary>
    public static double MainPower(double level)
        => Math.Max(1, Math.Min(MainMaxLevel, Math.Floor(level))) / MainMaxLevel;

    public static double LaserTop => ModuleCatalog.LaserTop;

    public static List<MainModuleDef> MainModules => ModuleCatalog.MainModules;

    /// <summary>
    /// A weapon module's power: from its base (level one) to its top (twenty),
    /// along a smooth curve, growing EVERY level.
    /// </summary>
    public static double MainWeaponPower(MainModuleDef def, double level)
    {
        if (def.Weapon == null) return 1;
        // The level is floored and clamped to 1–20, so the curve climbs by whole levels only.
        var n = Math.Max(1, Math.Min(20, Math.Floor(level)));
        if (n <= MainMaxLevel)
        {
            // Geometric leg from level 1 to 10. Example: AtLevel1 1 and AtLevel10 2 give level 4 a
            // power of 2^(1/3) ≈ 1.26. AtLevel1 must not be zero.
            var u = (n - 1) / (MainMaxLevel - 1);
            return def.Weapon!.AtLevel1 * Math.Pow(def.Weapon!.AtLevel10 / def.Weapon!.AtLevel1, u);
        }
        // The second leg starts where the first ends: at level 10, v is 0 and the result is
        // AtLevel10 exactly.
        var v = (n - MainMaxLevel) / (20 - MainMaxLevel);
        return def.Weapon!.AtLevel10 * Math.Pow(def.Weapon!.AtLevel20 / def.Weapon!.AtLevel10, v);
    }

    public static double WeaponMultiplier(Dictionary<string, double> xp, string id)
    {
        var def = MainModuleById(id);
        return def == null ? 1 : MainWeaponPower(def, MainLevel(xp, id));
    }

    public static MainModuleDef? MainModuleById(string id)
        => ModuleCatalog.ById.TryGetValue(id, out var def) ? def : null;

    /// <summary>Every definition the file holds for one class, plus the
    /// universal ones — the list a ship actually fits.</summary>
    public static List<MainModuleDef> MainModulesFor(string shipClass)
    {
        // An unknown class gets an empty list, not even the universal modules.
        if (!ModuleCatalog.ByClass.TryGetValue(shipClass, out var piece))
            return new List<MainModuleDef>();
        var hull = ModuleCatalog.Universal;
        var merged = new List<MainModuleDef>(piece.Count + hull.Count);
        // Class modules come first, then the universal ones. MainSet slot indices and Opened
        // entries follow this order.
        merged.AddRange(piece);
        merged.AddRange(hull);
        return merged;
    }

    public static double MainXpPace(string id)
        => MainModuleById(id)?.Weapon == null ? 1 : WeaponXpPace;

    public static double MainMaxLevelOf(string id)
        => MainModuleById(id)?.Weapon == null ? MainMaxLevel : 20;

    /// <summary>
    /// Example: for a weapon, this is the shared curve's xp divided by 0.1, i.e. ten times as much.
    /// </summary>
    public static double MainXpForLevel(string id, double level)
        => JsNumbers.Round(ModuleXpForLevel(level, MainMaxLevelOf(id)) / MainXpPace(id));

    public static double MainXpCap(string id) => MainXpForLevel(id, MainMaxLevelOf(id));

    public static double MainLevelForXp(string id, double xp)
        => ModuleLevelForXp(xp * MainXpPace(id), MainMaxLevelOf(id));

    public static ModuleProgress MainProgress(string id, double xp)
        => ModuleProgress(xp * MainXpPace(id), MainMaxLevelOf(id));

    public static double MainLevel(Dictionary<string, double> xp, string id)
    {
        var def = MainModuleById(id);
        // A non-weapon reads the full level whatever its xp, unless a fitted level overrides it in
        // SlotLevel.
        if (def?.Weapon == null) return MainMaxLevel; // no xp — already there
        return MainLevelForXp(id, xp.TryGetValue(id, out var have) ? have : 0);
    }

    public static bool MainMastered(Dictionary<string, double> _xp, string _shipClass) => false;

    // Reads straight off the ladder. A key the module lacks yields 0.
    public static double MainValue(MainModuleDef def, string key, double level, bool mastered)
    {
        double v;
        if (def.Ladder.TryGetValue(key, out var rungs) && rungs.Length > 0)
        {
            // Level 12 on a ten-rung ladder reads the last rung, and level 0 reads the first.
            var n = (int)Math.Max(1, Math.Min(rungs.Length, Math.Floor(level)));
            v = rungs[n - 1];
        }
        else
        {
            // The Power number is reached at level ten. Example: level 3 gives 30% of it.
            if (!def.Power.TryGetValue(key, out var at1)) return 0;
            v = at1 * MainPower(level);
        }
        // The bonus applies only to keys listed in Mastery.
        return mastered && def.Mastery.Contains(key) ? v + MainMasteryBonus : v;
    }

    /// <summary>
    /// A "seconds" ladder, when present, overrides the flat Seconds.
    /// </summary>
    public static double MainSeconds(MainModuleDef def, double level)
        => def.Ladder.ContainsKey("seconds") ? MainValue(def, "seconds", level, false) : def.Seconds;


    // ==============================================================
    // Ships
    // ==============================================================

    // Weapons read their level from the pool (MainLevel); a piece module
    // reads the level FITTED on the ship — the same piece worn on another
    // ship keeps its own.
    private static double SlotLevel(MainModuleDef def, Dictionary<string, double> xp,
        Dictionary<string, double>? fitted)
        => def.Weapon == null && fitted != null && fitted.TryGetValue(def.Id, out var worn)
            ? worn
            : MainLevel(xp, def.Id);

    /// <summary>
    /// Weapons and universal modules always fly. A class piece flies only if fitted, and a null
    /// fitted lets every piece through.
    /// </summary>
    private static IEnumerable<MainModuleDef> FlownModules(string shipClass,
        Dictionary<string, double>? fitted)
        => MainModulesFor(shipClass).Where(def =>
            def.Weapon != null || def.ShipClass == null || fitted == null || fitted.ContainsKey(def.Id));

    public static MainSet CreateMain(string shipClass, Dictionary<string, double> xp,
        Dictionary<string, double>? fitted = null)
    {
        var mastered = MainMastered(xp, shipClass);
        // A pulse slot starts its countdown at After. With no After it fires on the first live
        // step.
        var slots = FlownModules(shipClass, fitted).Select(def => new MainSlot
        {
            Def = def,
            Level = SlotLevel(def, xp, fitted),
            Mastered = mastered,
            Open = [0, 0],
            Cooling = [0, 0],
            Spent = [0, 0],
            Shots = 0,
            Beat = def.Trigger == "pulse" ? (def.After ?? 0) : 0,
        }).ToList();
        return new MainSet { Slots = slots, Opened = [] };
    }

    /// <summary>Retune in place after a pool change — windows and cooldowns
    /// survive the re-read, the level under them does not change the
    /// state.</summary>
    public static void RelevelMain(MainSet set, string shipClass,
        Dictionary<string, double> xp, Dictionary<string, double>? fitted = null)
    {
        var mastered = MainMastered(xp, shipClass);
        foreach (var slot in set.Slots)
        {
            // Only level and mastery change. No slot is added or removed, so a newly fitted piece
            // needs CreateMain to appear.
            slot.Level = SlotLevel(slot.Def, xp, fitted);
            slot.Mastered = mastered;
        }
    }

    public static void ResetMain(MainSet set)
    {
        foreach (var slot in set.Slots)
        {
            slot.Open[0] = 0; slot.Open[1] = 0;
            slot.Cooling[0] = 0; slot.Cooling[1] = 0;
            slot.Spent[0] = 0; slot.Spent[1] = 0;
            slot.Shots = 0;
            slot.Beat = slot.Def.Trigger == "pulse" ? (slot.Def.After ?? 0) : 0;
        }
        set.Opened.Clear();
    }

    /// <summary>
    /// One fixed step. A pulse reaching 0 lands in Opened.
    /// </summary>
    public static void StepMain(MainSet set, double dt, MainPulse pulse)
    {
        // Opened lists only this step's pulses. It is cleared even when the step does nothing
        // else.
        set.Opened.Clear();
        // While dead, no window, cooldown or pulse moves; they resume where they stood.
        if (!pulse.Alive) return;
        for (var i = 0; i < set.Slots.Count; i++)
        {
            var slot = set.Slots[i];
            var def = slot.Def;
            if (def.Trigger == "pulse")
            {
                slot.Beat -= dt;
                if (slot.Beat <= 0)
                {
                    // Reset to After rather than added, so any overshoot past zero is dropped. An
                    // After of 0 fires every step.
                    slot.Beat = def.After ?? 0;
                    set.Opened.Add([i, 0]);
                }
            }
            else if (def.Trigger == "always")
            {
                // Here an always-on module only counts down a cooldown; nothing opens it.
                if (def.Cooldown > 0 && slot.Cooling[0] > 0)
                    slot.Cooling[0] = Math.Max(0, slot.Cooling[0] - dt);
            }
            else
            {
                foreach (var clock in ModuleCatalog.ClocksOf(def))
                {
                    var c = (int)clock;
                    if (slot.Open[c] > 0)
                    {
                        // An infinite window never counts down. It stays open until CloseMain or
                        // SpendShot ends it.
                        if (double.IsFinite(slot.Open[c]))
                        {
                            slot.Open[c] = Math.Max(0, slot.Open[c] - dt);
                            if (slot.Open[c] == 0) ModuleCatalog.CloseWindow(slot, c);
                        }
                    }
                    else if (slot.Cooling[c] > 0)
                    {
                        // Each clock does one thing per step: run its window, run its cooldown, or
                        // open. The step that opens a window does not also count it down.
                        slot.Cooling[c] = Math.Max(0, slot.Cooling[c] - dt);
                    }
                    else if (ModuleCatalog.Ready(def, c, pulse))
                    {
                        ModuleCatalog.Open(set, slot, i, c);
                    }
                }
            }
        }
    }

    /// <summary>Fire a module on demand (the spare slot button). Leaves
    /// everything else untouched and reports whether it ran — open,
    /// cooling or a name the set never fit all refuse it.</summary>
    public static bool OpenMain(MainSet set, string id, double arena)
    {
        var at = set.Slots.FindIndex(slot => slot.Def.Id == id);
        if (at < 0) return false;
        var slot = set.Slots[at];
        var clock = ClockFor(slot.Def, arena);
        // Only the clock the arena selects is checked; the other clock may be busy.
        if (slot.Open[(int)clock] > 0 || slot.Cooling[(int)clock] > 0) return false;
        ModuleCatalog.Open(set, slot, at, clock);
        return true;
    }

    /// <summary>Close a module's open window short. False when nothing is
    /// open.</summary>
    public static bool CloseMain(MainSet set, string id, double arena)
    {
        var slot = set.Slots.FirstOrDefault(entry => entry.Def.Id == id);
        if (slot == null) return false;
        var clock = ClockFor(slot.Def, arena);
        if (slot.Open[(int)clock] <= 0) return false;
        ModuleCatalog.CloseWindow(slot, clock);
        return true;
    }

    public static void ArmMain(MainSet set, string id, double arena)
    {
        var slot = MainSlot(set, id);
        if (slot == null) return;
        // Overwrites any remaining cooldown and leaves an open window as it is.
        slot.Cooling[(int)ClockFor(slot.Def, arena)] = slot.Def.Cooldown;
    }

    public static bool MainReady(MainSet set, string id, double arena)
    {
        var slot = MainSlot(set, id);
        if (slot == null) return false;
        var clock = (int)ClockFor(slot.Def, arena);
        return slot.Open[clock] <= 0 && slot.Cooling[clock] <= 0;
    }

    public static void ResetCooldown(MainSet set, string id)
    {
        var slot = set.Slots.FirstOrDefault(entry => entry.Def.Id == id);
        if (slot == null) return;
        // Clears both clocks and the spent charges regardless of arena. Open windows are left
        // alone.
        slot.Cooling[0] = 0;
        slot.Cooling[1] = 0;
        slot.Spent[0] = 0;
        slot.Spent[1] = 0;
    }

    /// <summary>One fired shot off every module whose magazine is still
    /// open; an exhausted slot closes at once.</summary>
    public static void SpendShot(MainSet set, double arena)
    {
        foreach (var slot in set.Slots)
        {
            if (slot.Def.Shots == null) continue;
            var clock = ClockFor(slot.Def, arena);
            if (slot.Open[(int)clock] <= 0) continue;
            // Shots is one counter per slot, shared by both clocks.
            slot.Shots--;
            if (slot.Shots <= 0) ModuleCatalog.CloseWindow(slot, clock);
        }
    }

    // ==============================================================
    // Slot reads — the effect sectionals' numbers. Zero applies nothing,
    // which is how a module the set leaves out reads.
    // ==============================================================


    public static MainSlot? MainSlot(MainSet set, string id)
        => set.Slots.FirstOrDefault(slot => slot.Def.Id == id);

    public static bool MainOpen(MainSet set, string id, double arena)
    {
        var slot = MainSlot(set, id);
        return slot != null && slot.Open[(int)ClockFor(slot.Def, arena)] > 0;
    }

    /// <summary>Current value — the module's own number while its window
    /// stands, otherwise the rung `whenShut` names (null reads 0).</summary>
    public static double MainNow(MainSet set, string id, string key, double arena,
        string? whenShut = null)
    {
        var slot = MainSlot(set, id);
        if (slot == null) return 0;
        if (slot.Open[(int)ClockFor(slot.Def, arena)] > 0)
            return MainValue(slot.Def, key, slot.Level, slot.Mastered);
        return whenShut == null ? 0 : MainValue(slot.Def, whenShut, slot.Level, slot.Mastered);
    }

    /// <summary>An always-on module's number, the slot's own level
    /// alone — nothing opens it and nothing closes it.</summary>
    public static double MainAlways(MainSet set, string id, string key)
    {
        var slot = MainSlot(set, id);
        if (slot == null) return 0;
        return MainValue(slot.Def, key, slot.Level, slot.Mastered);
    }

    /// <summary>What the status bar panel reads each paint: one row per slot, in
    /// slot order.</summary>
    public static List<MainView> MainView(MainSet set, double arena)
    {
        if (set.Slots.Count == 0) return ModuleCatalog.NoMain;
        return set.Slots.Select(slot =>
        {
            var clock = (int)ClockFor(slot.Def, arena);
            var windowLeft = slot.Open[clock];
            // An infinite window shows the module's Seconds, at least 1, in place of infinity.
            var view = new MainView
            {
                Open = double.IsFinite(windowLeft)
                    ? ModuleCatalog.Round1(windowLeft)
                    : ModuleCatalog.Round1(Math.Max(slot.Def.Seconds, 1)),
                Cooldown = ModuleCatalog.Round1(slot.Cooling[clock]),
                Level = slot.Level,
            };
            if (slot.Def.Shots != null) view.Shots = Math.Max(0, slot.Shots);
            if (slot.Def.Charges != null)
            {
                // Charges left on the selected clock, never shown below zero.
                view.Charges = Math.Max(0, slot.Def.Charges.Value - slot.Spent[clock]);
            }
            return view;
        }).ToList();
    }

    // Price curve: 500k×2^(level−1), capped at eight.
    public static double MainShopPrice(double level)
        => 500000 * Math.Pow(2, Math.Max(1, Math.Min(8, Math.Floor(level))) - 1);

    public static bool MainPieceCanMerge(Inventory inventory, MainPiece piece, Wallet? wallet = null)
    {
        // The merge target is the next level. A missing cost step refuses, and a null wallet skips
        // the fee check.
        if (piece.Level >= MainMaxLevel) return false;
        var cost = MainMergeCost(piece.Id, piece.Level + 1);
        return cost != null && CanAfford(inventory, cost)
            && (wallet == null || CanPayFee(wallet, MainMergeFeeFor(piece.Level + 1)));
    }

    public static MainMergeFee MainMergeFeeFor(double level)
    {
        // Levels 1 to the length of MainMergeStars pay stars. The crystal table starts at the next
        // level. Example with four star rows: level 3 reads MainMergeStars[2], level 5 reads
        // MainMergeCrystal[0].
        var n = (int)Math.Floor(level);
        if (n >= 1 && n <= MainMergeStars.Length) return new MainMergeFee { Stars = MainMergeStars[n - 1] };
        n -= MainMergeStars.Length + 1;
        if (n >= 0 && n < MainMergeCrystal.Length) return new MainMergeFee { Crystal = MainMergeCrystal[n] };
        // Past both tables the fee is empty.
        return new MainMergeFee();
    }

    public static bool CanPayFee(Wallet wallet, MainMergeFee fee)
        => wallet.Stars >= fee.Stars && wallet.Crystal >= fee.Crystal;

    public static bool IsPieceModule(string id)
    {
        var def = MainModuleById(id);
        return def != null && def.ShipClass != null && def.Weapon == null;
    }

    public static int MainPieceCount(Inventory inventory, string id)
        => inventory.MainPieces.Count(piece => piece.Id == id);

    public static MainPiece? MainPieceByUid(Inventory inventory, string uid)
        => inventory.MainPieces.FirstOrDefault(piece => piece.Uid == uid);

    /// <summary>What ONE class reads: its own worn pieces, nothing else.</summary>
    public static Dictionary<string, double> FittedLevels(Inventory inventory, string shipClass)
    {
        var levels = new Dictionary<string, double>();
        foreach (var piece in inventory.MainPieces)
        {
            if (!piece.Fitted) continue;
            var def = MainModuleById(piece.Id);
            if (def == null || def.ShipClass != shipClass) continue;
            // Worn levels are clamped to 1–10 whatever the save holds.
            levels[piece.Id] = Math.Max(1, Math.Min(MainMaxLevel, piece.Level));
        }
        return levels;
    }

    /// <summary>The class a piece belongs to, read from the file. Null for an
    /// id the file no longer holds (saved data) or a module that fits no
    /// ship.</summary>
    public static string? PieceClass(MainPiece piece) => MainModuleById(piece.Id)?.ShipClass;

    public static MainPiece? PieceInSlot(Inventory inventory, string shipClass, int slot)
        => inventory.MainPieces.FirstOrDefault(piece =>
            piece.Fitted && piece.Slot == slot && PieceClass(piece) == shipClass);

    /// <summary>The first standing slot of a class that holds nothing;
    /// -1 when all three are taken.</summary>
    public static int FreeSlot(Inventory inventory, string shipClass)
    {
        // Each class has exactly three slots, 0 to 2.
        for (var slot = 0; slot < 3; slot++)
            if (PieceInSlot(inventory, shipClass, slot) == null) return slot;
        return -1;
    }

    /// <summary>Seat a piece in its class. A fitted piece of the same id
    /// comes off and hands over its slot; otherwise the first free slot is
    /// taken, and a full class refuses.</summary>
    public static bool FitIntoSlot(Inventory inventory, MainPiece piece)
    {
        var shipClass = PieceClass(piece);
        if (shipClass == null) return false;
        // Already seated: nothing moves.
        if (piece.Fitted) return true;
        // At most one piece per id is fitted, so a new one takes the old one's slot and the old
        // one comes off.
        var crossing = inventory.MainPieces.FirstOrDefault(other =>
            other.Fitted && other.Id == piece.Id);
        int slot;
        if (crossing != null)
        {
            slot = (int)crossing.Slot;
            crossing.Fitted = false;
            crossing.Slot = -1;
        }
        else
        {
            slot = FreeSlot(inventory, shipClass);
            if (slot < 0) return false;
        }
        piece.Fitted = true;
        piece.Slot = slot;
        return true;
    }

    public static void TakeOff(MainPiece piece)
    {
        piece.Fitted = false;
        piece.Slot = -1;
    }

    /// <summary>Pull the slots back inside the invariants' reach — no two
    /// pieces share a slot within a class, and every slot is 0-2.</summary>
    public static void NormaliseSlots(Inventory inventory)
    {
        var seen = new HashSet<(string Class, int Slot)>();
        var clashed = new List<MainPiece>();
        foreach (var piece in inventory.MainPieces)
        {
            // Unfitted pieces always carry slot -1.
            if (!piece.Fitted) { piece.Slot = -1; continue; }
            var at = (int)piece.Slot;
            var key = (PieceClass(piece) ?? "", at);
            // The first piece in list order keeps a contested slot. Later ones, and any slot
            // outside 0–2, are moved.
            if (at < 0 || at >= 3 || !seen.Add(key))
                clashed.Add(piece);
        }
        // A clashing piece moves to its class's lowest free slot, or comes off if all three are
        // taken. Pieces of unknown class share the "" bucket.
        foreach (var piece in clashed)
        {
            var cls = PieceClass(piece) ?? "";
            var moved = -1;
            for (var slot = 0; slot < 3 && moved < 0; slot++)
                if (!seen.Contains((cls, slot))) moved = slot;
            if (moved < 0) TakeOff(piece);
            else { seen.Add((cls, moved)); piece.Slot = moved; }
        }
    }

    public static string NewPieceUid() => Guid.NewGuid().ToString("N");

    /// <summary>Seed a class with its own piece modules at level one. Runs
    /// once per class; skips a module already at the cap; fits a piece when
    /// none of its id is fitted.</summary>
    public static bool SeedMainPieces(Inventory inventory, string shipClass)
    {
        // The class is marked before anything is added, so it seeds once even if every module is
        // skipped.
        if (inventory.MainSeeded.Contains(shipClass)) return false;
        inventory.MainSeeded.Add(shipClass);
        foreach (var def in MainModulesFor(shipClass))
        {
            if (def.ShipClass == null || def.Weapon != null) continue;
            // The three-per-id cap matches the "piece-cap" refusal in CannotReceive.
            if (MainPieceCount(inventory, def.Id) >= 3) continue;
            var piece = new MainPiece { Uid = NewPieceUid(), Id = def.Id, Level = 1, Xp = 0 };
            inventory.MainPieces.Add(piece);
            if (!inventory.MainPieces.Any(other => other.Id == def.Id && other.Fitted))
                FitIntoSlot(inventory, piece);
        }
        return true;
    }

    /// <summary>Seed owned → piece modules: one per class the account flies.
    /// True when an inventory changed.</summary>
    public static bool SeedOwnedClasses(Inventory inventory)
    {
        var changed = false;
        foreach (var uid in inventory.Ships)
        {
            var owner = OwnerOf(uid);
            if (owner != null && SeedMainPieces(inventory, owner.ShipClass)) changed = true;
        }
        return changed;
    }

    /// <summary>The cost of bringing one piece module up to level, and
    /// nothing past the cap.</summary>
    public static Dictionary<string, double>? MainMergeCost(string id, double level)
    {
        if (!MergeCosts.Costs.TryGetValue(id, out var steps)) return null;
        // Step n–1 holds the cost of reaching level n. Example: level 2 reads steps[1].
        var index = (int)Math.Floor(level) - 1;
        return index < 0 || index >= steps.Count ? null : steps[index].Cost;
    }

    /// <summary>Every merge step the cap holds for one module, in order — the
    /// pieces panel reads them. Empty for a module with no steps.</summary>
    public static List<MainMergeStep> MainMergeSteps(string id)
        => MergeCosts.Costs.TryGetValue(id, out var steps) ? steps : [];

    /// <summary>Stock on hand across both containers: the hold, then the
    /// depot. The single ledger every settlement reads.</summary>
    public static double MaterialOnHand(Inventory inventory, string id)
        => (inventory.Hold.TryGetValue(id, out var inHold) ? inHold : 0)
           + (inventory.Depot.TryGetValue(id, out var inDepot) ? inDepot : 0);

    /// <summary>Whether the containers hold every entry of a cost; an
    /// empty cost is free.</summary>
    public static bool CanAfford(Inventory inventory, Dictionary<string, double> cost)
        => cost.All(entry => MaterialOnHand(inventory, entry.Key) >= entry.Value);

    /// <summary>Pay a cost out of the containers, the hold first then the
    /// depot. An exhausted entry leaves its key entirely: no stray zero count
    /// reaches the client (sparse inventory).</summary>
    public static void SpendMaterials(Inventory inventory, Dictionary<string, double> cost)
    {
        // Pays what it can and refuses nothing, so CanAfford has to pass first.
        foreach (var (id, amount) in cost)
        {
            var remaining = amount;
            foreach (var container in new[] { inventory.Hold, inventory.Depot })
            {
                if (remaining <= 0) break;
                var have = container.TryGetValue(id, out var h) ? h : 0;
                var paid = Math.Min(have, remaining);
                if (paid <= 0) continue;
                remaining -= paid;
                // A key that reaches zero is removed, keeping the maps sparse.
                if (have - paid > 0) container[id] = have - paid;
                else container.Remove(id);
            }
        }
    }


    // ===============================================================
    // The market
    // ==============================================================

    private static DepotResult MarketFail(string code)
        => new DepotResult { Ok = false, Failure = code };

    // A sale pays the seller 95% of the price, rounded down.
    public static double MarketProceeds(double price) => Math.Floor(price * 0.95);

    public static DepotResult ListOnMarket(DepotContext context, DepotActionMarketList act)
    {
            if (context.Level < 10) return MarketFail("level-too-low");
            if (context.Market == null || context.PilotId == null) return MarketFail("market-unavailable");
            // Floor keeps NaN as NaN, which IsFinite then rejects. A price of 0.5 floors to 0 and
            // is refused.
            var price = Math.Floor(act.Price);
            if (!double.IsFinite(price) || price < 1 || price > MarketMaxPrice) return MarketFail("bad-quantity");

            var inventory = context.Inventory;
            var listing = new MarketListing { SellerId = context.PilotId, Seller = context.PilotName ?? "",
                Kind = act.Kind, Price = price, Count = 1 };
            // The exact piece object is kept so that this piece, not another of its id, leaves the
            // inventory.
            MainPiece? fragment = null;
            double itemCount = 1;
            switch (act.Kind)
            {
                case "module":
                    if (SideModuleById(act.Item) == null) return MarketFail("unknown-item");
                    if (!inventory.SideModules.Contains(act.Item)) return MarketFail("not-owned");
                    listing.Item = act.Item;
                    break;
                case "piece":
                    var found = MainPieceByUid(inventory, act.Item);
                    if (found == null) return MarketFail("not-owned");
                    if (found.Fitted) return MarketFail("fitted");
                    fragment = found;
                    listing.Item = found.Id;
                    listing.Level = found.Level;
                    break;
                case "material":
                    itemCount = Math.Floor(act.Count);
                    if (!Materials.ContainsKey(act.Item)) return MarketFail("unknown-item");
                    // Fractional or zero quantities never reach the market.
                    if (!double.IsFinite(itemCount) || itemCount < 1) return MarketFail("bad-quantity");
                    // Materials are listed only from the depot, never from the hold.
                    if (!inventory.Depot.TryGetValue(act.Item, out var have) || have < itemCount) return MarketFail("not-owned");
                    listing.Item = act.Item;
                    listing.Count = itemCount;
                    break;
                case "skin":
                    if (!inventory.Skins.Contains(act.Item)) return MarketFail("not-owned");
                    listing.Item = act.Item;
                    break;
                default:
                    return MarketFail("unknown-item");
            }

            // The market is asked first. Goods leave the inventory only once the listing is
            // accepted, so a refusal changes nothing.
            var err = context.Market!.List(listing);
            if (err != null) return MarketFail(err);
            switch (act.Kind)
            {
                case "module": inventory.SideModules.Remove(act.Item); break;
                case "piece": inventory.MainPieces.Remove(fragment!); break;
                case "material":
                    inventory.Depot[act.Item] -= itemCount;
                    if (inventory.Depot[act.Item] <= 0) inventory.Depot.Remove(act.Item);
                    break;
                case "skin":
                    inventory.Skins.Remove(act.Item);
                    // Unequips the skin and every "item."-prefixed entry. ToList snapshots the
                    // keys before removal, since the dictionary cannot change while it is
                    // enumerated.
                    foreach (var slot in inventory.SkinOn.Where(pair => pair.Value == act.Item
                        || pair.Value.StartsWith($"{act.Item}.")).Select(pair => pair.Key).ToList())
                        inventory.SkinOn.Remove(slot);
                    break;
            }
            return new DepotResult { Ok = true, Label = "Pazara kondu" };
    }

    public static DepotResult BuyFromMarket(DepotContext context, string id)
    {
            if (context.Level < 10) return MarketFail("level-too-low");
            if (context.Market == null || context.PilotId == null) return MarketFail("market-unavailable");
            var listing = context.Market.Peek(id);
            if (listing == null) return MarketFail("market-gone");
            if (listing.SellerId == context.PilotId) return MarketFail("own-listing");
            // Checked against the peeked price but charged the taken price.
            if (context.Wallet.Crystal < listing.Price) return MarketFail("not-enough-crystal");
            // Checked before Take so the listing stays up when the buyer could not hold the item.
            var blocked = CannotReceive(context.Inventory, listing.Kind, listing.Item);
            if (blocked != null) return MarketFail(blocked);

            var taken = context.Market.Take(id, context.PilotId!);
            if (taken == null) return MarketFail("market-gone");
            context.Wallet.Crystal -= taken.Price;
            Receive(context.Inventory, taken.Kind, taken.Item, taken.Count, taken.Level);
            return new DepotResult { Ok = true, Label = "Pazardan alındı" };
    }

    public static DepotResult CancelOnMarket(DepotContext context, string id)
    {
            if (context.Market == null || context.PilotId == null) return MarketFail("market-unavailable");
            var listing = context.Market.Peek(id);
            // Another seller's listing answers as gone rather than revealing its owner.
            if (listing == null || listing.SellerId != context.PilotId) return MarketFail("market-gone");
            var blocked = CannotReceive(context.Inventory, listing.Kind, listing.Item);
            if (blocked != null) return MarketFail(blocked);
            var taken = context.Market.Withdraw(id, context.PilotId);
            if (taken == null) return MarketFail("market-gone");
            Receive(context.Inventory, taken.Kind, taken.Item, taken.Count, taken.Level);
            return new DepotResult { Ok = true, Label = "Pazardan geri alındı" };
    }

    /// <summary>Why an item cannot be taken. `null` accepts.</summary>
    public static string? CannotReceive(Inventory inventory, string kind, string item)
    {
        switch (kind)
        {
            case "module":
                return inventory.SideModules.Contains(item) ? "already-owned" : null;
            case "piece":
                return MainPieceCount(inventory, item) >= 3 ? "piece-cap" : null;
            case "material":
                return null;
            case "skin":
                if (inventory.Skins.Contains(item)) return "already-owned";
                // A three-part skin id is accepted only if its design is already owned.
                if (item.Split('.').Length == 3
                    && ResolveSkin(item, out var ship, out var design, out var palette)
                    && !OwnsSkinDesign(inventory, ship, design))
                    return "needs-design";
                return null;
            default:
                return "unknown-item";
        }
    }

    /// <summary>Hand a granted item to its pilot.</summary>
    public static void Receive(Inventory inventory, string kind, string item,
        double count, double level)
    {
        switch (kind)
        {
            case "module":
                if (!inventory.SideModules.Contains(item)) inventory.SideModules.Add(item);
                break;
            case "piece":
                // The piece arrives unfitted with a fresh uid and at least level 1. The
                // three-per-id cap is not checked here.
                inventory.MainPieces.Add(new MainPiece
                {
                    Uid = NewPieceUid(), Id = item, Level = Math.Max(1, level), Xp = 0,
                });
                break;
            case "material":
                // A negative count adds nothing.
                inventory.Depot[item] = (inventory.Depot.TryGetValue(item, out var have) ? have : 0)
                                        + Math.Max(0, count);
                break;
            case "skin":
                if (!inventory.Skins.Contains(item)) inventory.Skins.Add(item);
                break;
        }
    }
}
