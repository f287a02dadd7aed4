using UnityEngine;

namespace Norrerel.Client.Fx
{
    public enum ShotLanded { None, Bolt, Rocket }

    /// <summary>One live ball.</summary>
    public struct Shot
    {
        public float Speed, Range, Damage, Length, Width;
        public Color Colour;
        /// <summary>
        /// These are two independent flags, so one shot can be both a rocket and a drain.
        /// </summary>
        public bool Rocket, Drain;
        public int TargetKind, TargetId;
    }

    /// <summary>Resolves a target id to whatever is in scene.</summary>
    public delegate bool TargetLocator(int kind, int id, out float x, out float z);

    /// <summary>Where the blaster a shot leaves from is <i>now</i>.</summary>
    public delegate bool VolleyOrigin(out float x, out float z);
}
