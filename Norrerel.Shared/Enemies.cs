/*
 * Describes hostile ships and steers them. EnemyConfig holds per-type settings, EnemyState holds
 * per-instance runtime values, and EnemyAi holds static routines that pick roam destinations, aim
 * shots and choose chase or orbit points. PickRoamTarget samples headings and asks ClearAlong how
 * far each path runs before it meets a padded keep-clear circle or a blocked point. It then hands
 * the chosen point to Rules.SetMoveTarget and sets a leg timer. FlyLikeAPilot reads a target's
 * position each call and writes the orbit timer, Mode and move target, while AimShot only returns
 * a yaw. Headings use Sin for X and Cos for Z, so a yaw of zero faces +Z.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrerel.Shared
{
    public sealed class EnemyConfig
    {
        public string Id = "";
        public string Label = "";
        public double Level;
        public string Model = "";
        public double ModelScale;
        public double ModelYaw;
        public double MaxHealth;
        public double HitRadius;
        public double BarHeight;
        public MovementConfig Movement = null!;
        public string Stance = "passive";
        public double AggroRange;
        public double Standoff;
        public double Tenacity;
        public WeaponConfig? Weapon;
        public double? Aim;
        public HostileRocket? Rocket;
        public double RespawnDelay;
        public Bounty? Bounty;
        public string? Livery;
        public bool? Elite;
        public bool? Boss;
        public double? Presence;
        public RivalKit? Pilot;
        public string? Species;
        public string? Variant;

        /// <summary>
        /// Shallow copy: members of class type are shared with the source rather than copied, so
        /// changing something inside them affects both configs.
        /// </summary>
        public EnemyConfig Clone() => (EnemyConfig)MemberwiseClone();
    }

    public sealed class EnemyState
    {
        public ShipState Ship = null!;
        public double Kind;
        public string Mode = "idle";
        public double Health;
        public double Shield;
        public double SinceHit;
        /// <summary>
        /// Its sign picks the circling direction; FlyLikeAPilot multiplies it by OrbitStep and
        /// negates it on a flip.
        /// </summary>
        public double Orbit;
        /// <summary>
        /// Seconds until FlyLikeAPilot next rerolls the orbit timer and possibly the direction.
        /// </summary>
        public double OrbitFor;
        public bool Provoked;
        public double AggroFor;
        public double Leash;
        public double FireCooldown;
        public double RocketCooldown;
        public double AimYaw;
        public double RocketYaw;
        public double DeadFor;
        /// <summary>
        /// Seconds allotted to the current roam leg, set by PickRoamTarget from leg length and half
        /// top speed.
        /// </summary>
        public double LegFor;
    }

    /// <summary>
    /// Circle on the X/Z plane that roaming avoids; ClearAlong pads Radius by RoamSample, while the
    /// fallback stage in PickRoamTarget tests only the bare Radius.
    /// </summary>
    public sealed class KeepClearZone
    {
        public double X;
        public double Z;
        public double Radius;
    }

    /// <summary>
    /// Optional hooks; each null member makes PickRoamTarget fall back to JsNumbers.Random, NoZones
    /// or NeverBlocked. Blocked receives x, z and a probe radius.
    /// </summary>
    public sealed class RoamRules
    {
        public Func<double>? Random;
        public List<KeepClearZone>? KeepClear;
        public Func<double, double, double, bool>? Blocked;
        public RoamBox? Box;
    }

    public sealed class EnemyTarget
    {
        public double? Id;
        public double X;
        public double Z;
        public double? Threat;
        public double? Vx;
        public double? Vz;
    }

    static class EnemyAi
    {
        /// <summary>
        /// PickRoamTarget draws leg lengths uniformly between these two bounds.
        /// </summary>
        public const double RoamLegMin = 150;
        public const double RoamLegMax = 450;
        /// <summary>
        /// Spacing between probe points along a path, and the padding added to every keep-clear
        /// radius.
        /// </summary>
        public const double RoamSample = 30;
        /// <summary>
        /// Attempts made in each of PickRoamTarget's sampling stages.
        /// </summary>
        public const int RoamTries = 16;
        public const double AimTolerance = 0.28;
        /// <summary>
        /// Share of weapon range used for the low-hull standoff in FlyLikeAPilot.
        /// </summary>
        public const double FireReach = 0.9;
        public const double HoldReach = 0.8;

        /// <summary>
        /// Shared defaults. NoZones is one mutable list read by every call that supplies no zones,
        /// so it has to stay empty.
        /// </summary>
        public static readonly List<KeepClearZone> NoZones = new();
        public static readonly Func<double, double, double, bool> NeverBlocked = (_, _, _) => false;
        public static readonly RoamRules DefaultRoam = new RoamRules();

        /// <summary>
        /// One scratch MovementConfig per thread, reused by RoamMovement.
        /// </summary>
        [ThreadStatic] static MovementConfig? roamScratch;

        /// <summary>
        /// Returns how far the enemy can travel straight from its position toward (x, z). That is
        /// the full distance, or less if a padded keep-clear circle or a blocked probe lies in the
        /// way. Zero means the point is the ship's own position, or the ship sits in a zone it
        /// would move deeper into.
        /// </summary>
        public static double ClearAlong(EnemyState enemy, double x, double z,
            List<KeepClearZone> keepClear, Func<double, double, double, bool> blocked)
        {
            double fx = enemy.Ship.X, fz = enemy.Ship.Z;
            double sightReach = JsNumbers.Hypot(x - fx, z - fz);
            if (sightReach == 0) return 0;
            double dx = (x - fx) / sightReach, dz = (z - fz) / sightReach;
            double clear = sightReach;
            foreach (var s in keepClear)
            {
                double radius = s.Radius + RoamSample;
                double ox = s.X - fx, oz = s.Z - fz;
                // A positive gap means the ship is outside the padded circle; along is the zone
                // centre's projection onto the travel direction.
                double gap = ox * ox + oz * oz - radius * radius;
                double along = ox * dx + oz * dz;
                if (gap <= 0)
                {
                    // Inside the padded circle the ship stops dead if it is inside the bare circle
                    // or heading toward the centre; heading away ignores the zone.
                    if (ox * ox + oz * oz < s.Radius * s.Radius || along > 0) return 0;
                    continue;
                }
                // Outside a circle, zones behind the ship can't be hit. A negative discriminant
                // means the line misses the circle; otherwise the near intersection caps the clear
                // distance.
                if (along <= 0) continue;
                double disc = along * along - gap;
                if (disc < 0) continue;
                clear = Math.Min(clear, along - Math.Sqrt(disc));
            }
            // Probes every RoamSample units short of clear; a blocked probe returns the previous
            // probe's distance, e.g. blocked at 90 returns 60.
            double walked = RoamSample;
            for (; walked < clear; walked += RoamSample)
                if (blocked(fx + dx * walked, fz + dz * walked, RoamSample)) return walked - RoamSample;
            // The destination itself is probed only when no zone shortened the path; walked is
            // then the first step at or past clear, so a blocked destination on a 100-unit path
            // returns 90.
            if (clear == sightReach && blocked(x, z, RoamSample)) return walked - RoamSample;
            return clear;
        }

        /// <summary>
        /// Chooses the next roam destination in three stages: first a random heading whose whole
        /// leg is clear, else the longest partial leg found (backed off one sample), else a random
        /// point anywhere in the reachable box.
        /// </summary>
        public static void PickRoamTarget(EnemyState enemy, EnemyConfig cfg, SectorBounds bounds, RoamRules rules)
        {
            var random = rules.Random ?? JsNumbers.Random;
            var keepClear = rules.KeepClear ?? NoZones;
            var blocked = rules.Blocked ?? NeverBlocked;
            // Destinations stay 60 units inside each edge; the test compares absolute coordinates,
            // so the sector is taken as centred on the origin.
            double reachX = bounds.HalfX - 60, reachZ = bounds.HalfZ - 60;
            double fx = enemy.Ship.X, fz = enemy.Ship.Z;
            double tx = fx, tz = fz;
            bool chosen = false;
            double bestClear = 0;
            double bestX = fx, bestZ = fz;
            for (int attempt = 0; attempt < RoamTries && !chosen; attempt++)
            {
                double heading = random() * Math.PI * 2;
                double reach = RoamLegMin + random() * (RoamLegMax - RoamLegMin);
                tx = fx + Math.Sin(heading) * reach;
                tz = fz + Math.Cos(heading) * reach;
                if (Math.Abs(tx) > reachX || Math.Abs(tz) > reachZ) continue;
                double reachedClear = ClearAlong(enemy, tx, tz, keepClear, blocked);
                chosen = reachedClear >= reach;
                // Partial legs back off one sample from where the path stops; a path clear to 200
                // gives a candidate 170 along the same heading.
                double clear = reachedClear - RoamSample;
                if (!chosen && clear > bestClear)
                {
                    bestClear = clear;
                    bestX = fx + Math.Sin(heading) * clear;
                    bestZ = fz + Math.Cos(heading) * clear;
                }
            }
            // A partial leg is used only if it is at least one sample long.
            if (!chosen && bestClear >= RoamSample) { tx = bestX; tz = bestZ; chosen = true; }
            if (!chosen)
            {
                // Fallback: uniform points in the reachable box, rejecting any inside a bare zone
                // radius or blocked at radius 0; if every try is rejected, the last point drawn is
                // used.
                for (int attempt = 0; attempt < RoamTries; attempt++)
                {
                    tx = (random() * 2 - 1) * reachX;
                    tz = (random() * 2 - 1) * reachZ;
                    double px = tx, pz = tz;
                    if (keepClear.Any(zone => JsNumbers.Hypot(px - zone.X, pz - zone.Z) < zone.Radius)) continue;
                    if (blocked(tx, tz, 0)) continue;
                    break;
                }
            }
            Rules.SetMoveTarget(enemy.Ship, tx, tz, bounds);
            // Legs are timed at half MaxSpeed, matching RoamMovement, with 50% slack plus 2 s: 300
            // units at MaxSpeed 100 gives 300/50*1.5+2 = 11 s. The floor of 1 keeps the division
            // finite when MaxSpeed is zero.
            double marchSpeed = Math.Max(1, cfg.Movement.MaxSpeed * 0.5);
            enemy.LegFor = JsNumbers.Hypot(tx - fx, tz - fz) / marchSpeed * 1.5 + 2;
        }

        /// <summary>
        /// Clamps either the move target (course true, and only when one is set) or the ship's
        /// position into the box; a null box leaves both alone.
        /// </summary>
        public static void KeepInBox(ShipState ship, RoamBox? box, bool course)
        {
            if (box == null) return;
            if (course)
            {
                if (!ship.HasTarget) return;
                ship.TargetX = Math.Clamp(ship.TargetX, box.MinX, box.MaxX);
                ship.TargetZ = Math.Clamp(ship.TargetZ, box.MinZ, box.MaxZ);
            }
            else
            {
                ship.X = Math.Clamp(ship.X, box.MinX, box.MaxX);
                ship.Z = Math.Clamp(ship.Z, box.MinZ, box.MaxZ);
            }
        }

        /// <summary>
        /// Returns the base movement at half top speed. The result is the thread's scratch object
        /// and is overwritten by the next call on that thread, so callers must use it before
        /// calling again and not keep it.
        /// </summary>
        public static MovementConfig RoamMovement(MovementConfig @base)
        {
            var m = roamScratch ??= new MovementConfig { MaxSpeed = 0, Accel = 0, Brake = 0, TurnRate = 0, ArriveRadius = 0 };
            m.MaxSpeed = @base.MaxSpeed * 0.5;
            m.Accel = @base.Accel;
            m.Brake = @base.Brake;
            m.TurnRate = @base.TurnRate;
            m.ArriveRadius = @base.ArriveRadius;
            return m;
        }

        /// <summary>
        /// Returns a firing yaw. With probability cfg.Aim (0.35 when unset) it leads the target at
        /// the given projectile speed, treating missing velocity as zero; otherwise it aims at the
        /// target's current position. It draws from JsNumbers.Random, not from RoamRules.Random.
        /// </summary>
        public static double AimShot(EnemyState enemy, EnemyConfig cfg, EnemyTarget target, double speed)
        {
            double chance = cfg.Aim ?? 0.35;
            if (JsNumbers.Random() < chance)
                return Rules.InterceptYaw(enemy.Ship.X, enemy.Ship.Z, target.X, target.Z,
                    target.Vx ?? 0, target.Vz ?? 0, speed);
            return Math.Atan2(target.X - enemy.Ship.X, target.Z - enemy.Ship.Z);
        }

        /// <summary>
        /// Beyond 1.35 times its standoff the enemy flies straight at the target in chase mode.
        /// Closer in, attack mode picks a point at standoff radius around the target, Orbit times
        /// OrbitStep radians past its current bearing, so repeated calls walk it around the target.
        /// </summary>
        public static void FlyLikeAPilot(EnemyState enemy, EnemyConfig cfg, EnemyTarget target, double distance,
            double dt, SectorBounds bounds)
        {
            enemy.OrbitFor -= dt;
            // When the timer runs out it is reset to between 2.5 and 6.5 s, and the orbit
            // direction flips 40% of the time.
            if (enemy.OrbitFor <= 0)
            {
                enemy.OrbitFor = OrbitMin + JsNumbers.Random() * OrbitSpread;
                if (JsNumbers.Random() < OrbitFlip)
                    enemy.Orbit = -enemy.Orbit;
            }
            double w = Rules.EnemyMaxHull(cfg);
            // Below 35% hull the enemy holds near the edge of its weapon's reach: range 500 gives
            // 500*0.9*0.95 = 427.5, so it chases beyond about 577. This branch needs cfg.Weapon to
            // be set.
            double standoff = w > 0 && enemy.Health / w < KiteBelow
                ? cfg.Weapon!.Range * FireReach * 0.95
                : Rules.HoldDistance(cfg);
            if (distance > standoff * 1.35)
            {
                enemy.Mode = "chase";
                Rules.SetMoveTarget(enemy.Ship, target.X, target.Z, bounds);
                return;
            }
            enemy.Mode = "attack";
            double bearing = Math.Atan2(enemy.Ship.X - target.X, enemy.Ship.Z - target.Z) + enemy.Orbit * OrbitStep;
            Rules.SetMoveTarget(
                enemy.Ship,
                target.X + Math.Sin(bearing) * standoff,
                target.Z + Math.Cos(bearing) * standoff,
                bounds);
        }

        /// <summary>
        /// Builds a separate WeaponConfig with these six members copied; any other member keeps its
        /// default.
        /// </summary>
        public static WeaponConfig CopyWeapon(WeaponConfig w) => new WeaponConfig
        {
            FireInterval = w.FireInterval,
            Damage = w.Damage,
            Speed = w.Speed,
            Range = w.Range,
            BoltLength = w.BoltLength,
            Muzzles = w.Muzzles,
        };

        /// <summary>
        /// Radians added to the current bearing on each attack reposition.
        /// </summary>
        public const double OrbitStep = 0.6;
        public const double OrbitMin = 2.5;
        public const double OrbitSpread = 4;
        public const double OrbitFlip = 0.4;
        public const double KiteBelow = 0.35;
        public const double RespawnClearance = 150;

        /// <summary>
        /// Species ids; each one has a display name in CreatureNames.
        /// </summary>
        public static readonly List<string> CreatureSpecies = new List<string>
        {
            "skorax", "zoraks", "karnoks", "raxion", "mextron", "volkrox", "xenorith",
            "zektor", "gorgonax", "noxaris", "escort", "kryzox", "volterix",
        };

        /// <summary>
        /// Variant ids; VariantPrefix and VariantMultiplier are keyed by the same two ids.
        /// </summary>
        public static readonly List<string> CreatureVariants = new List<string> { "arch", "rex" };

        public static readonly Dictionary<string, string> CreatureNames = new Dictionary<string, string>
        {
            ["skorax"] = "Skorax",
            ["zoraks"] = "Zoraks",
            ["karnoks"] = "Karnoks",
            ["raxion"] = "Raxion",
            ["mextron"] = "Mextron",
            ["volkrox"] = "Volkrox",
            ["xenorith"] = "Xenorith",
            ["zektor"] = "Zektor",
            ["gorgonax"] = "Gorgonax",
            ["noxaris"] = "Noxaris",
            ["escort"] = "Kızıl Avcı",
            ["kryzox"] = "Kryzox",
            ["volterix"] = "Volterix",
        };

        public static readonly Dictionary<string, string> VariantPrefix = new Dictionary<string, string>
        {
            ["arch"] = "Arch",
            ["rex"] = "Rex",
        };

        public static readonly Dictionary<string, double> VariantMultiplier = new Dictionary<string, double>
        {
            ["arch"] = 2,
            ["rex"] = 3,
        };

        public static readonly List<string> SplitRewardSpecies = new List<string> { "zektor", "gorgonax" };
    }
}
