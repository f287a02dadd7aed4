namespace Norrerel.Shared;

using System;
using System.Text.RegularExpressions;

/// <summary>An input to the pilot rank, in display order.</summary>
public sealed class RankStep
{
    public string Id = "", Label = "";
    public double Points;
}

/// <summary>The counts the pilot rank is worked out from.</summary>
public sealed class RankInputs
{
    public double Level, CreatureKills, EnemyShipKills, PilotKills, Missions;
}

/// <summary>A position on the pilot rank line, for the title bar.</summary>
public sealed class PilotProgress
{
    public double Rank, Points, Into, Span, Fraction;
}

internal static class ColorPatterns
{
    // A colour as a "#rrggbb".
    public static readonly Regex HexShape = new("^#([0-9a-f]{6})\\z", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
}

internal static class RankMath
{
    /// <summary>Number.isFinite(v) && v &gt; 0 ? floor(v) : 0.</summary>
    public static double Whole(double value) =>
        double.IsFinite(value) && value > 0 ? Math.Floor(value) : 0;

    /// <summary>Floored, then clamped to <c>0 .. Rules.MaxPilotRank</c>.
    /// Anything that is not finite is 0.</summary>
    public static double ClampRank(double rank)
    {
        // Flooring first means 7.9 gives 7 and -0.5 gives 0; positive infinity gives 0, not the
        // maximum.
        var whole = Math.Floor(rank);
        return double.IsFinite(whole) && whole >= 0 ? Math.Min(Rules.MaxPilotRank, whole) : 0d;
    }
}
