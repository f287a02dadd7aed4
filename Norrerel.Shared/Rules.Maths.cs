using System;

namespace Norrerel.Shared;

public static partial class Rules
{
    #region Angles, blends and the seeded generator

    /// <summary>A full turn in radians.</summary>
    public const double Tau = Math.PI * 2;

    public static double Clamp(double value, double min, double max)
    {
        // A NaN value passes through unchanged. If min exceeds max, min wins.
        return Math.Max(min, Math.Min(max, value));
    }

    public static double Lerp(double from, double to, double t)
    {
        // t is not clamped, so values outside [0, 1] extrapolate past either end.
        return from + (to - from) * t;
    }

    /// <summary>An angle folded into [-PI, PI).</summary>
    public static double WrapAngle(double angle)
    {
        // Example: 3.5π gives floor(4.5π / 2π) = 2, so the result is 3.5π - 4π = -0.5π. An input
        // of exactly π maps to -π.
        return angle - Tau * Math.Floor((angle + Math.PI) / Tau);
    }

    /// <summary>The signed shortest turn from one angle to another.</summary>
    public static double AngleDelta(double from, double to)
    {
        return WrapAngle(to - from);
    }

    /// <summary>Blend two angles the short way round.</summary>
    public static double LerpAngle(double from, double to, double t)
    {
        return WrapAngle(from + AngleDelta(from, to) * t);
    }

    /// <summary>Turn an angle toward a target by at most maxStep, landing on it when within reach.</summary>
    public static double MoveAngleToward(double current, double target, double maxStep)
    {
        var delta = AngleDelta(current, target);
        if (Math.Abs(delta) <= maxStep)
        {
            return WrapAngle(target);
        }
        return WrapAngle(current + Math.Sign(delta) * maxStep);
    }

    /// <summary>The mulberry32 generator: uniform draws in [0, 1) from a 32-bit seed.</summary>
    public static Func<double> Mulberry32(uint seed)
    {
        var state = seed;
        // Each returned function keeps its own state, so the same seed always replays the same
        // sequence.
        return () =>
        {
            unchecked
            {
                state += 0x6D2B79F5;
                var t = (state ^ (state >> 15)) * (1 | state);
                t = (t + (t ^ (t >> 7)) * (61 | t)) ^ t;
                return (t ^ (t >> 14)) / 4294967296.0;
            }
        };
    }

    public static Func<double> Mulberry32(int seed)
    {
        // A negative seed keeps its bit pattern, so -1 and uint.MaxValue give the same sequence.
        return Mulberry32(unchecked((uint)seed));
    }

    #endregion
}
