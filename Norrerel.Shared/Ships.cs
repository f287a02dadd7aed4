/*
 * Plain data shapes for ships and creatures: a ship's moving state, the movement, gun and vitals
 * settings a hull type carries, damage results, recovery context, projectiles and roster
 * templates. ShipConfig extends MovementConfig, WeaponConfig extends HullWeapon and EnginePort
 * extends HullPoint, so the derived types carry the base fields as well as their own. The only
 * logic is the three Clone copies, which rely on MemberwiseClone.
 */
using System.Collections.Generic;

namespace Norrerel.Shared
{
    /// <summary>Where a ship is, where it points and where it is flying to.</summary>
    public class ShipState
    {
        public double X;
        public double Z;
        public double Heading;
        public double Yaw;
        public double Vel;
        public double TargetX;
        public double TargetZ;
        public bool HasTarget;

        /// <summary>
        /// MemberwiseClone copies every field, and all of them here are numbers or a bool, so the
        /// copy shares nothing with the original and can be advanced on its own.
        /// </summary>
        public ShipState Clone() => (ShipState)MemberwiseClone();
    }

    /// <summary>
    /// The motion limits a body moves by; ShipConfig inherits these fields, and SpeciesConfig holds
    /// one as its Movement.
    /// </summary>
    public class MovementConfig
    {
        public double MaxSpeed;
        public double Accel;
        public double Brake;
        public double TurnRate;
        public double ArriveRadius;
    }

    /// <summary>A player hull: its movement, gun, vitals and the model it is drawn with.</summary>
    public sealed class ShipConfig : MovementConfig
    {
        public string Id = "";
        public string Label = "";
        public string Race = "";
        public string ShipClass = "";
        public string Model = "";
        public double MinLevel;
        public double Price;
        public double ModelScale;
        public double ModelYaw;
        public double Laser;
        public double LootMagnet;
        public double PayoutBonus;
        public double RocketCadence;
        public List<EnginePort> Engines = new List<EnginePort>();
        public HullWeapon Weapon = new HullWeapon();
        public VitalsConfig Vitals = new VitalsConfig();

        /// <summary>The gun is copied too, so a drawn hull can take other muzzles.</summary>
        public ShipConfig Clone()
        {
            // MemberwiseClone keeps the Engines list and the Vitals object shared with the
            // original, and only Weapon is replaced. HullWeapon.Clone is itself shallow, so the
            // new gun still points at the same Muzzles list until a new list is assigned to it. A
            // null Weapon stays null.
            var copy = (ShipConfig)MemberwiseClone();
            copy.Weapon = Weapon?.Clone();
            return copy;
        }
    }

    public class HullPoint
    {
        public double X;
        public double Y;
        public double Z;
    }

    public sealed class EnginePort : HullPoint
    {
        public double? Scale;
    }

    public class HullWeapon
    {
        public double FireInterval;
        public double Speed;
        public double Range;
        public double BoltLength;
        public List<HullPoint> Muzzles = new List<HullPoint>();

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so cloning a WeaponConfig through this method
        /// still yields a WeaponConfig with its Damage.
        /// </summary>
        public HullWeapon Clone() => (HullWeapon)MemberwiseClone();
    }

    /// <summary>
    /// Adds Damage to the HullWeapon fields; ShipConfig.Weapon is declared as the base type, which
    /// has no damage field.
    /// </summary>
    public sealed class WeaponConfig : HullWeapon
    {
        public double Damage;
    }

    public sealed class VitalsConfig
    {
        public double MaxHull;
        public double MaxShield;
        public double ShieldRegen;
        public double ShieldDelay;
        public double HullRepair;
    }

    public sealed class VitalsState
    {
        public double Hull;
        public double Shield;
        public double SinceHit;
    }

    public sealed class DamageResult
    {
        public double ShieldLost;
        public double HullLost;
        public bool Destroyed;
    }

    /// <summary>The context multipliers of vitals recovery.</summary>
    public sealed class Recovery
    {
        /// <summary>
        /// Rate and InCombat are nullable so that a caller can leave them unset, unlike Boosted,
        /// RepairHull and Idle, which default to false.
        /// </summary>
        public double? Rate;
        public bool Boosted;
        public bool? InCombat;
        public bool RepairHull;
        public bool Idle;
    }

    public static class RecoveryDefaults
    {
        /// <summary>Recovery out of combat with nothing boosting it.</summary>
        public static readonly Recovery Idle = new Recovery { Idle = true };
    }

    public sealed class ProjectileState
    {
        public double X;
        public double Z;
        public double DirX;
        public double DirZ;
        public double Speed;
        public double Travelled;
        public double Range;
        public double Damage;
        public double Team;
        public double Tk;
        public double Tid;
        public bool Alive;
        public bool Miss;
    }

    public sealed class ShotSpec
    {
        public double Speed;
        public double Range;
        public double Damage;
    }

    public sealed class RoamBox
    {
        public double MinX;
        public double MaxX;
        public double MinZ;
        public double MaxZ;
    }

    /// <summary>How a creature mesh is drawn.</summary>
    public sealed class AppearanceConfig
    {
        public string Model = "";
        public string? Livery;
        public double ModelScale;
        public double HitRadius;
        public double BarHeight;
    }

    /// <summary>A species template of the creature roster.</summary>
    public sealed class SpeciesConfig
    {
        public string Species = "";
        public double Level;
        /// <summary>
        /// A species that sets no stance starts as "passive"; Movement has no default and must be
        /// assigned before it is read.
        /// </summary>
        public string Stance = "passive";
        public double MaxHealth;
        public double Damage;
        public double FireInterval;
        public double BoltSpeed;
        public MovementConfig Movement = null!;
        public double AggroRange;
        public double Standoff;
        public double Tenacity;
        public double? Aim;
        public HostileRocket? Rocket;
        public double RespawnDelay;
        public Bounty? Bounty;
        public bool? Boss;
    }

    public sealed class PilotChoice
    {
        public string Race = "";
        public string ShipClass = "";
    }

    public sealed class HullMarketEntry
    {
        public double MinLevel;
        public double Price;
    }

    public sealed class ShipPerk
    {
        public string Kind = "";
        public double Value;
    }

    public sealed class TierClimb
    {
        public double Tier;
        public double Points;
    }
}
