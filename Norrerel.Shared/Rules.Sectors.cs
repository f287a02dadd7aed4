using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Norrerel.Shared;

public static partial class Rules
{
    #region Arena frames and travel between sectors

    /// <summary>A sector's live arena frame (DefaultBounds when the sector sets none).</summary>
    public static SectorBounds BoundsOf(SectorConfig sector)
    {
        return sector.Bounds ?? DefaultBounds;
    }

    /// <summary>The frame a sector id plays in (the Sectors table's Bounds).</summary>
    public static SectorBounds BoundsFor(string id) => BoundsOf(SectorById(id));

    #endregion

    public static bool GatesLockUnderFire(SectorConfig sector)
    {
        return sector.LockGatesUnderFire ?? false;
    }

    public static SectorConfig SectorById(string id)
    {
        // A Sectors row always wins. Only the star-portal arena is matched after stripping a '#'
        // suffix. Any other suffixed id is looked up as written and throws.
        var sector = Sectors.FirstOrDefault(candidate => candidate.Id == id);
        if (sector == null && MapIdOf(id) == StarPortalSector)
        {
            sector = StarPortalArena;
        }
        if (sector == null)
        {
            throw new Exception("Unknown sector \"" + id + "\"");
        }
        return sector;
    }

    /// <summary>The race belt a sector belongs to; "shared" when it names none.</summary>
    public static string BeltOf(SectorConfig sector)
    {
        return sector.Belt ?? "shared";
    }

    /// <summary>Whether a race may enter a sector: shared and own-belt sectors always, foreign
    /// home sectors never, other foreign sectors from level 20.</summary>
    public static bool RaceMayEnter(string race, SectorConfig sector, double level = 0)
    {
        var belt = BeltOf(sector);
        // A sector that names no belt counts as shared. The level defaults to 0, so callers that
        // pass none never enter foreign non-home sectors.
        if (belt == "shared" || belt == race)
        {
            return true;
        }
        // A null Home counts as not home.
        if (sector.Home ?? false)
        {
            return false;
        }
        return level >= 20;
    }

    /// <summary>Whether a sector lies in another race's belt.</summary>
    public static bool ForeignTo(string race, SectorConfig sector)
    {
        var belt = BeltOf(sector);
        return belt != "shared" && belt != race;
    }

    /// <summary>Per-sector spawn-table install: defaults to the sector's
    /// own rows; once installed, sectors missing from the install take an empty row.</summary>
    public static List<SectorPopulation> PopulationOf(SectorConfig sector)
    {
        // After InstallPopulations every id in Sectors has an entry, possibly empty. Sectors
        // outside that table still read their own rows.
        return SectorFactory.InstalledPopulations.TryGetValue(sector.Id, out List<SectorPopulation> rows) ? rows : sector.Population;
    }

    public static void InstallPopulations(System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.List<SectorPopulation>> rows)
    {
        // Cleared first so rows from a previous install never leak into this one. Ids in rows that
        // are not in Sectors are dropped.
        SectorFactory.InstalledPopulations.Clear();
        foreach (var sector in Sectors)
        {
            SectorFactory.InstalledPopulations[sector.Id] = rows.TryGetValue(sector.Id, out var entry)
            ? entry : new System.Collections.Generic.List<SectorPopulation>();
        }
    }

    /// <summary>Expand a sector's table rows to one EnemyRoster index per spawn, in table
    /// order - the single assignment line every backend calls.</summary>
    public static List<double> SectorSpawns(SectorConfig sector)
    {
        var indices = new List<double>();
        foreach (var entry in PopulationOf(sector))
        {
            // An unknown hostile id throws here, while SectorLevels skips it silently.
            var index = EnemyRoster.FindIndex(cfg => cfg.Id == entry.Id);
            if (index == -1)
            {
                throw new Exception("Sector \"" + sector.Id + "\" wants unknown hostile \"" + entry.Id + "\"");
            }
            // A row with Count 0 or less adds nothing. For example, rows (a × 2, b × 1) give [ia,
            // ia, ib].
            for (var copy = 0; copy < entry.Count; copy++)
            {
                indices.Add(index);
            }
        }
        return indices;
    }

    /// <summary>Ascending distinct depth levels a sector's residents roll:
    /// the HUD probe's level spread, derived from the population install.</summary>
    public static List<double> SectorLevels(SectorConfig sector)
    {
        var levels = new List<double>();
        foreach (var entry in PopulationOf(sector))
        {
            var config = EnemyRoster.FirstOrDefault(cfg => cfg.Id == entry.Id);
            if (config != null && !levels.Contains(config.Level))
            {
                levels.Add(config.Level);
            }
        }
        // The comparator a − b sorts the levels ascending.
        JsNumbers.SortStable(levels, (a, b) => a - b);
        return levels;
    }

