using System;

namespace Norrerel.Shared;

public static partial class Rules
{
    /// <summary>Where xp stands on a module's level line: the level, the xp into it, the xp the
    /// level spans and the fraction done (1 at the top level).</summary>
    public static ModuleProgress ModuleProgress(double xp, double maxLevel)
    {
        var level = ModuleLevelForXp(xp, maxLevel);
        var from = ModuleXpForLevel(level, maxLevel);
        // At the top level the span is zero, so Fraction reports 1 instead of dividing by zero.
        var to = level >= maxLevel ? from : ModuleXpForLevel(level + 1, maxLevel);
        var span = to - from;
        return new ModuleProgress
        {
            Level = level, Into = xp - from, Span = span,
            Fraction = span > 0 ? Math.Max(0, Math.Min(1, (xp - from) / span)) : 1,
        };
    }
}
