/*
 * Shared vocabulary for the client effects code: enums whose members carry explicit numeric
 * values, one locator delegate, and two plain field structs. Nothing here holds state or runs
 * logic.
 */
using UnityEngine;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Explicit values pin each member's number, so reordering a list does not shift any integer it
    /// is stored or compared as.
    /// </summary>
    public enum BonusBoxDesign
    {
        Klasik = 0,
        Kristal = 1,
        Sandik = 2,
    }

    public enum Claim
    {
        None = 0,
        Mine = 1,
        Theirs = 2,
    }

    public enum CreatureMode
    {
        Idle = 0,
        Move = 1,
        Attack = 2,
        Dead = 3,
    }

    public enum DamageAnchor
    {
        World = 0,
        Own = 1,
        Hostile = 2,
        Pilot = 3,
    }

    /// <summary>
    /// Resolves an anchor kind plus an id to a 2D point through the out parameter; the bool tells
    /// the caller whether that lookup produced a point.
    /// </summary>
    public delegate bool DamageAnchorLocator(DamageAnchor anchor, int id, out Vector2 at);

    public enum DamageKind
    {
        Bolt = 0,
        Heavy = 1,
        Rocket = 2,
        Ability = 3,
        Crit = 4,
        Drain = 5,
        Heal = 6,
        Burn = 7,
    }

    public enum FxBlend
    {
        Additive = 0,
        Alpha = 1,
    }

    public enum GateBlock
    {
        None = 0,
        Level = 1,
        Race = 2,
        Group = 3,
        Combat = 4,
    }

    public enum ModuleFxKind
    {
        Shock = 0,
        Barrier = 1,
        Repair = 2,
        Veil = 3,
        Nuke = 4,
    }

    public struct PortalTarget
    {
        public PortalConfig Config;
        public SectorConfig Destination;
        public bool Ready;
        public GateBlock BlockedBy;
        public float BlockValue;
        public float Distance;
    }

    public struct ThrusterMotion
    {
        public float X;
        public float Z;
        public float Yaw;
        public float Heading;
        public PuffTrail Smoke;
    }

    public enum ThrusterStyle
    {
        Plain = 0,
        Ion = 1,
    }
}
