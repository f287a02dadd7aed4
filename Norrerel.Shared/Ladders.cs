namespace Norrerel.Shared;

using System;
using System.Text.Json;

/// <summary>
/// Enums are not primitive types, so ToNumber gives NaN for them rather than their underlying
/// number.
/// </summary>
internal static class NumberLadders
{
    /// <summary>Number(value) over whatever a caller holds: null is 0,
    /// booleans 0 and 1, strings and parsed values read the JavaScript way,
    /// anything else not a number is NaN.</summary>
    public static double ToNumber(object? value) => value switch
    {
        null => 0d,
        double d => d,
        bool b => b ? 1d : 0d,
        string s => NumericHelpers.StringToNumber(s),
        JsonElement raw => NumericHelpers.ToNumber(raw),
        IConvertible c when value.GetType().IsPrimitive || value is decimal => c.ToDouble(null),
        _ => double.NaN,
    };

    /// <summary>The points spent to reach each tier from tier 0, for tiers
    /// 0 to 100: the running sum of the upgrade costs.</summary>
    public static double[] Ladder(double @base)
    {
        // The index is the tier and ladder[0] stays 0, so the cost from tier a to tier b is
        // ladder[b] - ladder[a].
        var ladder = new double[101];
        for (var tier = 1; tier <= 100; tier++)
            ladder[tier] = ladder[tier - 1] + Rules.UpgradeCost(tier, @base);
        return ladder;
    }
}

internal static class SpawnHashing
{
    /// <summary>FNV-1a over the string's UTF-16 code units, as 32 bits.</summary>
    public static uint HashString(string text)
    {
        // These are the FNV-1a offset basis and prime, and an empty string hashes to 2166136261.
        // Each whole char is XORed in, so non-ASCII text hashes differently from byte-wise FNV
        // over UTF-8.
        var hash = 2166136261u;
        foreach (var c in text)
        {
            hash ^= c;
            hash = unchecked(hash * 16777619u);
        }
        return hash;
    }
}
