namespace Norrerel.Shared;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

internal static class NumericHelpers
{
    /// <summary>One element of a drop table.</summary>
    public static MaterialDrop Drop(string id, double min, double max, double chance) =>
        new() { Id = id, Min = min, Max = max, Chance = chance };

    /// <summary><c>counts[id] ?? 0</c>.</summary>
    public static double Get(Dictionary<string, double> counts, string id) =>
        counts.TryGetValue(id, out var value) ? value : 0d;

    /// <summary>Number(x) over a parsed value. Booleans are 0 and 1,
    /// <c>null</c> is 0, and arrays and objects are NaN.</summary>
    public static double ToNumber(JsonElement raw) => raw.ValueKind switch
    {
        JsonValueKind.Number => raw.GetDouble(),
        JsonValueKind.True => 1d,
        JsonValueKind.False or JsonValueKind.Null => 0d,
        JsonValueKind.Object => double.NaN,
        JsonValueKind.String => StringToNumber(raw.GetString() ?? ""),
        _ => double.NaN,
    };

    /// <summary>JavaScript <c>Number(string)</c>, which is not
    /// <c>double.Parse</c>: it reads only the spellings it defines.</summary>
    public static double StringToNumber(string text)
    {
        var t = text.Trim();
        if (t.Length == 0) return 0;
        if (t == "Infinity" || t == "+Infinity") return double.PositiveInfinity;
        if (t == "-Infinity") return double.NegativeInfinity;
        // A "0x" prefix, in either case, reads the rest as hexadecimal.
        if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
            ulong.TryParse(t.AsSpan(2), NumberStyles.AllowHexSpecifier,
                           CultureInfo.InvariantCulture, out var hex))
            return hex;
        // Only digits, signs, a point and an exponent marker may appear.
        foreach (var c in t)
            if (!(char.IsDigit(c) || c == '.' || c == 'e' ||
                  c == 'E' || c == '+' || c == '-')) return double.NaN;
        return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? d : double.NaN;
    }
}
