/*
 * Holds the player's persistent data shapes, such as inventory, loadout, wallet, combat ledger and
 * death causes, along with module and ammo definitions. Helpers read loosely typed JSON the way
 * JavaScript would. ReadCounts turns a JSON object into a name-to-count map by coercing each value
 * with JsNumber, which mirrors JavaScript number conversion for arrays, booleans, null and
 * radix-prefixed strings. Bump and Sum maintain and total such maps, and LevelMath and
 * NumberDefaults hold small rules for levels and for zero or NaN defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    static class LevelMath
    {
        /// <summary>
        /// Whole level in 1..30: 7.9 becomes 7 and 45 becomes 30, while 0, negatives, NaN and
        /// infinities all become 1.
        /// </summary>
        public static double ClampLevel(double level)
        {
            double whole = Math.Floor(level);
            if (!double.IsFinite(whole) || whole < 1) return 1;
            return Math.Min(30, whole);
        }
    }

    public sealed class SideModule
    {
        public string Id = "";
        public string Short = "";
        public string Label = "";
        public double MinLevel;
        public double Price;
        public string Blurb = "";
        public ActiveModule Active = new ActiveModule();
    }

    public sealed class ActiveModule
    {
        public double Cooldown;
        public bool? CooldownAfterEffect;
        public string? SelfEffect;
        public double? NeedsCalm;
        public double? Radius;
        public double? CurrentHullShare;
        public bool? Revealing;
    }

    public sealed class LaserAmmo
    {
        public string Id = "";
        public double Tier;
        public string Label = "";
        public double Multiplier;
        public string Colour = "";
        /// <summary>
        /// Always written on serialization, even when null, whatever the serializer's ignore
        /// settings.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)] public double? Price;
        public double? Cooldown;
        public bool Drain;
    }

    public sealed class RocketType
    {
        public string Id = "";
        public string Label = "";
        public double Damage;
        public double Price;
        public string Colour = "";
    }

    public sealed class CombatLedger
    {
        public Dictionary<string, double> Creatures = new Dictionary<string, double>();
        public Dictionary<string, double> Pilots = new Dictionary<string, double>();
        public CombatLedgerDeaths Deaths = new CombatLedgerDeaths();
    }

    public sealed class CombatLedgerDeaths
    {
        public Dictionary<string, double> Creatures = new Dictionary<string, double>();
        public Dictionary<string, double> Pilots = new Dictionary<string, double>();
        public double Other;
    }

    public abstract class DeathCause
    {
        /// <summary>
        /// Tag naming which DeathCause subclass this is, fixed by each constructor.
        /// </summary>
        public string Kind;
        protected DeathCause(string kind) { Kind = kind; }
    }
    public sealed class DeathCauseCreature : DeathCause
    {
        public string Id = "";
        public DeathCauseCreature() : base("creature") { }
    }
    public sealed class DeathCausePilot : DeathCause
    {
        public string Name = "";
        public DeathCausePilot() : base("pilot") { }
    }
    public sealed class DeathCauseOther : DeathCause
    {
        public DeathCauseOther() : base("other") { }
    }

    public sealed class LedgerTotals
    {
        public double CreatureKills;
        public double PilotKills;
        public double Deaths;
    }

    static class JsonHelpers
    {
        /// <summary>
        /// Adds one to a count, starting a missing key at zero; an empty key is ignored.
        /// </summary>
        public static void Bump(Dictionary<string, double> record, string key)
        {
            if (key == "") return;
            record.TryGetValue(key, out double have);
            record[key] = have + 1;
        }

        public static double Sum(Dictionary<string, double> record)
        {
            double total = 0;
            foreach (double v in record.Values) total += v;
            return total;
        }

        /// <summary>
        /// Returns the member, or a default JsonElement (kind Undefined) when obj isn't an object
        /// or lacks the key; JsNumber turns that default into NaN.
        /// </summary>
        public static JsonElement Get(JsonElement obj, string key)
        {
            return obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out var v) ? v : default;
        }

        // Only a sane whole number earns a slot.
        public static Dictionary<string, double> ReadCounts(JsonElement value)
        {
            var counts = new Dictionary<string, double>();
            if (value.ValueKind != JsonValueKind.Object) return counts;

            // JS assigns `names[key] = n` in encounter order, so a later
            // duplicate key overwrites the value in place instead of moving.
            // Collapse to the last occurrence first so the emitted key order —
            // which is serialisation order and therefore wire bytes — matches.
            var keysOrdered = new Dictionary<string, System.Text.Json.JsonElement>();
            foreach (var p in value.EnumerateObject()) keysOrdered[p.Name] = p.Value;

            foreach (var (key, n) in keysOrdered)
            {
                // Values are floored after coercion, so "3.7" counts 3 and true counts 1, while
                // 0.5, negatives, NaN and infinities are dropped.
                double kills = Math.Floor(JsNumber(n));
                if (key != "" && !double.IsNaN(kills) && double.IsFinite(kills) && kills > 0) counts[key] = kills;
            }
            return counts;
        }

        /// <summary>
        /// Converts any JSON value to a double by JavaScript's number coercion rules.
        /// </summary>
        public static double JsNumber(JsonElement value)
        {
            // https://tc39.es/ecma262/#sec-tonumber
            switch (value.ValueKind)
            {
                // An array converts through its single element: [] is 0, [null] is 0, [4] is 4,
                // and two or more elements give NaN.
                case JsonValueKind.Array:
                    {
                        int length = value.GetArrayLength();
                        if (length == 0) return 0;
                        if (length > 1) return double.NaN;
                        var item = value[0];
                        return item.ValueKind == JsonValueKind.Null ? 0 : JsNumber(item);
                    }
                case JsonValueKind.Null:
                    return 0;
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.False:
                    return 0;
                case JsonValueKind.Number:
                    if (value.TryGetDouble(out double n)) return n;
                    // A number that TryGetDouble rejects becomes an infinity carrying the sign of
                    // its raw text.
                    return value.GetRawText().StartsWith('-') ? double.NegativeInfinity : double.PositiveInfinity;
                case JsonValueKind.String:
                    return StringToNumber(value.GetString()!);
                // Objects and a default element give NaN.
                default:
                    return double.NaN;
            }
        }

        static double StringToNumber(string text)
        {
            // Surrounding whitespace and byte-order marks are removed first; an empty result
            // converts to 0.
            string trimmed = text.Trim().Trim('\uFEFF');
            if (trimmed.Length == 0) return 0;
            if (trimmed == "Infinity" || trimmed == "+Infinity") return double.PositiveInfinity;
            if (trimmed == "-Infinity") return double.NegativeInfinity;

            // Prefixed integers take 0x, 0o or 0b, at least one digit and no sign. "0x1F" gives
            // 31, and "0b12" gives NaN because 2 is not below the radix. A bare "0x" falls through
            // to the decimal path, where its letter makes it NaN.
            if (trimmed.Length > 2 && trimmed[0] == '0' && trimmed[1] is 'B' or 'O' or 'X' or 'b' or 'o' or 'x')
            {
                int radix = trimmed[1] is 'X' or 'x' ? 16 : trimmed[1] is 'O' or 'o' ? 8 : 2;
                double value = 0;
                for (int i = 2; i < trimmed.Length; i++)
                {
                    int digit = HexDigit(trimmed[i]);
                    if (digit < 0 || digit >= radix) return double.NaN;
                    value = value * radix + digit;
                }
                return value;
            }

            // Decimal path: any character other than digits, signs, point and exponent letters
            // gives NaN, so "1,000" is NaN. Strings passing that check still go through
            // invariant-culture TryParse, which rejects forms such as "--1"; "1e3" gives 1000.
            foreach (char c in trimmed)
                if (!CharPolyfill.IsAsciiDigit(c) && c is not '+' and not '-' and not '.' and not 'E' and not 'e')
                    return double.NaN;
            return double.TryParse(trimmed, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out double parsed) ? parsed : double.NaN;
        }

        /// <summary>
        /// Value of a hex digit in either case, or -1; the caller checks it against the radix, so
        /// one table serves binary, octal and hex.
        /// </summary>
        static int HexDigit(char c)
        {
            if (c is >= '0' and <= '9') return c - '0';
            if (c is >= 'a' and <= 'f') return c - 'a' + 10;
            return c is >= 'A' and <= 'F' ? c - 'A' + 10 : -1;
        }
    }

    public sealed class Inventory
    {
        public double Rockets;
        public List<string> Ships = new List<string>();
        public Dictionary<string, double> Ammo = new Dictionary<string, double>();
        public List<string> SideModules = new List<string>();
        public Dictionary<string, double> Hold = new Dictionary<string, double>();
        public Dictionary<string, double> Depot = new Dictionary<string, double>();
        public List<MainPiece> MainPieces = new List<MainPiece>();
        public List<string> MainSeeded = new List<string>();
        public double HelperUntil;
        public List<string> QuestsActive = new List<string>();
        public List<string> QuestsDone = new List<string>();
        public Dictionary<string, double> QuestProgress = new Dictionary<string, double>();
        public Dictionary<string, double> PortalPieces = new Dictionary<string, double>();
        public List<PortalGate> PortalGates = new List<PortalGate>();
        public List<string> Skins = new List<string>();
        public Dictionary<string, string> SkinOn = new Dictionary<string, string>();
        public double DailyDay;
        public double DailyStreak;
        public double DailyBest;
        public Dictionary<string, double> TaskCounts = new Dictionary<string, double>();
        public List<string> TaskDone = new List<string>();
        public List<string> Achieved = new List<string>();
        public string Title = "";
    }

    public sealed class Loadout
    {
        public double LaserTier;
        public string ShipId = "";
    }

    public sealed class Wallet
    {
        public double Stars;
        public double Crystal;
    }

    public sealed class LoadoutStats
    {
        public double LaserDamage;
        public double ShotDamage;
        public double RocketDamage;
        public double MaxShield;
        public double MaxHull;
        public double MaxSpeed;
        public double LootMagnet;
        public double PayoutBonus;
    }

    public sealed class PilotStanding
    {
        public double? Level;
        public double? ShipTier;
        public double? PilotRank;
        public Dictionary<string, double>? MainXp;
        public Dictionary<string, double>? MainFitted;
    }

    static class NumberDefaults
    {
        /// <summary>
        /// A single shared instance, so adding to it would change it for every holder.
        /// </summary>
        public static readonly Dictionary<string, double> NoXp = new Dictionary<string, double>();

        /// <summary>
        /// Negative zero also compares equal to zero and becomes 1; 2.5 passes through unchanged.
        /// </summary>
        public static double OrOne(double x)
        {
            // `x || 1`: zero and NaN both fall through to the default.
            return x == 0 || double.IsNaN(x) ? 1 : x;
        }
    }
}