    /// <summary>The point a Nucleus arrival lands the ship at in <paramref name="to"/>:
    /// just inside the matching return gate. The door face is the direction
    /// the connection runs out of <paramref name="to"/>'s hub; a missing return reads as
    /// the centre.</summary>
    public static (double X, double Z) ArrivalPoint(string from, string to)
    {
        // The landing gate is the one in the destination whose To names the origin. With several
        // such gates the first listed wins.
        var portal = SectorById(to).Portals.FirstOrDefault(portal => portal.To == from);
        if (portal == null)
        {
            return (0, 0);
        }
        var distance = JsNumbers.Hypot(portal.X, portal.Z);
        // A gate at the hub centre would divide by zero, so the distance becomes 1 and the arrival
        // lands 54 px from the gate along no defined direction, that is, at the gate.
        if (distance == 0 || double.IsNaN(distance))
        {
            distance = 1;
        }
        const double landOffset = 54;
        // The ship is pulled 54 px from the gate toward the hub centre. For example, a gate at
        // (300, 400) is 500 px out, so the ship lands at (267.6, 356.8).
        return (portal.X - portal.X / distance * landOffset, portal.Z - portal.Z / distance * landOffset);
    }

    /// <summary>The portal (if any) within the activation reach of a point.</summary>
    public static PortalConfig? PortalAt(SectorConfig sector, double x, double z)
    {
        PortalConfig? found = null;
        double bestDistance = double.PositiveInfinity;
        foreach (var portal in sector.Portals)
        {
            var distance = JsNumbers.Hypot(portal.X - x, portal.Z - z);
            // The nearest portal inside PortalRadius wins. On an exact tie the earlier-listed
            // portal is kept, because the test is strictly less.
            if (distance <= PortalRadius && distance < bestDistance)
            {
                found = portal;
                bestDistance = distance;
            }
        }
        return found;
    }

    /// <summary>A sector's nucleus defence base; absent on the Gateway hub.</summary>
    public static SectorBase? BaseOf(SectorConfig sector) => sector.Base;

    /// <summary>Whether a point sits inside its sector's nucleus base.</summary>
    public static bool InBase(SectorConfig sector, double x, double z)
    {
        var baseSpot = sector.Base;
        return baseSpot != null && JsNumbers.Hypot(baseSpot.X - x, baseSpot.Z - z) <= BaseRadius;
    }

    /// <summary>A fresh-sector spawn on a small ring around the sector's base (or the arena
    /// centre when it has none), facing the arena centre.</summary>
    public static (double X, double Z, double Heading) SpawnPoint(SectorConfig sector, double seed = 0)
    {
        var baseX = sector.Base?.X ?? 0;
        var baseZ = sector.Base?.Z ?? 0;
        // Each seed step turns the ring by a fixed 2.39996 rad, so consecutive seeds land far
        // apart on the ring. Seed 0 puts the ship straight +Z of the base. A negative seed gives a
        // negative angle.
        var angle = (seed * 2.39996) % Tau;
        return (
            baseX + Math.Sin(angle) * SpawnRingRadius,
            baseZ + Math.Cos(angle) * SpawnRingRadius,
            sector.Base != null ? Math.Atan2(-baseX, -baseZ) : angle + Math.PI);
    }

    // The zones every spawn planner keeps clear of: the arrival disc and the sector's base.
    public static List<(double X, double Z, double Radius)> SpawnExclusions(SectorConfig sector)
    {
        var zones = new List<(double X, double Z, double Radius)>
        {
            // PLAYER_SPAWN_CLEAR: the pilot arrives at the centre Gateway - keep the
            // plan's combatants out of the whole arrival disc.
            (0, 0, 145),
        };
        var sectorBase = sector.Base;
        if (sectorBase != null)
        {
            zones.Add((sectorBase.X, sectorBase.Z, 290));
        }
        return zones;
    }

    /// <summary>The sector's protected lanes; empty on the Gateway hub.</summary>
    public static List<SafeLane> LanesOf(SectorConfig sector) => sector.Lanes ?? new List<SafeLane>();

