/*
 * Turns the catalogue's three row buckets into game configs and reports on what could not be read.
 * ConvertCatalogue copies each bucket and sorts it by SortOrder. It converts the creature and hull
 * rows through Rules, checks the hulls against the built-in race/class pairs, and groups
 * population rows by sector. Every step appends to one shared problems list, which Report hands on
 * without copying. Points and StringifyPoints read and write the JSON geometry cells of a hull
 * row, and the CoercedField types carry the result for one field: a value or a reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
#region Catalogue rows
/// <summary>One creature as the catalogue stores it.</summary>
public sealed class CreatureRow
{
    public string CreatureId = "";
    public string Label = "";
    public string Model = "";
    public string Stance = "";
    public double Level;
    public double ModelScale;
    public double ModelYaw;
    public double MaxHealth;
    public double HitRadius;
    public double BarHeight;
    public double MaxSpeed;
    public double Accel;
    public double Brake;
    public double TurnRate;
    public double ArriveRadius;
    public double AggroRange;
    public double Standoff;
    public double Tenacity;
    public double WeaponDamage;
    public double WeaponInterval;
    public double WeaponSpeed;
    public double WeaponRange;
    public double WeaponBoltLength;
    public double RespawnDelay;
    /// <summary>
    /// Condition Never overrides any serializer option that drops nulls, so an unset value is
    /// written out as null instead of being left out.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? BountyCredits;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? BountyXp;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? Aim;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? RocketDamage;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? RocketInterval;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? RocketSpeed;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? RocketRange;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string Livery;
    public bool Boss;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public double? Presence;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string Species;
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string Variant;
    public double SortOrder;

    /// <summary>
    /// Every field is a number, a bool or an immutable string, so this shallow copy can be edited
    /// without touching the original row.
    /// </summary>
    public CreatureRow Clone()
    {
        return (CreatureRow)MemberwiseClone();
    }
}

/// <summary>One player hull as the catalogue stores it; its engines and muzzles are JSON cells.</summary>
public sealed class HullRow
{
    public string HullId = "";
    public string Label = "";
    public string Race = "";
    public string ClassId = "";
    public string Model = "";
    public string EnginesJson = "";
    public string MuzzlesJson = "";
    public double ModelScale;
    public double ModelYaw;
    public double LaserDamage;
    public double LootMagnet;
    public double PayoutBonus;
    public double RocketCadence;
    public double MaxSpeed;
    public double Accel;
    public double Brake;
    public double TurnRate;
    public double ArriveRadius;
    public double MaxHull;
    public double MaxShield;
    public double ShieldRegen;
    public double ShieldDelay;
    public double HullRepair;
    public double WeaponInterval;
    public double WeaponSpeed;
    public double WeaponRange;
    public double WeaponBoltLength;
    public double SortOrder;

    public HullRow Clone()
    {
        return (HullRow)MemberwiseClone();
    }
}

/// <summary>How many of one creature a sector holds.</summary>
public sealed class PopulationRow
{
    public string SectorId = "";
    public string CreatureId = "";
    public double Count;
    public double SortOrder;

    public PopulationRow Clone()
    {
        return (PopulationRow)MemberwiseClone();
    }
}

/// <summary>
/// ConvertCatalogue reads these lists but never reorders them, because it sorts copies.
/// </summary>
public sealed class CatalogueRows
{
    public List<CreatureRow> Creatures = new();
    public List<HullRow> Hulls = new();
    public List<PopulationRow> Populations = new();
}
#endregion

#region Catalogue results
/// <summary>A choice for an enumerated column.</summary>
public sealed class CatalogueChoice
{
    public string Value = "";
    public string Label = "";
}

/// <summary>
/// One editable column.
/// </summary>
public sealed class CatalogueField
{
    public string Key = "", Label = "", Kind = "", Group = "";
    public bool? Nullable;
    public double? Min, Max, Step;
    public List<CatalogueChoice> Choices;
    public string Source, Hint;
    public bool? Editable;
}

/// <summary>How many rows there are and what could not be read.</summary>
public sealed class CatalogueReport
{
    /// <summary>
    /// Report sets Hulls to zero when any built-in race/class pair is uncovered, and Sectors counts
    /// only sectors that kept at least one population.
    /// </summary>
    public double Creatures, Hulls, Sectors;
    public List<CatalogueProblem> Problems = new();
}

/// <summary>A row that could not be read, and why.</summary>
public sealed class CatalogueProblem
{
    public string What = "";
    public string Why = "";
}
#endregion

#region Rows in, configs out
internal sealed class ConvertedCatalogue
{
    public List<EnemyConfig> Creatures = new List<EnemyConfig>();
    public List<ShipConfig> Hulls = new List<ShipConfig>();
    /// <summary>
    /// Keyed by SectorId, with each list in the sorted order of its population rows.
    /// </summary>
    public Dictionary<string, List<SectorPopulation>> ByMap = new Dictionary<string, List<SectorPopulation>>();
    /// <summary>
    /// Race/ShipClass pairs of the built-in hulls that no converted hull covers.
    /// </summary>
    public List<string> Missing = new List<string>();
    public List<CatalogueProblem> Problems = new List<CatalogueProblem>();
}

internal static class CatalogueBuilder
{
    /// <summary>
    /// Writes hull geometry back as a JSON list; a non-finite coordinate is written as null.
    /// </summary>
    public static string StringifyPoints(IEnumerable<HullPoint> points)
    {
        var text = new StringBuilder("[");
        bool first = true;
        foreach (HullPoint point in points)
        {
            // A comma goes before every point except the first.
            if (!first)
                text.Append(',');
            first = false;
            text.Append("{\"x\":").Append(Num(point.X)).Append(",\"y\":").Append(Num(point.Y)).Append(",\"z\":").Append(Num(point.Z));
            // Only an engine port whose Scale has a value gets a scale key, so plain muzzle points
            // stay x, y, z.
            if (point is EnginePort engine && engine.Scale.HasValue)
                text.Append(",\"scale\":").Append(Num(engine.Scale.GetValueOrDefault()));
            text.Append('}');
        }
        return text.Append(']').ToString();
    }

    private static string Num(double x)
    {
        // JSON has no literal for NaN or infinity.
        if (!double.IsFinite(x))
            return "null";
        return JsNumbers.Str(x);
    }

    /// <summary>
    /// A hull's geometry cell as a list of points. Invalid JSON, a non-list and a point without finite
    /// x, y and z each add a problem; a point's scale is optional and kept only when finite.
    /// </summary>
    public static List<T> Points<T>(string json, string what, List<CatalogueProblem> problems) where T : HullPoint, new()
    {
        JsonDocument doc;
        try
        {
            // Malformed text becomes one problem and an empty list, so one bad cell does not stop
            // the rest of the conversion.
            doc = JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            problems.Add(new CatalogueProblem { What = what, Why = "geometry is not valid JSON" });
            return new List<T>();
        }
        // Disposes the parsed document on every return path below.
        using (doc)
        {
            JsonElement root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Array)
            {
                problems.Add(new CatalogueProblem { What = what, Why = "geometry is not a list" });
                return new List<T>();
            }
            var points = new List<T>();
            foreach (JsonElement entry in root.EnumerateArray())
            {
                // Arrays get past this check, but Finite returns null for anything that is not an
                // object. An array entry is therefore reported as missing x, y or z.
                if (entry.ValueKind != JsonValueKind.Object && entry.ValueKind != JsonValueKind.Array)
                {
                    problems.Add(new CatalogueProblem { What = what, Why = "a geometry point is not an object" });
                    continue;
                }
                double? x = Finite(entry, "x");
                double? y = Finite(entry, "y");
                double? z = Finite(entry, "z");
                if (!x.HasValue || !y.HasValue || !z.HasValue)
                {
                    problems.Add(new CatalogueProblem { What = what, Why = "a geometry point is missing x, y or z" });
                    continue;
                }
                // The new() constraint lets the same reader build muzzle points and engine ports.
                var point = new T { X = x.Value, Y = y.Value, Z = z.Value };
                if (point is EnginePort engine)
                {
                    // A missing or invalid scale is not a problem. The port simply keeps its
                    // default Scale.
                    double? scale = Finite(entry, "scale");
                    if (scale.HasValue)
                        engine.Scale = scale.GetValueOrDefault();
                }
                points.Add(point);
            }
            return points;
        }
    }

    /// <summary>
    /// Returns null for a non-object, a missing key, or a non-number such as the string "1". It
    /// also returns null for a number like 1e400 that does not fit a finite double.
    /// </summary>
    private static double? Finite(JsonElement entry, string key)
    {
        if (entry.ValueKind != JsonValueKind.Object)
            return null;
        if (!entry.TryGetProperty(key, out JsonElement value) || value.ValueKind != JsonValueKind.Number)
            return null;
        if (!value.TryGetDouble(out double number) || !double.IsFinite(number))
            return null;
        return number;
    }

    /// <summary>
    /// The match is exact and case-sensitive, so "Passive" fails.
    /// </summary>
    public static bool IsStance(string value)
    {
        return value == "passive" || value == "aggressive";
    }

    public static CatalogueReport Report(ConvertedCatalogue converted)
    {
        return new CatalogueReport
        {
            Creatures = converted.Creatures.Count,
            Hulls = converted.Missing.Count == 0 ? converted.Hulls.Count : 0,
            Sectors = converted.ByMap.Count,
            Problems = converted.Problems,
        };
    }

    /// <summary>
    /// Turns the three buckets into configs, each sorted by its rows' SortOrder. A population naming no
    /// known creature is a problem; one with no count is skipped.
    /// </summary>
    public static ConvertedCatalogue ConvertCatalogue(CatalogueRows rows)
    {
        // Problems arrive in order: creature rows, hull rows, missing pairs, then populations.
        var problems = new List<CatalogueProblem>();

        List<CreatureRow> creatureRows = rows.Creatures.ToList();
        // The comparer subtracts SortOrders, so orders 1 and 3 give -2 and the lower SortOrder
        // comes first. The sort works on a copy, so the caller's list keeps its order.
        JsNumbers.SortStable(creatureRows, (CreatureRow a, CreatureRow b) => a.SortOrder - b.SortOrder);
        // Rows that Rules cannot convert give null and are dropped. The ! only tells the compiler
        // the filtered values are non-null.
        List<EnemyConfig> creatures = creatureRows
            .Select(row => Rules.RowToCreature(row, problems))
            .Where(config => config != null)
            .Select(config => config!)
            .ToList();

        List<HullRow> hullRows = rows.Hulls.ToList();
        JsNumbers.SortStable(hullRows, (HullRow a, HullRow b) => a.SortOrder - b.SortOrder);
        List<ShipConfig> hulls = hullRows
            .Select(row => Rules.RowToHull(row, problems))
            .Where(config => config != null)
            .Select(config => config!)
            .ToList();

        // Coverage is judged on converted hulls only, so a hull row that failed conversion leaves
        // its pair missing.
        List<string> missing = MissingPairs(hulls);
        if (missing.Count > 0)
            problems.Add(new CatalogueProblem { What = "hulls", Why = "no hull for " + string.Join(", ", missing) + " — keeping the build's fifteen" });

        // Only creatures that converted count as known. A population naming a creature whose row
        // failed is therefore reported as naming no creature.
        var knownCreatures = new HashSet<string>(creatures.Select(config => config.Id));
        var byMap = new Dictionary<string, List<SectorPopulation>>();
        List<PopulationRow> populationRows = rows.Populations.ToList();
        JsNumbers.SortStable(populationRows, (PopulationRow a, PopulationRow b) => a.SortOrder - b.SortOrder);
        foreach (PopulationRow row in populationRows)
        {
            // A zero or negative count is skipped without a problem.
            if (row.Count <= 0)
                continue;
            if (!knownCreatures.Contains(row.CreatureId))
            {
                problems.Add(new CatalogueProblem { What = row.SectorId + " population", Why = "no creature \"" + row.CreatureId + "\"" });
                continue;
            }
            // Sectors are created on first use. Example: (s1, wolf, 3), (s1, bat, 0) and (s2,
            // moth, 2) with no moth creature give s1 holding wolf alone. The moth row becomes a
            // problem, so s2 never appears and the report shows one sector.
            if (!byMap.TryGetValue(row.SectorId, out List<SectorPopulation> entries))
            {
                entries = new List<SectorPopulation>();
                byMap[row.SectorId] = entries;
            }
            // Rows for the same creature in the same sector are not merged. Each one adds its own
            // entry.
            entries.Add(new SectorPopulation { Id = row.CreatureId, Count = row.Count });
        }

        return new ConvertedCatalogue
        {
            Creatures = creatures,
            Hulls = hulls,
            ByMap = byMap,
            Missing = missing,
            Problems = problems,
        };
    }

    /// <summary>The race/class pairs of the built-in hulls that no given hull covers.</summary>
    public static List<string> MissingPairs(List<ShipConfig> hulls)
    {
        // Pairs are compared as exact "Race/ShipClass" strings, so a difference in case counts as
        // a different pair.
        var present = new HashSet<string>(hulls.Select(hull => hull.Race + "/" + hull.ShipClass));
        var missing = new List<string>();
        // Missing pairs come out in the order of Rules.DefaultHulls.
        foreach (ShipConfig builtIn in Rules.DefaultHulls)
        {
            string pair = builtIn.Race + "/" + builtIn.ShipClass;
            if (!present.Contains(pair))
                missing.Add(pair);
        }
        return missing;
    }
}
#endregion

#region One field, coerced
/// <summary>
/// Ok is set by each subclass's constructor: true with a Value, false with a Why. Callers can test
/// either Ok or the type.
/// </summary>
public abstract class CoercedField
{
    public bool Ok;
}

public sealed class CoercedFieldTrue : CoercedField
{
    /// <summary>
    /// Held as object, so a number stored here is boxed and must be cast back by the reader.
    /// </summary>
    public object Value;

    public CoercedFieldTrue(object value)
    {
        Ok = true;
        Value = value;
    }
}

public sealed class CoercedFieldFalse : CoercedField
{
    public string Why;

    public CoercedFieldFalse(string why)
    {
        Ok = false;
        Why = why;
    }
}
#endregion
}
