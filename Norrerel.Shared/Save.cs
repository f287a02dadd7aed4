namespace Norrerel.Shared;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

public sealed class HelperPlan
{
    public double Days, Crystal;
}

/// <summary>A saved pilot profile.</summary>
public sealed class Profile
{
    public double Version, Xp, ShipTier, TierPoints, FlightSeconds, Kills;
    public double? PosX, PosZ;
    public double SavedAt;
    public string Name = "", Race = "", ShipClass = "";
    public CombatLedger Ledger = new();
    public Dictionary<string, double> MainXp = new();
    public Wallet Wallet = new();
    public Inventory Inventory = new();
    public Loadout Loadout = new();
    public string SectorId = "";
}

// Lenient readers over a parsed JSON save: a value of the wrong shape
// falls back to the reader's default instead of failing.
internal static class JsonReaders
{
    // Number.MAX_SAFE_INTEGER.
    public const double MaxSafeInteger = 9_007_199_254_740_991;

    /// <summary>
    /// <c>obj[key]</c>, or <c>undefined</c> when <paramref name="obj"/> is not
    /// an object or lacks the key.
    /// </summary>
    public static JsonElement Get(JsonElement obj, string key) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out var value) ? value : default;

    /// <returns>The element when it is a record, otherwise <c>undefined</c>.</returns>
    public static JsonElement Record(JsonElement value) =>
        value.ValueKind == JsonValueKind.Object ? value : default;

    /// <summary>Only a string is a string; any other kind is null.</summary>
    public static string? Str(JsonElement value) =>
        value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary><c>floor(Number(x))</c> when finite and positive, otherwise 0.</summary>
    public static double ToCount(JsonElement value)
    {
        // NaN passes through Math.Floor and fails the finite test, so "abc" is 0; "3.7" is 3, true
        // is 1 and -2 is 0.
        var n = Math.Floor(JsNumber(value));
        return double.IsFinite(n) && n > 0 ? n : 0;
    }

    /// <summary>Same, but negatives fall back rather than clamp.</summary>
    public static double ToWhole(JsonElement value, double fallback = 0)
    {
        var n = Math.Floor(JsNumber(value));
        // Unlike ToCount, 0 is kept; negatives, NaN and infinities take the fallback.
        return double.IsFinite(n) && n >= 0 ? n : fallback;
    }

    /// <summary><c>|| 1</c>.</summary>
    public static double OrOne(double x) => x == 0 || double.IsNaN(x) ? 1 : x;

    /// <summary>A single count, or a record of counts summed into one.</summary>
    public static double ReadRockets(JsonElement value)
    {
        // A number, string or array is one count; a record sums its values, each floored with
        // negatives as 0, so {"a":2.5,"b":-1,"c":"3"} gives 5.
        if (value.ValueKind != JsonValueKind.Object)
            return ToCount(value);
        var total = 0d;
        // Through LastValues, a repeated key counts once, at its last value.
        foreach (var (_, entry) in LastValues(value))
            total += ToCount(entry);
        return total;
    }

    public static Dictionary<string, double> ReadLaserAmmo(JsonElement value)
    {
        // With no record at all, the first ammo starts at 10,000.
        if (value.ValueKind != JsonValueKind.Object)
            return new() { [Rules.LaserAmmo[0].Id] = 10_000 };
        // A record that stocks nothing gives an empty result, not the 10,000 default; unknown ids
        // and zero counts are dropped.
        var stocked = new Dictionary<string, double>();
        foreach (var item in Rules.LaserAmmo)
        {
            var n = ToCount(Get(value, item.Id));
            if (n > 0) stocked[item.Id] = n;
        }
        return stocked;
    }

    public static List<string> ReadSideModules(JsonElement inventory)
    {
        var output = new List<string>();

        // Non-strings, unknown ids and repeats are skipped; order is first seen, with sideModules
        // before modules.
        void Take(JsonElement id)
        {
            if (id.ValueKind != JsonValueKind.String) return;
            var found = id.GetString()!;
            if (Rules.SideModuleById(found) != null && !output.Contains(found))
                output.Add(found);
        }

        var ids = Get(inventory, "sideModules");
        if (ids.ValueKind == JsonValueKind.Array)
            foreach (var element in ids.EnumerateArray()) Take(element);

        // Stacked entries contribute their id.
        var stacked = Get(inventory, "modules");
        if (stacked.ValueKind == JsonValueKind.Array)
            foreach (var stack in stacked.EnumerateArray())
                if (stack.ValueKind == JsonValueKind.Object)
                    Take(Get(stack, "id"));
        return output;
    }

    /// <summary>XP per known main module, capped at that module's ceiling.
    /// A repeated key keeps its last value.</summary>
    public static Dictionary<string, double> ReadMainXp(JsonElement value)
    {
        var output = new Dictionary<string, double>();
        if (value.ValueKind != JsonValueKind.Object) return output;
        foreach (var (id, entry) in LastValues(value))
        {
            if (Rules.MainModuleById(id) == null) continue;
            // Zero, negative or unreadable XP leaves the module out rather than storing 0.
            var n = ToWhole(entry, 0);
            if (n > 0) output[id] = Math.Min(Rules.MainXpCap(id), n);
        }
        return output;
    }

    /// <summary>
    /// Pieces by themselves, each keeping its own uid. The level is clamped
    /// to <c>1 .. Rules.MainMaxLevel</c>, XP is dropped, a piece that repeats
    /// a uid is discarded, and no more than three of one kind are kept.
    /// Only the first fitted piece of each kind stays fitted, and only a
    /// fitted piece keeps its slot; slots are normalised once the whole list
    /// has been read.
    /// </summary>
    public static List<MainPiece> ReadMainPieces(JsonElement value)
    {
        var output = new List<MainPiece>();
        if (value.ValueKind != JsonValueKind.Array) return output;
        foreach (var element in value.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.Object) continue;
            var uid = Str(Get(element, "uid"));
            var id = Str(Get(element, "id"));
            if (string.IsNullOrEmpty(uid) || id == null || !Rules.IsPieceModule(id)) continue;
            // The first piece with a uid wins; later ones are skipped before the kind limit is
            // counted.
            if (output.Exists(piece => piece.Uid == uid)) continue;
            // The limit counts kept pieces, so a fourth of a kind is dropped even when fitted.
            if (output.Count(piece => piece.Id == id) >= 3) continue;
            // A missing or negative level falls back to 1, and 0 clamps up to 1; "2.9" reads as 2.
            var level = Math.Max(1, Math.Min(Rules.MainMaxLevel, ToWhole(Get(element, "level"), 1)));
            // Only the first fitted one of each kind.
            var fitted = Get(element, "fitted").ValueKind == JsonValueKind.True
                && !output.Exists(piece => piece.Id == id && piece.Fitted);
            // Only JSON true fits a piece, not "true" or 1. A slot on an unfitted piece, or one
            // that is not a finite number, becomes -1; 2.7 becomes 2.
            var slot = JsNumber(Get(element, "slot"));
            output.Add(new MainPiece
            {
                Uid = uid,
                Id = id,
                Level = level,
                Xp = 0,
                Fitted = fitted,
                Slot = fitted && double.IsFinite(slot) ? Math.Floor(slot) : -1,
            });
        }
        Inventory probe = new() { MainPieces = output };
        Rules.NormaliseSlots(probe);
        return output;
    }

    public static List<string> ReadMainSeeded(JsonElement value)
    {
        var output = new List<string>();
        if (value.ValueKind != JsonValueKind.Array) return output;
        foreach (var element in value.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.String) continue;
            var id = element.GetString()!;
            // Only known ship-class ids, once each, in first-seen order.
            if (Rules.IsShipClass(id) && !output.Contains(id)) output.Add(id);
        }
        return output;
    }

    // Known quest ids, each listed once.
    public static List<string> ReadQuestIds(JsonElement value)
    {
        var output = new List<string>();
        if (value.ValueKind != JsonValueKind.Array) return output;
        foreach (var element in value.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.String) continue;
            var id = element.GetString()!;
            if (Rules.QuestById(id) != null && !output.Contains(id)) output.Add(id);
        }
        return output;
    }

    /// <summary>Progress is kept only for quests listed in
    /// <paramref name="taken"/>.</summary>
    public static Dictionary<string, double> ReadQuestProgress(JsonElement value, List<string> taken)
    {
        var output = new Dictionary<string, double>();
        if (value.ValueKind != JsonValueKind.Object) return output;
        foreach (var element in value.EnumerateObject())
        {
            // Keys are "questId:..."; the quest id ends at the first colon.
            var key = element.Name;
            // Only the first colon splits, so "q1:a:b" belongs to q1. No colon (-1) or a leading
            // one (0) skips the key.
            var separator = key.IndexOf(':');
            if (separator <= 0 || !taken.Contains(key[..separator])) continue;
            // Zero is not stored; with repeated keys the last positive amount stays, since a later
            // zero does not remove it.
            var amount = ToWhole(element.Value, 0);
            if (amount > 0) output[key] = amount;
        }
        return output;
    }

    /// <summary>Last one wins, as <c>Object.fromEntries</c> over an iterable of
    /// pairs assigns them in order into one record.</summary>
    public static Dictionary<string, JsonElement> LastValues(JsonElement obj)
    {
        var output = new Dictionary<string, JsonElement>();
        // EnumerateObject yields repeated names in document order, so the indexer keeps the last.
        foreach (var element in obj.EnumerateObject())
            output[element.Name] = element.Value;
        return output;
    }

    /// <summary>Number(x) over a parsed value: an empty array is 0, a
    /// one-element array is its element's number (0 for <c>[null]</c>), and
    /// anything with a second element is NaN.</summary>
    public static double JsNumber(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Undefined => double.NaN,
        JsonValueKind.Null => 0,
        JsonValueKind.False => 0,
        JsonValueKind.True => 1,
        JsonValueKind.Number =>
            value.TryGetDouble(out var n)
                ? n
                : value.GetRawText().StartsWith('-') ? double.NegativeInfinity : double.PositiveInfinity,
        JsonValueKind.String => StringToNumber(value.GetString()!),
        JsonValueKind.Array =>
            value.GetArrayLength() switch
            {
                0 => 0,
                1 when value[0].ValueKind != JsonValueKind.Null => JsNumber(value[0]),
                1 => 0,
                _ => double.NaN,
            },
        _ => double.NaN,
    };

    /// <summary><c>Number(string)</c>: <c>Number("")</c> is 0, a <c>0b</c>,
    /// <c>0o</c> or <c>0x</c> prefix in either case reads that radix, and
    /// everything else is parsed as a decimal float that must consume the
    /// whole text.</summary>
    private static double StringToNumber(string text)
    {
        // char.IsWhiteSpace does not cover U+FEFF, which Number() treats as whitespace, so it is
        // trimmed separately.
        var t = text.Trim().Trim('\uFEFF');
        if (t.Length == 0) return 0;
        // Only these exact spellings count; "infinity" or "inf" fail the character check below and
        // give NaN.
        if (t == "Infinity" || t == "+Infinity") return double.PositiveInfinity;
        if (t == "-Infinity") return double.NegativeInfinity;

        // A prefix needs a digit after it: "0x" alone and signed forms like "-0x1" fail the
        // character check and give NaN.
        if (t.Length > 2 && t[0] == '0' && t[1] is 'B' or 'O' or 'X' or 'b' or 'o' or 'x')
        {
            var prefix = t[1];
            var radix = prefix is 'X' or 'x' ? 16 : prefix is 'O' or 'o' ? 8 : 2;
            var value = 0d;
            for (var i = 2; i < t.Length; i++)
            {
                var c = t[i];
                var digit = c >= '0' && c <= '9' ? c - '0'
                    : c >= 'a' && c <= 'f' ? c - 'a' + 10
                    : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
                // A digit beyond the radix rejects the whole text, so "0b2" and "0o8" give NaN.
                if (digit < 0 || digit >= radix) return double.NaN;
                value = value * radix + digit;
            }
            return value;
        }

        // Only digits, signs, points and e/E pass, so "NaN", inner spaces or commas never reach
        // double.TryParse.
        foreach (var c in t)
        {
            var ok = CharPolyfill.IsAsciiDigit(c) || c is '+' or '-' or '.' or 'E' or 'e';
            if (!ok) return double.NaN;
        }

        // Only a leading sign is allowed; "1e3" is 1000, and a malformed mix such as "1-2" fails
        // TryParse and gives NaN.
        return double.TryParse(t, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent |
            NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var n)
            ? n
            : double.NaN;
    }
}
