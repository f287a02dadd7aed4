// The main-slot pieces a pilot owns and the material costs of merging a
// module up each level.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    /// <summary>One main-slot piece in your locker.</summary>
    public sealed class MainPiece
    {
        public string Uid = "";

        /// <summary>The module id.</summary>
        public string Id = "";

        /// <summary>Mark, starting at 1.</summary>
        public double Level = 1;

        /// <summary>Experience inside the mark.</summary>
        public double Xp;

        /// <summary>Placed in a ship's slot.</summary>
        public bool Fitted;

        /// <summary>Where it is fitted; -1 while it is not.</summary>
        public double Slot = -1;

        /// <summary>
        /// Returns a new instance with all six fields copied; every field is a string or a number,
        /// so the copy can be changed without touching the original piece.
        /// </summary>
        public MainPiece Clone() => new()
        {
            Uid = Uid, Id = Id, Level = Level, Xp = Xp, Fitted = Fitted, Slot = Slot,
        };
    }

    /// <summary>One merge step's price.</summary>
    public sealed class MainMergeFee
    {
        public double Stars;
        public double Crystal;
    }

    /// <summary>
    /// One entry of MergeCosts.Costs, built by MergeCosts.Build from one string of Table: the
    /// materials needed to merge a module up to Level.
    /// </summary>
    public sealed class MainMergeStep
    {
        /// <summary>
        /// Build sets this to the list index + 1, so the step at index 0 has Level 1.
        /// </summary>
        public double Level;

        /// <summary>named ingredients.</summary>
        public Dictionary<string, double> Cost = new();
    }

    /// <summary>Merge costs: every target level -> its named parts.</summary>
    internal static class MergeCosts
    {
        /// <summary>
        /// Multiplier for karbon amounts in the first EarlyKarbonLevels steps; Build then rounds
        /// the result to a multiple of 10, with a floor of 10.
        /// </summary>
        public const double EarlyKarbonFactor = 0.5;

        /// <summary>
        /// Number of leading steps scaled: indexes 0 to 4, which are target levels 1 to 5. From
        /// level 6 on, the karbon amount in Table is used as written.
        /// </summary>
        public const int EarlyKarbonLevels = 5;

        /// <summary>
        /// Parses every Table string into a list of MainMergeStep, keyed by module id. Each
        /// comma-separated part must be an amount, one space and a material name. A part without a
        /// space makes tokens[1] throw, and a bad number makes double.Parse throw. Because Build
        /// runs from a static initializer, either failure shows up as a TypeInitializationException
        /// the first time MergeCosts is used.
        /// </summary>
        private static Dictionary<string, List<MainMergeStep>> Build()
        {
            // Ordinal keys, matching Table's comparer, so module ids match only on exact,
            // case-sensitive text.
            var result = new Dictionary<string, List<MainMergeStep>>(StringComparer.Ordinal);
            foreach (var (id, steps) in Table)
            {
                var list = new List<MainMergeStep>();
                // The position alone decides the step's level and whether the early karbon scaling
                // applies, so the order of strings in Table matters.
                for (var index = 0; index < steps.Length; index++)
                {
                    var cost = new Dictionary<string, double>(StringComparer.Ordinal);
                    foreach (var part in steps[index].Split(','))
                    {
                        // Trim drops the space after each comma. Split(' ') then needs exactly one
                        // space between amount and name; two spaces would leave an empty
                        // tokens[1].
                        var tokens = part.Trim().Split(' ');
                        // InvariantCulture makes the parse independent of the host's locale
                        // settings.
                        var amount = double.Parse(tokens[0], CultureInfo.InvariantCulture);
                        // Worked examples for index below 5: 150 karbon becomes 150 × 0.5 = 75,
                        // then 75 / 10 = 7.5, which Math.Round takes to 8 (ties go to the even
                        // number), giving 80. 50 karbon becomes 25, then 2.5, which rounds to 2,
                        // giving 20. Any amount of 10 or less scales to at most 0.5, rounds to 0
                        // and is lifted to the floor of 10.
                        if (tokens[1] == "karbon" && index < EarlyKarbonLevels)
                            amount = Math.Max(10, Math.Round(amount * EarlyKarbonFactor / 10d) * 10d);
                        // The karbon test above uses the name as written in Table, before this
                        // lookup. Renamed then exchanges karbon and bakir, so for mm-optic level 1
                        // the scaled 80 is stored under "bakir". If two parts of one step end up
                        // with the same name, the later amount overwrites the earlier.
                        cost[Renamed.TryGetValue(tokens[1], out var material) ? material : tokens[1]] = amount;
                    }
                    list.Add(new MainMergeStep { Level = index + 1, Cost = cost });
                }
                result[id] = list;
            }
            return result;
        }

        /// <summary>
        /// Raw merge costs per module id: the string at position i is the step to level i + 1,
        /// written as "amount name" parts separated by commas. Only the fifteen class modules
        /// appear here; the catalogue's mm-laser and mm-rocket have no entry, so a Costs lookup for
        /// them finds nothing.
        /// </summary>
        private static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["mm-optic"] = new[] { "150 karbon, 120 demir", "250 karbon, 220 demir, 80 bakir", "350 demir, 150 bakir, 90 celik", "110 karbon, 250 bakir, 180 celik", "310 lityum, 260 titanyum", "250 lityum, 220 titanyum, 60 uranyum", "300 titanyum, 95 uranyum, 50 plutonyum", "140 uranyum, 90 plutonyum, 65 notronyum", "130 plutonyum, 110 notronyum, 25 kuantum", "180 notronyum, 60 kuantum" },
            ["mm-plate-war"] = new[] { "180 demir, 100 karbon", "280 demir, 150 karbon, 70 bakir", "50 karbon, 180 bakir, 120 celik", "150 karbon, 310 celik", "280 lityum, 320 titanyum", "200 lityum, 310 titanyum, 50 uranyum", "350 titanyum, 90 uranyum, 60 plutonyum", "130 uranyum, 100 plutonyum, 70 notronyum", "120 plutonyum, 120 notronyum, 20 kuantum", "190 notronyum, 65 kuantum" },
            ["mm-surge"] = new[] { "180 karbon, 90 demir", "220 karbon, 140 demir, 110 bakir", "90 karbon, 230 bakir, 80 celik", "210 karbon, 260 celik", "320 lityum, 200 titanyum", "150 titanyum, 110 uranyum, 40 plutonyum", "160 uranyum, 80 plutonyum, 45 notronyum", "120 plutonyum, 115 notronyum, 15 kuantum", "140 notronyum, 35 kuantum", "190 notronyum, 70 kuantum" },
            ["mm-overload"] = new[] { "180 karbon, 80 demir", "260 karbon, 120 demir, 60 bakir", "60 karbon, 160 bakir, 110 celik", "120 karbon, 320 celik", "270 lityum, 280 titanyum", "210 lityum, 240 titanyum, 75 uranyum", "280 titanyum, 110 uranyum, 45 plutonyum", "140 uranyum, 85 plutonyum, 50 notronyum", "120 plutonyum, 100 notronyum, 30 kuantum", "150 notronyum, 75 kuantum" },
            ["mm-keen"] = new[] { "120 karbon, 150 demir", "200 karbon, 240 demir, 90 bakir", "70 karbon, 180 bakir, 150 celik", "150 karbon, 370 celik", "280 lityum, 320 titanyum", "180 lityum, 320 titanyum, 60 uranyum", "290 titanyum, 90 uranyum, 70 plutonyum", "110 uranyum, 130 plutonyum, 60 notronyum", "150 plutonyum, 120 notronyum, 35 kuantum", "160 notronyum, 80 kuantum" },
            ["mm-shadow"] = new[] { "250 karbon, 100 demir", "320 karbon, 120 demir, 50 bakir", "120 karbon, 150 bakir, 90 celik", "210 karbon, 230 celik", "350 lityum, 200 titanyum", "130 titanyum, 120 uranyum, 50 plutonyum", "140 uranyum, 90 plutonyum, 60 notronyum", "110 plutonyum, 130 notronyum, 20 kuantum", "180 notronyum, 45 kuantum", "220 notronyum, 85 kuantum" },
            ["mm-ember"] = new[] { "120 karbon, 100 demir", "200 karbon, 150 demir, 80 bakir", "80 karbon, 220 bakir, 90 celik", "180 karbon, 280 celik", "340 lityum, 260 titanyum", "210 lityum, 310 titanyum, 70 uranyum", "280 titanyum, 130 uranyum, 60 plutonyum", "110 uranyum, 140 plutonyum, 50 notronyum", "130 plutonyum, 110 notronyum, 25 kuantum", "160 notronyum, 70 kuantum" },
            ["mm-openwound"] = new[] { "100 karbon, 180 demir", "150 karbon, 260 demir, 90 bakir", "60 karbon, 160 bakir, 140 celik", "110 karbon, 350 celik", "280 lityum, 330 titanyum", "190 lityum, 280 titanyum, 65 uranyum", "310 titanyum, 110 uranyum, 60 plutonyum", "130 uranyum, 110 plutonyum, 65 notronyum", "140 plutonyum, 130 notronyum, 30 kuantum", "180 notronyum, 75 kuantum" },
            ["mm-chill"] = new[] { "150 karbon, 90 demir", "230 karbon, 130 demir, 70 bakir", "90 karbon, 210 bakir, 110 celik", "150 karbon, 320 celik", "350 lityum, 250 titanyum", "230 lityum, 260 titanyum, 60 uranyum", "290 titanyum, 120 uranyum, 55 plutonyum", "130 uranyum, 100 plutonyum, 70 notronyum", "120 plutonyum, 150 notronyum, 35 kuantum", "200 notronyum, 85 kuantum" },
            ["mm-plate"] = new[] { "180 demir, 100 karbon", "260 demir, 150 karbon, 80 bakir", "60 karbon, 180 bakir, 120 celik", "130 karbon, 350 celik", "290 lityum, 320 titanyum", "160 lityum, 340 titanyum, 60 uranyum", "360 titanyum, 90 uranyum, 80 plutonyum", "120 uranyum, 120 plutonyum, 65 notronyum", "150 plutonyum, 130 notronyum, 25 kuantum", "180 notronyum, 75 kuantum" },
            ["mm-absorb"] = new[] { "120 karbon, 100 demir", "200 karbon, 150 demir, 90 bakir", "80 karbon, 230 bakir, 90 celik", "140 karbon, 300 celik", "320 lityum, 250 titanyum", "240 lityum, 220 titanyum, 75 uranyum", "260 titanyum, 130 uranyum, 55 plutonyum", "140 uranyum, 100 plutonyum, 75 notronyum", "130 plutonyum, 160 notronyum, 35 kuantum", "210 notronyum, 80 kuantum" },
            ["mm-nano"] = new[] { "180 karbon, 80 demir", "250 karbon, 120 demir, 70 bakir", "80 karbon, 190 bakir, 100 celik", "150 karbon, 300 celik", "310 lityum, 230 titanyum", "220 lityum, 280 titanyum, 60 uranyum", "310 titanyum, 120 uranyum, 60 plutonyum", "130 uranyum, 110 plutonyum, 80 notronyum", "140 plutonyum, 180 notronyum, 40 kuantum", "240 notronyum, 90 kuantum" },
            ["mm-succour"] = new[] { "180 karbon, 80 demir", "260 karbon, 120 demir, 80 bakir", "70 karbon, 210 bakir, 100 celik", "150 karbon, 270 celik", "320 lityum, 240 titanyum", "230 lityum, 240 titanyum, 65 uranyum", "280 titanyum, 130 uranyum, 60 plutonyum", "140 uranyum, 110 plutonyum, 70 notronyum", "130 plutonyum, 160 notronyum, 35 kuantum", "220 notronyum, 85 kuantum" },
            ["mm-circle"] = new[] { "120 karbon, 150 demir", "200 karbon, 240 demir, 80 bakir", "80 karbon, 170 bakir, 150 celik", "140 karbon, 330 celik", "320 lityum, 290 titanyum", "220 lityum, 310 titanyum, 60 uranyum", "280 titanyum, 110 uranyum, 75 plutonyum", "130 uranyum, 110 plutonyum, 70 notronyum", "150 plutonyum, 140 notronyum, 35 kuantum", "200 notronyum, 80 kuantum" },
            ["mm-heartbeat"] = new[] { "100 karbon, 180 demir", "150 karbon, 260 demir, 90 bakir", "70 karbon, 220 bakir, 110 celik", "150 karbon, 330 celik", "330 lityum, 280 titanyum", "210 lityum, 290 titanyum, 70 uranyum", "320 titanyum, 140 uranyum, 55 plutonyum", "150 uranyum, 100 plutonyum, 75 notronyum", "140 plutonyum, 160 notronyum, 40 kuantum", "220 notronyum, 85 kuantum" },
        };

        /// <summary>
        /// Applied to every material name after parsing, in both directions: a Table "karbon" is
        /// stored as "bakir" and a Table "bakir" as "karbon"; other names pass through unchanged.
        /// Static initializers run in textual order, so this field and Table must stay above Costs.
        /// Otherwise Build would read null.
        /// </summary>
        private static readonly Dictionary<string, string> Renamed = new()
        {
            ["karbon"] = "bakir",
            ["bakir"] = "karbon",
        };

        /// <summary>target level (1..10) -> the named ingredients, per module id.</summary>
        public static readonly Dictionary<string, List<MainMergeStep>> Costs = Build();
    }
}
