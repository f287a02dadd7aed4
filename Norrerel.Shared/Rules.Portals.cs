/*
 * Implements star-portal gameplay rules and the shared ship, vitals and projectile helpers.
 * Spinning deducts crystal and calls RollPortalSpin, which draws from the portals still short of
 * pieces; OpenStarPortal then consumes a full piece set and adds a gate that NearestPortalGate and
 * PortalEnterRefusal later look up. ReadPortalGate and ParsePortalGateKey rebuild saved gates, and
 * both pass wave and lives through GateProgress. ApplyDamage resets the SinceHit clock that
 * StepVitals reads to hold back shield recharge and to infer combat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.Json;

namespace Norrerel.Shared
{
    public static partial class Rules
    {
        /// <summary>
        /// Linear scan over gates in the given map only. The strict less-than keeps the first of
        /// two equally near gates. Returns null when no gate is in that map.
        /// </summary>
        public static PortalGate NearestPortalGate(Inventory inventory, string mapId, double x, double z)
        {
            PortalGate closest = null;
            double closestD = double.PositiveInfinity;
            foreach (PortalGate gate in inventory.PortalGates)
            {
                if (gate.Sector != mapId) continue;
                double d = JsNumbers.Hypot(gate.X - x, gate.Z - z);
                if (d < closestD) { closestD = d; closest = gate; }
            }
            return closest;
        }

        /// <summary>
        /// Replaces the first gate of the same Kind, otherwise appends. This keeps one gate per
        /// kind only if the list had that property already.
        /// </summary>
        public static void SetPortalGate(Inventory inventory, PortalGate gate)
        {
            int index = inventory.PortalGates.FindIndex(held => held.Kind == gate.Kind);
            if (index >= 0) inventory.PortalGates[index] = gate;
            else inventory.PortalGates.Add(gate);
        }

        /// <summary>
        /// Returns a refusal code, or null when entry is allowed. The check order decides which
        /// code is reported: a dead player with no gates gets "no-gate", not "not-alive".
        /// </summary>
        public static string PortalEnterRefusal(Inventory inventory, double level,
            string mapId, double x, double z, bool alive)
        {
            if (inventory.PortalGates.Count == 0) return "no-gate";
            if (!alive) return "not-alive";
            PortalGate gate = NearestPortalGate(inventory, mapId, x, z);
            // A null gate means the player's map has no gate. Otherwise the player must stand
            // within PortalRadius of the nearest one.
            if (gate == null || JsNumbers.Hypot(gate.X - x, gate.Z - z) > PortalRadius) return "not-at-gate";
            if (level < 15) return "level-too-low";
            return null;
        }

        public static double PortalPieces(Inventory inventory, string portalId)
        {
            // A portal with no stored entry counts as zero pieces.
            return inventory.PortalPieces.TryGetValue(portalId, out double value) ? value : 0;
        }
        public static List<StarPortalDef> PortalsTakingPieces(Inventory inventory)
        {
            // Keeps StarPortalDefs order, which the weighted pick in RollPortalSpin walks through.
            return StarPortalDefs.Where(def => PortalPieces(inventory, def.Id) < def.Pieces).ToList();
        }
        public static PortalSpin RollPortalSpin(Inventory inventory, Func<double> rng)
        {
            // The first draw gives a 30% chance of a piece. When every portal already has its full
            // piece count, the spin falls through to a laser prize instead.
            if (rng() < 0.30)
            {
                var open = PortalsTakingPieces(inventory);
                if (open.Count > 0)
                {
                    // Weighted pick, for example weights 3 and 1 with draw 0.875: pick = 3.5,
                    // which is not below 3, so it drops to 0.5, which is below 1, and the second
                    // portal wins. The last entry is the fallback in case rounding leaves pick
                    // above every weight.
                    double total = open.Sum(def => def.Weight);
                    double pick = rng() * total;
                    StarPortalDef chosen = open[open.Count - 1];
                    foreach (StarPortalDef def in open)
                    {
                        if (pick < def.Weight) { chosen = def; break; }
                        pick -= def.Weight;
                    }
                    return new PortalSpin { Piece = chosen.Id, Count = 1 };
                }
            }
            // Same weighted walk over prize tiers; the last tier is the fallback.
            double prizeTotal = StarPortalPrizeWeights.Sum();
            double pickPrize = rng() * prizeTotal;
            int tier = StarPortalPrizeTiers.Length - 1;
            for (int index = 0; index < StarPortalPrizeTiers.Length; index++)
            {
                if (pickPrize < StarPortalPrizeWeights[index]) { tier = index; break; }
                pickPrize -= StarPortalPrizeWeights[index];
            }
            double max = StarPortalPrizeMax[tier];
            // En az %40; alt taban 10.
            double spread = 0.4 + 0.6 * rng();
            // Rounds to a multiple of 10 and then clamps to the range [10, max]. For example, max
            // 500 with a draw of 0.5 gives spread 0.7, so 350. Max 30 with spread 0.4 gives 12,
            // which rounds to 10. If max is below 10, Count becomes max.
            double scaled = Math.Max(10, JsNumbers.Round(max * spread / 10) * 10);
            return new PortalSpin { Tier = StarPortalPrizeTiers[tier], Count = Math.Min(max, scaled) };
        }
        /// <summary>
        /// Runs a batch of spins at 100 crystal each. The whole batch cost is checked before any
        /// spin, so the per-spin deductions below cannot overdraw. Spin holds the last result;
        /// Spins is set only for batches.
        /// </summary>
        public static DepotResult SpinStarPortal(DepotContext context, double times = 1)
        {
            if (context.Random == null) return new DepotResult { Ok = false, Failure = "no-random" };
            // Exact double match: times must equal one of the listed batch sizes.
            if (!StarPortalSpinBatches.Contains(times)) return new DepotResult { Ok = false, Failure = "bad-quantity" };
            const double cost = 100.0;
            double total = cost * times;
            if (context.Wallet.Crystal < total) return new DepotResult { Ok = false, Failure = "not-enough-crystal" };
            var results = new List<PortalSpin>();
            string label = "";
            for (int index = 0; index < times; index++)
            {
                // Pieces gained earlier in the same batch count here. A portal that reaches its
                // piece count mid-batch leaves the piece pool for later spins.
                PortalSpin spin = RollPortalSpin(context.Inventory, context.Random);
                context.Wallet.Crystal -= cost;
                if (spin.Piece != null)
                {
                    context.Inventory.PortalPieces[spin.Piece] = PortalPieces(context.Inventory, spin.Piece) + 1;
                    label = StarPortalById(spin.Piece).Label + " parçası";
                }
                else
                {
                    // Laser prizes are credited through GrantLaserRounds with the rolled tier and
                    // count.
                    GrantLaserRounds(context.Inventory, spin.Tier, spin.Count);
                    label = "L" + JsNumbers.Str(spin.Tier) + " ×" + JsNumbers.Str(spin.Count);
                }
                results.Add(spin);
            }
            // A batch reports only its spin count, replacing the last spin's label.
            if (times > 1) label = JsNumbers.Str(times) + " çevirme";
            return new DepotResult { Ok = true, Spent = total, Label = label, Spin = results[results.Count - 1], Spins = times > 1 ? results : null };
        }

        public static DepotResult BuyCrystal(DepotContext context, double count)
        {
            // Count must be a positive integer no larger than the last entry of CrystalBatches.
            if (!JsNumbers.IsInteger(count) || count <= 0 || count > CrystalBatches[CrystalBatches.Length - 1])
                return new DepotResult { Ok = false, Failure = "bad-quantity" };
            // Each crystal costs 200 stars. Five crystals cost 1000 stars, so one 100-crystal spin
            // costs 20000 stars.
            double cost = count * 200;
            if (context.Wallet.Stars < cost) return new DepotResult { Ok = false, Failure = "too-poor" };
            context.Wallet.Stars -= cost;
            context.Wallet.Crystal += count;
            return new DepotResult { Ok = true, Spent = cost, Label = "Kristal ×" + JsNumbers.Str(count) };
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned. On success the portal's
        /// pieces are consumed and a gate is placed in the home sector of the player's race, with
        /// "aitarion" used when Race is null. Nothing is spent.
        /// </summary>
        public static DepotResult OpenStarPortal(DepotContext context, string portalId)
        {
            StarPortalDef def = StarPortalById(portalId);
            if (def == null) return new DepotResult { Ok = false, Failure = "unknown-item" };
            if (context.Level < 15) return new DepotResult { Ok = false, Failure = "level-too-low" };
            // Busy if a gate of this kind already exists or this portal is the one currently
            // running.
            if (PortalGateFor(context.Inventory, def.Id) != null || context.PortalRunning == def.Id)
                return new DepotResult { Ok = false, Failure = "portal-busy" };
            if (PortalPieces(context.Inventory, def.Id) < def.Pieces)
                return new DepotResult { Ok = false, Failure = "pieces-short" };
            if (!context.Alive) return new DepotResult { Ok = false, Failure = "not-alive" };
            if (context.UnderAttack) return new DepotResult { Ok = false, Failure = "under-attack" };
            SectorConfig home = HomeSectorFor(context.Race ?? "aitarion");
            var models = context.Inventory.PortalGates.Where(gate => gate.Sector == home.Id).ToList();
            // Konum burada üretilir ve kapıya yazılı gelir.
            (double x, double z) = context.SectorId == home.Id
                ? PortalGateSpot(home, context.X, context.Z, context.Heading, models)
                : PortalGateSpot(home, home.Base?.X ?? 0, home.Base?.Z ?? 0, 0, models);
            // Removes the whole piece entry, not just def.Pieces pieces. The new gate keeps its
            // default Wave and Lives.
            context.Inventory.PortalPieces.Remove(def.Id);
            context.Inventory.PortalGates.Add(new PortalGate
            {
                Kind = def.Id,
                Sector = home.Id,
                X = x,
                Z = z,
            });
            return new DepotResult { Ok = true, Spent = 0, Label = def.Label };
        }

        /// <summary>
        /// Keeps only known portal ids with numeric values. Values are floored, dropped if not
        /// positive, and capped at the portal's piece count: 7.9 against a requirement of 5 becomes
        /// 5. Anything other than a JSON object yields an empty map.
        /// </summary>
        public static Dictionary<string, double> ReadPortalPieces(JsonElement raw)
        {
            var pieces = new Dictionary<string, double>();
            if (raw.ValueKind != JsonValueKind.Object) return pieces;
            foreach (JsonProperty entry in raw.EnumerateObject())
            {
                StarPortalDef def = StarPortalById(entry.Name);
                if (def == null) continue;
                if (entry.Value.ValueKind != JsonValueKind.Number) continue;
                double amount = Math.Floor(entry.Value.GetDouble());
                if (!double.IsFinite(amount) || amount <= 0) continue;
                // Stored under def.Id, so a later duplicate of the same portal overwrites an
                // earlier one.
                pieces[def.Id] = Math.Min(def.Pieces, amount);
            }
            return pieces;
        }
        public static List<PortalGate> ReadPortalGates(JsonElement list, JsonElement single)
        {
            var gates = new List<PortalGate>();
            // An array list takes priority, and only the first gate of each kind is kept. Any
            // other list value falls back to the single entry.
            if (list.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement entry in list.EnumerateArray())
                {
                    PortalGate gate = ReadPortalGate(entry);
                    if (gate != null && gates.All(held => held.Kind != gate.Kind)) gates.Add(gate);
                }
            }
            else
            {
                PortalGate gate = ReadPortalGate(single);
                if (gate != null) gates.Add(gate);
            }
            return gates;
        }
        public static PortalGate ReadPortalGate(JsonElement raw)
        {
            // Every required field must be present with the right JSON type, otherwise the result
            // is null.
            if (raw.ValueKind != JsonValueKind.Object) return null;
            if (!raw.TryGetProperty("kind", out JsonElement rawKind) || rawKind.ValueKind != JsonValueKind.String) return null;
            if (!raw.TryGetProperty("sector", out JsonElement rawSector) || rawSector.ValueKind != JsonValueKind.String) return null;
            if (!raw.TryGetProperty("x", out JsonElement rawX) || rawX.ValueKind != JsonValueKind.Number) return null;
            if (!raw.TryGetProperty("z", out JsonElement rawZ) || rawZ.ValueKind != JsonValueKind.Number) return null;
            StarPortalDef def = StarPortalById(rawKind.GetString());
            string map = rawSector.GetString();
            // The sector must match a known entry in Sectors.
            if (def == null || !Sectors.Any(entry => entry.Id == map)) return null;
            double x = rawX.GetDouble(), z = rawZ.GetDouble();
            if (!double.IsFinite(x) || !double.IsFinite(z)) return null;
            double wave = raw.TryGetProperty("wave", out JsonElement rawWave) && rawWave.ValueKind == JsonValueKind.Number
                ? rawWave.GetDouble() : 0;
            double lives = raw.TryGetProperty("lives", out JsonElement rawLives) && rawLives.ValueKind == JsonValueKind.Number
                ? rawLives.GetDouble() : 0;
            // Coordinates are rounded on load; wave and lives default to 0 and are then checked by
            // GateProgress.
            return GateProgress(new PortalGate { Kind = def.Id, Sector = map, X = JsNumbers.Round(x), Z = JsNumbers.Round(z) }, def, wave, lives);
        }
        /// <summary>Kapının kaçıncı dalgada olduğunu taşır; geçersiz değerler
        /// sıfırlanır.</summary>
        public static PortalGate GateProgress(PortalGate gate, StarPortalDef portal, double wave, double lives)
        {
            // Values are floored first. Wave and lives are kept or reset together: wave 2.7 with
            // lives 3 stays 2/3, while lives 0 zeroes both.
            wave = double.IsFinite(wave) ? Math.Floor(wave) : 0;
            lives = double.IsFinite(lives) ? Math.Floor(lives) : 0;
            bool valid = wave >= 1 && wave <= portal.Waves && lives >= 1 && lives <= 3;
            gate.Wave = valid ? wave : 0;
            gate.Lives = valid ? lives : 0;
            return gate;
        }
        public static string PortalGateKey(PortalGate gate)
        {
            // Builds kind@sector@x@z with rounded coordinates, adding @wave@lives only when a wave
            // is active, so a key has either 4 or 6 parts.
            return gate.Kind + "@" + gate.Sector + "@" + JsNumbers.Str(JsNumbers.Round(gate.X)) + "@" + JsNumbers.Str(JsNumbers.Round(gate.Z)) +
                (gate.Wave > 0 ? "@" + JsNumbers.Str(gate.Wave) + "@" + JsNumbers.Str(gate.Lives) : "");
        }
        public static PortalGate ParsePortalGateKey(string key)
        {
            string[] parts = key.Split('@');
            // Any other part count is rejected.
            if (parts.Length != 4 && parts.Length != 6) return null;
            StarPortalDef def = StarPortalById(parts[0]);
            if (def == null || !Sectors.Any(entry => entry.Id == parts[1])) return null;
            if (!double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ||
                !double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double z)) return null;
            double wave = 0, lives = 0;
            if (parts.Length == 6)
            {
                // TryParse leaves 0 on failure, so GateProgress then clears both progress values.
                double.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out wave);
                double.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out lives);
            }
            // Unlike ReadPortalGate, this keeps the kind text as given and does not round the
            // coordinates.
            return GateProgress(new PortalGate { Kind = parts[0], Sector = parts[1], X = x, Z = z }, def, wave, lives);
        }

        public static double ClampTier(double value)
        {
            // Floors and clamps to the range 0..100: 37.9 becomes 37, -2 becomes 0, 250 becomes
            // 100. NaN and both infinities return 0, because the finite check runs before the cap.
            double tier = Math.Floor(value);
            if (!double.IsFinite(tier) || tier < 0) return 0;
            return Math.Min(100, tier);
        }
        public static double ClampTier(double? value) { return ClampTier(value ?? double.NaN); }   // null maps to 0
        /// <summary>
        /// Any other object is converted through NumberLadders.ToNumber before clamping.
        /// </summary>
        public static double ClampTier(object value) { return ClampTier(NumberLadders.ToNumber(value)); }

        public static double UpgradeCost(double tier, double @base = ShipTierBase)
        {
            // Tiers outside 1..100 cost nothing. Tier 1 costs base, and each later tier multiplies
            // by TierGrowth. Tier is not floored here.
            if (tier < 1 || tier > 100) return 0;
            return JsNumbers.Round(@base * Math.Pow(TierGrowth, tier - 1));
        }
        /// <summary>Points needed to reach <paramref name="tier"/> from tier 0.</summary>
        public static double TotalSpent(double tier, double @base = ShipTierBase) { return NumberLadders.Ladder(@base)[(int)ClampTier(tier)]; }
        public static bool CanUpgrade(double tier, double points, double @base = ShipTierBase) { return false; }
        public static TierClimb ClimbTiers(double tier, double points, double @base = ShipTierBase)
        {
            return new TierClimb { Tier = ClampTier(tier), Points = Math.Max(0, Math.Floor(points)) };
        }
        public static double TierDamage(double tier) { return 1 + ClampTier(tier) * 0; }

        /// <summary>Initial ship state: sector origin, axis-aligned, stationary.</summary>
        public static ShipState CreateShipState(double x = 0, double z = 0, double yaw = 0)
        {
            // The target starts at the spawn point with HasTarget false; Heading and Yaw both
            // start at yaw.
            return new ShipState { X = x, Z = z, Heading = yaw, Yaw = yaw, Vel = 0,
                                   TargetX = x, TargetZ = z, HasTarget = false };
        }
        /// <summary>Copies ship state into an existing instance.</summary>
        public static ShipState CopyShipState(ShipState from, ShipState into = null)
        {
            // With no destination, a fresh Clone is returned instead of writing in place.
            if (into == null) return from.Clone();
            into.X = from.X; into.Z = from.Z; into.Heading = from.Heading; into.Yaw = from.Yaw;
            into.Vel = from.Vel; into.TargetX = from.TargetX; into.TargetZ = from.TargetZ;
            into.HasTarget = from.HasTarget;
            return into;
        }

        /// <summary>Recharge rate: 30 second full recharge from an empty pool.</summary>
        public static double RecoveryRate(double pool) { return Math.Max(0, pool) / 30; }

        public static VitalsState CreateVitals(VitalsConfig cfg)
        {
            // SinceHit starts at ShieldDelay, so StepVitals neither delays shield recharge nor
            // infers combat on the first tick.
            return new VitalsState { Hull = cfg.MaxHull, Shield = cfg.MaxShield, SinceHit = cfg.ShieldDelay };
        }

        /// <summary>Restores hull and shield without recreating the state object.</summary>
        public static void ResetVitals(VitalsState state, VitalsConfig cfg)
        {
            state.Hull = cfg.MaxHull; state.Shield = cfg.MaxShield; state.SinceHit = cfg.ShieldDelay;
        }

        /// <summary>Rolls a hit against the ship: shield drains first, overflow
        /// reaches the hull; <paramref name="pierce"/> bypasses shield and
        /// <paramref name="absorb"/> shaves the overflow before it lands. Resets
        /// the shield recharge clock.</summary>
        public static DamageResult ApplyDamage(VitalsState state, double amount, double pierce = 0, double absorb = 0)
        {
            // At least 30% of every hit bypasses the shield. With amount 100, pierce 0, shield 50
            // and hull 200: 30 pierces and 70 is glancing, the shield takes 50, and 50 reaches the
            // hull. With shield 100 and absorb 0.5: the shield takes 70 and is left at 30; the
            // overflow of 30 has 15 soaked, leaving the shield at 15 and the hull losing 15.
            state.SinceHit = 0;
            double pierced = Math.Max(0, Math.Min(1, 0.3 + Math.Max(0, pierce))) * amount;
            double glancing = amount - pierced;
            double shieldLost = Math.Min(state.Shield, glancing);
            state.Shield -= shieldLost;
            double overflow = glancing - shieldLost + pierced;
            if (absorb > 0 && overflow > 0 && state.Shield > 0)
            {
                double soaked = Math.Min(state.Shield, overflow * Math.Max(0, Math.Min(1, absorb)));
                state.Shield -= soaked; shieldLost += soaked; overflow -= soaked;
            }
            double hullLost = Math.Min(state.Hull, overflow);
            state.Hull -= hullLost;
            return new DamageResult { ShieldLost = shieldLost, HullLost = hullLost, Destroyed = state.Hull <= 0 };
        }

        /// <summary>Per-tick vitals recovery: shield trickle after the recharge
        /// cooldown, hull repair while not in combat, both scaled by the context
        /// multipliers on <see cref="Recovery"/>.</summary>
        public static void StepVitals(VitalsState state, VitalsConfig cfg, double dt, Recovery recovery = null)
        {
            // A null recovery falls back to the idle defaults.
            if (recovery == null) recovery = RecoveryDefaults.Idle;
            // A destroyed ship neither recovers nor advances its hit clock.
            if (state.Hull <= 0) return;
            state.SinceHit += dt;
            // A null Rate means 1; negative rates give 0.
            double multiplier = Math.Max(0, recovery.Rate ?? 1.0);
            if (state.SinceHit >= cfg.ShieldDelay && state.Shield < cfg.MaxShield)
            {
                double rate = cfg.ShieldRegen * (recovery.Boosted ? 3.0 : 1.0) * multiplier;
                state.Shield = Math.Min(cfg.MaxShield, state.Shield + rate * dt);
            }
            // An explicit InCombat wins. When it is null, combat is assumed until ShieldDelay has
            // passed since the last hit.
            if (recovery.InCombat ?? (state.SinceHit < cfg.ShieldDelay)) return;
            // RepairHull gives full repair, Idle gives one third, anything else gives none.
            double repair = recovery.RepairHull ? cfg.HullRepair
                          : recovery.Idle   ? cfg.HullRepair * (1.0 / 3.0)
                          : 0;
            if (repair > 0 && state.Hull < cfg.MaxHull)
                state.Hull = Math.Min(cfg.MaxHull, state.Hull + repair * multiplier * dt);
        }

        /// <summary>Parameters for a new projectile.</summary>
        public static ProjectileState CreateProjectile()
        {
            // Returns an inert bolt with a unit +Z direction; it stays dead until
            // LaunchProjectile.
            return new ProjectileState { X=0, Z=0, DirX=0, DirZ=1, Speed=0, Travelled=0, Range=0, Damage=0, Team=0, Alive=false, Tk=-1, Tid=-1, Miss=false };
        }

        /// <summary>Chance that a shot misses: 20% at level 1, falling per level
        /// to the 2% floor.</summary>
        public static double MissChance(double level)
        {
            // The level is floored and anything below 1 is treated as 1. The chance falls by
            // MissChancePerLevel per level above 1 but never below 0.02.
            double past = Math.Max(0, Math.Floor(level) - 1);
            return Math.Max(0.02, 0.20 - MissChancePerLevel * past);
        }

        /// <summary>Launches a projectile from a position along a yaw heading.</summary>
        public static void LaunchProjectile(ProjectileState bolt, double x, double z, double yaw, ShotSpec spec, double team)
        {
            bolt.X = x; bolt.Z = z;
            // Yaw 0 points along +Z. This is the convention InterceptYaw's Atan2(dx, dz) returns.
            bolt.DirX = Math.Sin(yaw); bolt.DirZ = Math.Cos(yaw);
            bolt.Speed = spec.Speed; bolt.Range = spec.Range; bolt.Damage = spec.Damage;
            bolt.Team = team; bolt.Travelled = 0; bolt.Alive = true;
            // Resets travel, target markers and the miss flag so a reused bolt carries nothing
            // over.
            bolt.Tk = -1; bolt.Tid = -1; bolt.Miss = false;
        }

        /// <summary>Re-aims a homing projectile at a target point; returns the
        /// remaining distance (0 when already on the aim point).</summary>
        public static double GuideProjectile(ProjectileState bolt, double targetX, double targetZ)
        {
            double toX = targetX - bolt.X, toZ = targetZ - bolt.Z;
            double distance = JsNumbers.Hypot(toX, toZ);
            // Near zero, the old direction is kept to avoid dividing by almost nothing.
            if (distance > 1e-6)
            {
                bolt.DirX = toX / distance;
                bolt.DirZ = toZ / distance;
            }
            return distance;
        }

        /// <summary>True when a projectile reaches a target <paramref name="dist"/>
        /// away within one step.</summary>
        public static bool BoltArrives(ProjectileState bolt, double dist, double dt)
        {
            // True when the remaining distance is no more than this tick's travel.
            return dist <= bolt.Speed * dt;
        }

        /// <summary>Yaw at which to fire so a shot from (fromX, fromZ) meets a
        /// target moving at constant velocity: two passes of travel-time lead.</summary>
        public static double InterceptYaw(double fromX, double fromZ, double targetX, double targetZ,
            double targetVX, double targetVZ, double boltSpeed)
        {
            double ax = targetX, az = targetZ;
            // Each pass re-times the flight to the latest aim point. A target 100 away with bolt
            // speed 50 and velocity (10, 0) gives t = 2, so the aim shifts +20 in X, and the
            // second pass refines it.
            for (int pass = 0; pass < 2; pass++)
            {
                double t = JsNumbers.Hypot(ax - fromX, az - fromZ) / boltSpeed;
                ax = targetX + targetVX * t;
                az = targetZ + targetVZ * t;
            }
            return Math.Atan2(ax - fromX, az - fromZ);
        }

        /// <summary>Projectile/target hit check.</summary>
        public static bool BoltHits(ProjectileState bolt, double x, double z, double radius)
        {
            // Dead bolts never hit. Squared distances avoid a square root, and a bolt exactly on
            // the radius counts as a hit.
            if (!bolt.Alive) return false;
            double dx = bolt.X - x, dz = bolt.Z - z;
            return dx*dx + dz*dz <= radius*radius;
        }

        /// <summary>Advances a projectile one tick; kills it past range or outside
        /// the sector bounds.</summary>
        public static void StepProjectile(ProjectileState bolt, double dt, SectorBounds bounds)
        {
            if (!bolt.Alive) return;
            var step = bolt.Speed * dt;
            bolt.X += bolt.DirX * step; bolt.Z += bolt.DirZ * step; bolt.Travelled += step;
            // Range is inclusive. Bounds are symmetric about the origin, so the check compares
            // absolute coordinates with the half extents.
            if (bolt.Travelled >= bolt.Range || Math.Abs(bolt.X) > bounds.HalfX || Math.Abs(bolt.Z) > bounds.HalfZ)
                bolt.Alive = false;
        }

        /// <summary>Bolt hitbox width at a level: grows 10 percent per 10-level
        /// band, with the same width for a given level everywhere.</summary>
        public static double BoltWidthFor(double level)
        {
            double lvl = Math.Floor(level);
            // Non-finite levels and levels below 1 count as 1. Level 37 gives 3 bands, so 1.5 ×
            // 1.3 = 1.95; level 9 gives 1.5. The result is rounded to two decimals.
            double bands = Math.Floor((double.IsFinite(lvl) ? Math.Max(1, lvl) : 1) / 10);
            return JsNumbers.Round((1.5 * (1 + bands * 0.1)) * 100) / 100;
        }

        public static byte[] EncodeSnapshot(SnapshotMessage message, double self)
        {
            // A fresh encoder is used per call, and self is passed through to it.
            return new SnapshotEncoder().Encode(message, self);
        }
        public static SnapshotMessage DecodeSnapshot(ReadOnlySpan<byte> buffer)
        {
            // A fresh decoder is used per call.
            return new SnapshotDecoder().Decode(buffer);
        }
    }
}