    /// <summary>Whether a point sits in any protected lane, with an optional margin.</summary>
    public static bool InLane(SectorConfig sector, double x, double z, double margin = 0)
    {
        if (sector.Lanes == null)
        {
            return false;
        }
        foreach (var lane in sector.Lanes)
        {
            // The margin widens every lane on all four sides, and the edges are inclusive.
            if (x >= lane.X1 - margin && x <= lane.X2 + margin && z >= lane.Z1 - margin && z <= lane.Z2 + margin)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Yield multiplier for a kill - 1 plus the sector's yield bonus; safe lanes are flat 1.0.</summary>
    public static double YieldAt(SectorConfig sector, double x, double z)
    {
        var yieldBonus = sector.YieldBonus ?? 0;
        // A zero or negative bonus yields exactly 1, so a penalty is never applied. A bonus of
        // 0.25 outside lanes gives 1.25.
        return yieldBonus <= 0 || InLane(sector, x, z) ? 1 : 1 + yieldBonus;
    }

    #region Races, wingmen and allegiance

    /// <summary>Pilot race ids, in pilot-selection order (NORREREL.races).</summary>
    public static List<string> Races
    {
        get { return HullCatalog.Races; }
    }

    public static Dictionary<string, string> RaceLabel
    {
        get { return HullCatalog.RaceLabel; }
    }

    public static bool IsRace(string value)
    {
        return value == "aitarion" || value == "varkon" || value == "elexis";
    }

    /// <summary>Legacy race tokens map to their current race; current tokens return unchanged. Pure token map - no Sectors table involved.</summary>
    public static string CanonicalRace(string? value) => value != null && HullCatalog.LegacyRaces.TryGetValue(value, out var canonical) ? canonical : value;

    public static bool IsRace(JsonElement value)
    {
        return value.ValueKind == JsonValueKind.String && IsRace(value.GetString());
    }

    /// <summary>Hull classes, in town-screen row order (NORREREL.classes).</summary>
    public static List<string> ShipClasses
    {
        get { return HullCatalog.ShipClasses; }
    }

    public static Dictionary<string, string> ClassLabel
    {
        get { return HullCatalog.ClassLabel; }
    }

    public static Dictionary<string, string> ClassSummary
    {
        get { return HullCatalog.ClassSummary; }
    }

    public static bool IsShipClass(string? value)
    {
        return value != null && ShipClasses.Contains(value);
    }

    public static bool IsShipClass(JsonElement value)
    {
        return value.ValueKind == JsonValueKind.String && IsShipClass(value.GetString());
    }

    public static Dictionary<string, HullMarketEntry> HullMarket
    {
        get { return HullCatalog.HullMarket; }
    }

    // The default hull table (DEFAULT_HULLS mirrored).
    public static List<ShipConfig> DefaultHulls
    {
        get { return HullCatalog.DefaultHulls; }
    }

    /// <summary>Every installed hull.</summary>
    public static List<ShipConfig> Ships
    {
        get { return HullCatalog.Ships; }
        set { HullCatalog.Ships = value; }
    }

    public static List<ShipConfig> Aitarion
    {
        get { return HullCatalog.Aitarion; }
        set { HullCatalog.Aitarion = value; }
    }

    public static List<ShipConfig> Varkon
    {
        get { return HullCatalog.Varkon; }
        set { HullCatalog.Varkon = value; }
    }

    public static List<ShipConfig> Elexis
    {
        get { return HullCatalog.Elexis; }
        set { HullCatalog.Elexis = value; }
    }

    /// <summary>Hosts and map backends register a rebuild step here, run in order by
    /// InstallHulls (WORLD_HULLS' _hullListeners).</summary>
    public static void OnHullsInstalled(System.Action rebuild)
    {
        HullCatalog.HullListeners.Add(rebuild);
    }

    /// <summary>Installs the hull list and its per-race splits (NORREREL.installHulls), then
    /// runs the registered rebuild steps in order.</summary>
    public static void InstallHulls(List<ShipConfig> hulls)
    {
        // All four lists are assigned before any listener runs, so rebuild steps always see a
        // consistent split.
        Ships = hulls;
        Aitarion = hulls.Where(hull => hull.Race == "aitarion").ToList();
        Varkon = hulls.Where(hull => hull.Race == "varkon").ToList();
        Elexis = hulls.Where(hull => hull.Race == "elexis").ToList();
        // The listener list is copied first, so a listener that registers another during
        // notification does not change the collection being iterated.
        foreach (var notify in HullCatalog.HullListeners.ToList())
        {
            notify();
        }
    }

    /// <summary>Legacy fixed-race hull ids map to their race and class (NORREREL.legacyHulls).
    /// Pure token map, no Sectors involved.</summary>
    public static Dictionary<string, PilotChoice> LegacyHulls
    {
        get { return HullCatalog.LegacyHulls; }
    }

    public static ShipConfig HullFor(string race, string shipClass)
    {
        var hull = Ships.FirstOrDefault(candidate => candidate.Race == race && candidate.ShipClass == shipClass);
        if (hull == null)
        {
            throw new Exception("No hull for " + race + "/" + shipClass);
        }
        return hull;
    }

    public static ShipConfig StarterShip()
    {
        return HullFor("aitarion", "warrior");
    }

    public static List<ShipConfig> HullsForRace(string race)
    {
        // This throws if any hull class lacks a hull for the race.
        return ShipClasses.Select(shipClass => HullFor(race, shipClass)).ToList();
    }

    public static ShipConfig ShipById(string id)
    {
        var ship = Ships.FirstOrDefault(candidate => candidate.Id == id);
        if (ship == null)
        {
            throw new Exception("Unknown ship \"" + id + "\"");
        }
        return ship;
    }

    public static ShipConfig? FindShip(string? id)
    {
        if (id == null)
        {
            return null;
        }
        return Ships.FirstOrDefault(ship => ship.Id == id);
    }

    public static ShipConfig? FindShip(JsonElement id)
    {
        if (id.ValueKind != JsonValueKind.String)
        {
            return null;
        }
        return FindShip(id.GetString());
    }

    /// <summary>The race AND class a shipId denotes, or null (NORREREL.ownerOf): the current id table
    /// plus the frozen legacy fixed-race ids.</summary>
    public static PilotChoice? OwnerOf(string? id)
    {
        var ship = FindShip(id);
        if (ship != null)
        {
            return new PilotChoice { Race = ship.Race, ShipClass = ship.ShipClass };
        }
        // The current hull table is checked before the legacy map, so an id present in both
        // resolves to the current hull.
        return id != null && LegacyHulls.TryGetValue(id, out PilotChoice result) ? result : null;
    }

    public static PilotChoice? OwnerOf(JsonElement id)
    {
        return id.ValueKind != JsonValueKind.String ? null : OwnerOf(id.GetString());
    }

    /// <summary>shipPerks: a hull's non-neutral multipliers as town-bonus lines (the
    /// neutral Warrior's empty).</summary>
    public static List<ShipPerk> ShipPerks(ShipConfig config)
    {
        var perks = new List<ShipPerk>();
        if (config.LootMagnet > 0)
        {
            perks.Add(new ShipPerk { Kind = "magnet", Value = config.LootMagnet });
        }
        if (config.PayoutBonus > 1)
        {
            // Perks are whole percents. A payout of 1.15 gives 15, and a cadence of 0.8 gives
            // fasterRockets 20.
            perks.Add(new ShipPerk { Kind = "payout", Value = JsNumbers.Round((config.PayoutBonus - 1) * 100) });
        }
        if (config.RocketCadence < 1)
        {
            perks.Add(new ShipPerk { Kind = "fasterRockets", Value = JsNumbers.Round((1 - config.RocketCadence) * 100) });
        }
        if (config.RocketCadence > 1)
        {
            perks.Add(new ShipPerk { Kind = "slowerRockets", Value = JsNumbers.Round((config.RocketCadence - 1) * 100) });
        }
        return perks;
    }

    #endregion

    public static void StepShip(ShipState state, MovementConfig cfg, double dt, SectorBounds bounds)
    {
        // Speed is recomputed from zero every step, with no carried momentum. A ship without a
        // target stops dead.
        var vel = 0.0;

        if (state.HasTarget)
        {
            var dx = state.TargetX - state.X;
            var dz = state.TargetZ - state.Z;
            var dist = JsNumbers.Hypot(dx, dz);
            var want = Math.Atan2(dx, dz);

            // Turn toward want at the ship's turn rate (capped).
            state.Heading = MoveAngleToward(state.Heading, want, cfg.TurnRate * dt);

            // Cruise at the top speed, slowed while facing off so the turn
            // stays tight instead of looping around the target.
            var off = AngleDelta(state.Heading, want);
            vel = cfg.MaxSpeed;
            var sinOff = Math.Abs(Math.Sin(off));
            // Below this threshold the ship faces the target and the division would blow up, so
            // the speed stays at MaxSpeed.
            if (sinOff > 0.0001)
            {
                // A ship turning at TurnRate with speed v circles with radius v / TurnRate. To
                // pass through a target at distance dist while off by angle off, that radius must
                // be at most dist / (2·sin off). The 0.7 factor keeps a margin under that limit.
                vel = Math.Min(vel, 0.7 * dist * cfg.TurnRate / (2 * sinOff));
            }

            // Snap only when nearly facing (under 0.05 rad) and this step would reach or pass the
            // target. Otherwise the ship would overshoot and turn back.
            if (Math.Abs(off) < 0.05 && dist <= vel * dt)
            {
                // We face (nearly) dead on target: land exactly.
                state.X = state.TargetX;
                state.Z = state.TargetZ;
                state.HasTarget = false;
                vel = 0;
            }
            else if (Math.Abs(off) >= 0.05 && dist <= cfg.ArriveRadius)
            {
                // Inside the arrival radius while still facing off: stop
                // instead of orbiting the target.
                state.HasTarget = false;
                vel = 0;
            }
        }

        state.Vel = vel;

        // Advance along the facing axis.
        if (state.Vel > 0)
        {
            var step = state.Vel * dt;
            state.X += Math.Sin(state.Heading) * step;
            state.Z += Math.Cos(state.Heading) * step;
        }

        // The pocket's edge stops the ship dead rather than bouncing or
        // teleporting it back - the player steers back by hand.
        state.X = Clamp(state.X, -bounds.HalfX, bounds.HalfX);
        state.Z = Clamp(state.Z, -bounds.HalfZ, bounds.HalfZ);
    }

    public static void FaceShip(ShipState state, MovementConfig cfg, double dt,
        double? lockBearing)
    {
        // Aim at the lock's bearing; otherwise the head relaxes onto the hull.
        var want = lockBearing ?? state.Heading;

        // The ship's head chases the target bearing faster than the hull
        // turns, so a locked ship keeps the lock centred while it curves.
        state.Yaw = MoveAngleToward(state.Yaw, want, cfg.TurnRate * 1.7 * dt);
    }

    public static void SetMoveTarget(ShipState state, double x, double z, SectorBounds bounds)
    {
        // The target is clamped to the same bounds StepShip clamps the position to, so a ship can
        // actually reach it and clear HasTarget.
        state.TargetX = Clamp(x, -bounds.HalfX, bounds.HalfX);
        state.TargetZ = Clamp(z, -bounds.HalfZ, bounds.HalfZ);
        state.HasTarget = true;
    }

    public static void ClearMoveTarget(ShipState state)
    {
        state.HasTarget = false;
    }

    /// <summary>The roomier play area around a sector's trace bounds (WORLD_BOUNDS).</summary>
    public static SectorBounds PlayerBoundsOf(SectorBounds map) =>
        PilotBounds.GetValue(map, WidenBounds);

    /// <summary>How far a position sits past the sector's trace bounds, in px.</summary>
    public static double OutsideBy(double x, double z, SectorBounds map)
    {
        var outX = Math.Max(0, Math.Abs(x) - map.HalfX);
        var outZ = Math.Max(0, Math.Abs(z) - map.HalfZ);
        // Past on one axis only, this is that axis's overshoot. Past on both, it is the
        // straight-line distance to the nearest corner of the bounds.
        return outX != 0 ? outZ != 0 ? JsNumbers.Hypot(outX, outZ) : outX : outZ;
    }

    /// <summary>The out-of-bounds burn for one pilot: a share of the
    /// max hull that ramps with how far past the bounds the hull sits, never below the floor.</summary>
    public static double OutOfBoundsDps(double maxHull, double outside)
    {
        // The ramp is 2% of max hull per second for every 100 px past the bounds. At 500 px past,
        // a 1000-hull ship burns 100/s unless the floor is higher.
        return outside <= 0 ? 0 : maxHull * Math.Max(OutOfBoundsBurnFloor, 0.02 * outside / 100);
    }

    /// <summary>A sector's initial spawn plan: one entry per SECTOR_SPAWNS
    /// index; every 5th draw of a non-species kind comes out elite. Coordinates are random
    /// inside the pocket, re-rolled until clear of the spawn exclusions and safe lanes. Zektors
    /// draw inside their nest box when the sector installs one. Deterministic
    /// per sector, so the client can mirror the field.</summary>
    public static List<SpawnPlan> PlanSpawns(SectorConfig sector)
    {
        // The seed depends only on the sector id, and every draw below (x, z, any re-rolls, then
        // phase) comes from this one stream in plan order. Changing the number or order of draws
        // moves every later hostile and breaks the client's mirrored field.
        var random = Mulberry32(45477u ^ SpawnHashing.HashString(sector.Id));
        var bounds = BoundsOf(sector);
        // Each exclusion radius is capped at InnerRadius(bounds) − 60 so no zone outgrows the draw
        // area. The do/while below has no attempt limit, so some point must stay outside every
        // zone and lane or it never ends.
        var cap = InnerRadius(bounds) - 60;
        var zones = SpawnExclusions(sector)
            .Select(zone => (zone.X, zone.Z, Radius: Math.Min(zone.Radius, cap)))
            .ToList();
        var plan = new List<SpawnPlan>();
        var levelTotals = new Dictionary<double, double>();
        var row = 0;
        foreach (var kind in SectorSpawns(sector))
        {
            // level is this kind's 0-based draw count so far. level % 5 == 4 marks the 5th, 10th,
            // 15th... copy of a kind, and only for rows whose Species is null.
            var level = levelTotals.TryGetValue(kind, out var known) ? known : 0;
            levelTotals[kind] = level + 1;
            // row only advances for zektors, so the n-th zektor takes nest box n modulo the
            // sector's box count.
            var nest = EnemyRoster[(int)kind].Species == "zektor"
            ? ZektorBox(sector, row++, bounds, 60) : null;
            double x, z;
            do
            {
                x = (random() * 2 - 1) * (bounds.HalfX - 60);
                z = (random() * 2 - 1) * (bounds.HalfZ - 60);
                if (nest != null)
                {
                    // Map the pocket draw onto the nest box.
                    x = nest.MinX + (x / (bounds.HalfX - 60) + 1) / 2 * (nest.MaxX - nest.MinX);
                    z = nest.MinZ + (z / (bounds.HalfZ - 60) + 1) / 2 * (nest.MaxZ - nest.MinZ);
                }
            } while (zones.Any(zone => JsNumbers.Hypot(x - zone.X, z - zone.Z) < zone.Radius) ||
            InLane(sector, x, z));
            plan.Add(new SpawnPlan
            {
                Kind = kind,
                Elite = EnemyRoster[(int)kind].Species == null && level % 5 == 4,
                X = x,
                Z = z,
                Phase = random() * Math.PI * 2,
            });
        }
        // Escorts are appended after every planned hostile, so the Guards indices they carry point
        // at entries that never move.
        AddEscorts(plan);
        return plan;
    }

    /// <summary>The sector's zektor-nest box for a roster ordinal, clipped
    /// to the pocket;
    /// null when the sector installed no roomy boxes (legacy rows)</summary>
    public static RoamBox? ZektorBox(SectorConfig sector, int ordinal, SectorBounds bounds, double margin)
    {
        var boxes = sector.ZektorBoxes;
        if (boxes == null || boxes.Count == 0)
        {
            return null;
        }
        var box = boxes[ordinal % boxes.Count];
        return new RoamBox
        {
            MinX = Math.Max(box.MinX, -bounds.HalfX + margin),
            MaxX = Math.Min(box.MaxX, bounds.HalfX - margin),
            MinZ = Math.Max(box.MinZ, -bounds.HalfZ + margin),
            MaxZ = Math.Min(box.MaxZ, bounds.HalfZ - margin),
        };
    }

    // Every zektor gets a ring of EscortsPerZektor escorts of its own variant's escort row
    // (the plain escort row when it has none), guarding it from its spawn point.
    private static void AddEscorts(List<SpawnPlan> plan)
    {
        // Without a plain escort row no zektor gets escorts, including zektors whose variant has
        // its own escort row.
        var tier = EnemyRoster.FindIndex(config => config.Species == "escort" && string.IsNullOrEmpty(config.Variant));
        if (tier < 0)
        {
            return;
        }
        // Zektor indices are collected before anything is appended, so the loop below never scans
        // the escorts it adds.
        var bosses = new List<int>();
        for (var index = 0; index < plan.Count; index++)
        {
            if (EnemyRoster[(int)plan[index].Kind].Species == "zektor")
            {
                // Every zektor crest - no per-form guard gating (NORREREL.addEscorts mirrored).
                bosses.Add(index);
            }
        }
        foreach (var bossIndex in bosses)
        {
            var boss = plan[bossIndex];
            var form = EnemyRoster[(int)boss.Kind].Variant;
            var minForm = string.IsNullOrEmpty(form) ? tier : EnemyRoster.FindIndex(config => config.Species == "escort" && config.Variant == form);
            // A zektor variant with no matching escort row falls back to the plain escort row.
            var kind = minForm >= 0 ? minForm : tier;
            for (var wave = 0; wave < EscortsPerZektor; wave++)
            {
                // Escorts are spaced 2π/15 (24°) apart whatever EscortsPerZektor is, so more than
                // 15 escorts overlap.
                plan.Add(new SpawnPlan
                {
                    Kind = kind,
                    Elite = false,
                    X = boss.X,
                    Z = boss.Z,
                    Phase = wave / 15.0 * Math.PI * 2,
                    Guards = bossIndex,
                });
            }
        }
    }

    /// <summary>Resolve a recorded spawn entry into its live hostile config:
    /// entries with hull/bite overrides or a Rex flag are tuned; piloted entries fly the
    /// hull that shares the roster row's model; elites of non-boss rows roll the elite config.</summary>
    public static EnemyConfig ConfigFor(SpawnPlan entry)
    {
        var @base = EnemyRoster[(int)entry.Kind];
        // Tuned overrides are checked first, then piloted hulls, then elites. A piloted entry with
        // no hull sharing its model falls through to the elite/base choice.
        if (entry.Hull != null || entry.Bite != null || entry.Rex == true)
        {
            return TunedConfig(@base, entry);
        }
        if (entry.Pilot != null)
        {
            var flown = Ships.FirstOrDefault(candidate => candidate.Model == @base.Model);
            if (flown != null)
            {
                return RivalFlownBy(@base, flown, entry.Pilot);
            }
        }
        return entry.Elite && @base.Boss != true ? EliteConfig(@base) : @base;
    }

    /// <summary>The distinct enemy models a sector draws from, in spawn order.</summary>
    public static List<string> ModelsFor(SectorConfig sector)
    {
        var models = new List<string>();
        var seen = new HashSet<string>();
        foreach (var index in SectorSpawns(sector))
        {
            var model = EnemyRoster[(int)index].Model;
            if (seen.Add(model))
            {
                models.Add(model);
            }
        }
        return models;
    }

    #region Star portal - the seal event arena

    public static StarPortalDef? StarPortalById(string id)
    {
        return StarPortalDefs.FirstOrDefault(def => def.Id == id);
    }

    /// <summary>The launch grace before an event wave is released onto the pocket:
    /// 15s on every third wave after the first (4, 7, 10, ...), else 10s.</summary>
    public static double StarPortalPauseBefore(double wave)
    {
        // Wave 4 gives (4 − 1) % 3 == 0, so 15 s. Waves 1, 2, 3 and 5 get 10 s.
        return wave > 1 && (wave - 1) % 3 == 0 ? 15 : 10;
    }

    /// <summary>Whether a sector is the star-portal seal event.</summary>
    public static bool IsStarPortal(SectorConfig sector)
    {
        return sector.StarPortal ?? false;
    }

    /// <summary>The sector a run id plays on (NORREREL.mapIdOf): the '#nonce' suffix is the
    /// pooled-entry match token and carries no sector data.</summary>
    public static string MapIdOf(string sectorId)
    {
        var nonce = sectorId.IndexOf('#');
        return nonce >= 0 ? sectorId.Substring(0, nonce) : sectorId;
    }

    /// <summary>The wing one race flies in one arena.</summary>
    public static string StarPortalWing(string race)
    {
        return race == "varkon" ? "v" : race == "elexis" ? "e" : "a";
    }

    /// <summary>Invaders in an event wave (NORREREL mirrored): 10, +5% per
    /// wave after the first.</summary>
    public static double PortalWaveCount(double wave)
    {
        // Wave 1 gives 10 and wave 11 gives 15. Waves below 1 are treated as wave 1.
        return JsNumbers.Round(10 * (1 + 0.05 * (Math.Max(1, wave) - 1)));
    }

    /// <summary>Invader strength factor: grows by
    /// StarPortalStrengthGrowth per wave after the first.</summary>
    public static double PortalWaveFactor(double wave)
    {
        return 1 + StarPortalStrengthGrowth * (Math.Max(1, wave) - 1);
    }

    /// <summary>Hull / bite of an invader at an event wave: the
    /// wave-1 values (10000 / 400) times the portal's factor and the wave's strength factor.</summary>
    public static double PortalWaveHull(StarPortalDef portal, double wave)
    {
        // For example, a portal Factor of 1.5 at wave 1 gives 15000 hull, and its Rex gets 45000.
        return JsNumbers.Round(10000 * portal.Factor * PortalWaveFactor(wave));
    }

    public static double PortalWaveBite(StarPortalDef portal, double wave)
    {
        return JsNumbers.Round(400 * portal.Factor * PortalWaveFactor(wave));
    }

    /// <summary>The rover species a wave draws: one per wave,
    /// cycling through StarPortalSpecies.</summary>
    public static string PortalSpeciesFor(double wave)
    {
        // The wave is clamped to 1 before taking the modulo, so wave 0 and wave 1 draw the same
        // species.
        return StarPortalSpecies[(int)((Math.Max(1, wave) - 1) % StarPortalSpecies.Count)];
    }

    /// <summary>The shared-instance spawn plan for one portal event wave:
    /// a Rex at StarPortalRexZ plus the wave's rovers in a ring around
    /// it, every piece tuned via the hull/bite overrides. Unknown portals, waves below 1 and
    /// wings without a roster row plan nothing.</summary>
    public static List<SpawnPlan> PlanPortalWave(string portalId, double wave, string wing)
    {
        var plan = new List<SpawnPlan>();
        var def = StarPortalById(portalId);
        if (def == null || wave < 1)
        {
            return plan;
        }
        // The wave's species row for this wing, falling back to the next species in the cycle.
        var kind = -1.0;
        // When this wing has no row for the wave's species, the next species in the cycle is
        // tried, and so on up to one full cycle.
        for (var offset = 0; offset < StarPortalSpecies.Count && kind < 0; offset++)
        {
            kind = RosterIndexOf(CreatureRowId(PortalSpeciesFor(wave + offset), wing));
        }
        if (kind < 0)
        {
            return plan;
        }
        var hull = PortalWaveHull(def, wave);
        var bite = PortalWaveBite(def, wave);
        var count = PortalWaveCount(wave);

        // The Rex: three times the wave's hull and bite.
        plan.Add(new SpawnPlan
        {
            Kind = kind,
            X = 0,
            Z = StarPortalRexZ,
            Phase = 0,
            Awake = true,
            Rex = true,
            Hull = hull * 3,
            Bite = bite * 3,
        });

        // count is a double, so index / count is a fraction of the full circle. The rovers ring
        // the Rex at radius ShadowStepBehind, and Guards = 0 relies on the Rex being added first.
        for (var index = 0; index < count; index++)
        {
            var angle = index / count * Math.PI * 2;
            plan.Add(new SpawnPlan
            {
                Kind = kind,
                X = Math.Cos(angle) * ShadowStepBehind,
                Z = StarPortalRexZ + Math.Sin(angle) * ShadowStepBehind,
                Phase = angle,
                // Guards the Rex (plan entry 0).
                Guards = 0,
                Awake = true,
                Hull = hull,
                Bite = bite,
            });
        }
        return plan;
    }

    /// <summary>What a player meets right now: nothing before wave 1,
    /// else the wave's roster.</summary>
    public static List<SpawnPlan> PortalField(PortalRunView? run)
    {
        return run == null || run.FieldWave < 1 ? new List<SpawnPlan>() : PlanPortalWave(run.Kind, run.FieldWave, run.Wing);
    }

    /// <summary>Resolve a recorded spawn entry into its live hostile config:
    /// the roster row's stats overridden by the entry's hull/bite, a faster fire cadence,
    /// a speed floor and an aggressive stance; no rocket, presence or elite, and a bounty of
    /// a tenth of the hull in XP. A Rex is relabelled and doubled in size.</summary>
    public static EnemyConfig TunedConfig(EnemyConfig @base, SpawnPlan plan)
    {
        var clone = @base.Clone();
        clone.MaxHealth = plan.Hull ?? @base.MaxHealth;
        clone.Weapon = new WeaponConfig
        {
            FireInterval = plan.Rex == true ? 1.1 : 0.85,
            Damage = plan.Bite ?? @base.Weapon.Damage,
            Speed = @base.Weapon.Speed,
            Range = @base.Weapon.Range,
            BoltLength = @base.Weapon.BoltLength,
            Muzzles = @base.Weapon.Muzzles,
        };
        clone.Rocket = null;
        // This only raises slow rows. At speed 24 the scale is 2, giving speed 48 and doubled
        // accel and brake. Rows at 48 or above keep a scale of 1.
        var movementScale = Math.Max(@base.Movement.MaxSpeed, 48) /
        Math.Max(1, @base.Movement.MaxSpeed);
        clone.Movement = new MovementConfig
        {
            MaxSpeed = @base.Movement.MaxSpeed * movementScale,
            Accel = @base.Movement.Accel * movementScale,
            Brake = @base.Movement.Brake * movementScale,
            TurnRate = @base.Movement.TurnRate,
            ArriveRadius = @base.Movement.ArriveRadius,
        };
        clone.Stance = "aggressive";
        clone.Presence = null;
        clone.Elite = null;
        // XP is read after the hull override, so a 30000-hull entry pays 3000 XP.
        clone.Bounty = new Bounty { Credits = 0, Xp = JsNumbers.Round(clone.MaxHealth * 0.1) };
        if (plan.Rex == true)
        {
            if (@base.Species != null)
            {
                clone.Label = CreatureDisplayName(@base.Species, "rex");
            }
            clone.Variant = "rex";
            clone.ModelScale = @base.ModelScale * 2;
            // Hit radius and health bar grow with the model.
            clone.HitRadius = @base.HitRadius * 2;
            clone.BarHeight = @base.BarHeight * 2;
            clone.Movement = new MovementConfig
            {
                MaxSpeed = clone.Movement.MaxSpeed,
                Accel = clone.Movement.Accel,
                Brake = clone.Movement.Brake,
                TurnRate = @base.Movement.TurnRate,
                ArriveRadius = @base.Movement.ArriveRadius,
            };
        }
        return clone;
    }

    public static (double X, double Z, double Heading) StarPortalArrival()
    {
        return (0, StarPortalArrivalZ, Math.PI);
    }

    /// <summary>A portal gate's live spot: 250 px ahead of
    /// the launch point along the heading, clear of the sector's nucleus base (the spot
    /// moves out when it lands near one) and of earlier gates, on a 260 px lattice
    /// (alternating sides), clamped to the pocket.</summary>
    public static (double X, double Z) PortalGateSpot(SectorConfig sector, double x, double z, double heading, IReadOnlyList<PortalGate>? others = null)
    {
        bool Clear(double cx, double cz)
        {
            return others == null || others.Count == 0 || others.All(gate => JsNumbers.Hypot(gate.X - cx, gate.Z - cz) >= StarPortalGateSpacing);
        }
        var bounds = BoundsOf(sector);
        var halfX = Math.Max(0, bounds.HalfX - StarPortalGateMargin);
        var halfZ = Math.Max(0, bounds.HalfZ - StarPortalGateMargin);
        var spotX = Clamp(x + Math.Sin(heading) * StarPortalGateReach, -halfX, halfX);
        var spotZ = Clamp(z + Math.Cos(heading) * StarPortalGateReach, -halfZ, halfZ);
        var spotHeading = heading;
        var nucleus = sector.Base;
        // A spot within 320 px of the nucleus is moved out along the line from the base toward the
        // arena centre, to BaseRadius + 250 from the base. A base at the origin pushes toward −Z.
        if (nucleus != null && JsNumbers.Hypot(spotX - nucleus.X, spotZ - nucleus.Z) < 320)
        {
            var length = JsNumbers.Hypot(nucleus.X, nucleus.Z);
            var tangentX = length > 0 ? -nucleus.X / length : 0.0;
            var tangentZ = length > 0 ? -nucleus.Z / length : -1.0;
            spotX = Clamp(nucleus.X + tangentX * (BaseRadius + 250), -halfX, halfX);
            spotZ = Clamp(nucleus.Z + tangentZ * (BaseRadius + 250), -halfZ, halfZ);
            spotHeading = Math.Atan2(tangentX, tangentZ);
        }
        if (others == null || others.Count == 0)
        {
            return (JsNumbers.Round(spotX), JsNumbers.Round(spotZ));
        }
        // (cos h, −sin h) is perpendicular to the facing direction (sin h, cos h), so the offsets
        // slide sideways across the heading.
        var sideX = Math.Cos(spotHeading);
        var sideZ = -Math.Sin(spotHeading);
        for (var step = 0; step <= 8; step++)
        {
            // Step 0 tests the spot itself. After that the offsets alternate +1, −1, +2, −2 ... up
            // to −4 spacings.
            var offset = StarPortalGateSpacing * Math.Ceiling(step / 2.0) * (step % 2 == 1 ? 1 : -1);
            var candidateX = Clamp(spotX + sideX * offset, -halfX, halfX);
            var candidateZ = Clamp(spotZ + sideZ * offset, -halfZ, halfZ);
            if (Clear(candidateX, candidateZ))
            {
                return (JsNumbers.Round(candidateX), JsNumbers.Round(candidateZ));
            }
        }
        // When none of the nine candidates is clear, the unshifted spot is returned even if it
        // sits near another gate.
        return (JsNumbers.Round(spotX), JsNumbers.Round(spotZ));
    }

    /// <summary>The inventory's gate for a portal id.</summary>
    public static PortalGate? PortalGateFor(Inventory inventory, string portalId)
    {
        return inventory.PortalGates.FirstOrDefault(gate => gate.Kind == portalId);
    }

    #endregion
}
