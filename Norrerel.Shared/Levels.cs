namespace Norrerel.Shared;

using System;
using System.Collections.Generic;

// The player-level line: 30 cumulative XP thresholds, starting at 0 and
// BaseXp, each next one LevelRatio times the last, rounded.

internal static class LevelTable
{
    /// <summary>The XP threshold of the second level.</summary>
    public const double BaseXp = 2_000;
    public const double LevelRatio = 1.5;

    private static double[] Build()
    {
        // Two seeds plus 28 products give 30 entries: 0, 2000, 3000, 4500, 6750, 10125, and so on.
        var thresholds = new List<double> { 0, BaseXp };
        while (thresholds.Count < 30)
            thresholds.Add(JsNumbers.Round(thresholds[^1] * LevelRatio));
        return thresholds.ToArray();
    }

    public static readonly double[] LevelXp = Build();
}

public sealed class LevelProgress
{
    public double Level, Into, Span, Fraction;
}
