namespace Norrerel.Shared;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

internal static class NumericHelpers
{
    /// <summary>One element of a drop table.</summary>
    public static MaterialDrop Drop(string id, double min, double max, double chance = 1) =>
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
        // A BOM is not whitespace to .NET, so text that carries one reaches the filter below and
        // reads as NaN.
        var t = text.Trim();
        if (t.Length == 0) return 0;
        // Checked before the filter, which would reject the letters; "NaN" and other words become
        // NaN there.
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
        // Hex text that overflowed ulong or had bad digits fails the filter on its x and never
        // gets here.
        return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? d : double.NaN;
    }

    /// <summary>A whole number from 1 to <paramref name="max"/>; anything
    /// that is not a number is 1.</summary>
    public static double ClampWhole(double value, double max) =>
        double.IsNaN(value) ? 1 : Math.Max(1, Math.Min(max, Math.Floor(value)));

    /// <summary>A level's rung on a ladder that stops at <paramref name="top"/>.</summary>
    public static double OnLadder(double level, double top) => ClampWhole(level, top);

    /// <summary>Number(raw[name]); NaN when the value is no object or lacks it.</summary>
    public static double Field(JsonElement raw, string name) =>
        raw.ValueKind == JsonValueKind.Object && raw.TryGetProperty(name, out var value)
            ? ToNumber(value) : double.NaN;

    /// <summary>Number(value[name]) over a field or property of any object,
    /// its name matched without case.</summary>
    public static double Member(object value, string name)
    {
        // Only public instance members match, and the name ignores case. A field wins over a
        // property with the same name.
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase;
        var type = value.GetType();
        // A missing member leaves found null, which ToNumber reads as 0, not NaN. A null value
        // throws at GetType.
        var found = type.GetField(name, flags)?.GetValue(value) ?? type.GetProperty(name, flags)?.GetValue(value);
        return NumberLadders.ToNumber(found);
    }
}
