/*
 * Holds fixed client-side catalog data: pilot ranks, race, ship class and ability ids, laser
 * grades, map sizes and a few limits. Ranks and LaserGrades are arrays of the two immutable
 * classes declared here, exposed as read-only lists. RankLabel and AbilityUnlockLevel check the
 * index and return an empty string or 0 when it is out of range. Colours are parsed with Hex,
 * which falls back to magenta, not to the white used by StringsExtra.Colour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI
{
    // A pilot rank and the points it needs
    public sealed class RankStep
    {
        public readonly string Id, Label; public readonly int Points;
        public RankStep(string id, string label, int points) { Id = id; Label = label; Points = points; }
    }
    // A laser ammunition grade
    public sealed class LaserGrade
    {
        /// <summary>
        /// Price and Cooldown are nullable. In LaserGrades, L4 and L5 have no price, only L5 has a
        /// cooldown (4), and only L3 sets Drain.
        /// </summary>
        public readonly int Tier; public readonly string Label; public readonly Color Colour; public readonly float Multiplier;
        public readonly int? Price; public readonly float? Cooldown; public readonly bool Drain;
        public LaserGrade(int tier, string label, Color colour, float multiplier, int? price, float? cooldown = null, bool drain = false)
        { Tier = tier; Label = label; Colour = colour; Multiplier = multiplier; Price = price; Cooldown = cooldown; Drain = drain; }
    }
    public static class UiCatalog
    {
        // Pilot ranks
        public static readonly IReadOnlyList<RankStep> Ranks = new RankStep[]
        {
            new RankStep("er","Er",0), new RankStep("onbasi","Onbaşı",1500), new RankStep("cavus","Çavuş",4000),
            new RankStep("ustcavus","Üstçavuş",8000), new RankStep("bascavus","Başçavuş",13000),
            new RankStep("astegmen","Asteğmen",20000), new RankStep("tegmen","Teğmen",28000), new RankStep("ustegmen","Üsteğmen",38000),
            new RankStep("yuzbasi","Yüzbaşı",50000), new RankStep("binbasi","Binbaşı",65000), new RankStep("yarbay","Yarbay",83000),
            new RankStep("albay","Albay",105000), new RankStep("tuggeneral","Tuğgeneral",130000), new RankStep("tumgeneral","Tümgeneral",160000),
            new RankStep("korgeneral","Korgeneral",195000), new RankStep("orgeneral","Orgeneral",235000), new RankStep("maresal","Mareşal",280000),
        };
        /// <summary>
        /// Ranks holds 17 entries in order of rising points, so the highest index is 16. A rank
        /// number is an index into Ranks.
        /// </summary>
        public static int MaxPilotRank { get { return Ranks.Count - 1; } }
        /// <summary>
        /// Out-of-range ranks give an empty string. Valid ones ask Loc.T for
        /// data.ranks.&lt;id&gt;.label with the built-in label as default; for example, rank 2 uses
        /// data.ranks.cavus.label.
        /// </summary>
        public static string RankLabel(int rank) { return rank >= 0 && rank < Ranks.Count ? Loc.T("data.ranks." + Ranks[rank].Id + ".label", Ranks[rank].Label) : ""; }
        public static readonly IReadOnlyList<string> RaceIds = new string[] { "aitarion", "varkon", "elexis" };
        public static readonly IReadOnlyList<string> ShipClassIds = new string[] { "warrior", "assassin", "mage", "tank", "mender" };
        public static readonly IReadOnlyList<int> AbilityUnlockLevels = new int[] { 5, 10, 15 };
        public static readonly IReadOnlyList<string> AbilityKeys = new string[] { "Q", "W", "E", "R" };
        public static IReadOnlyList<string> AbilitiesForClass(string shipClass)
        {
            // Each listed class returns a new three-id array on every call. Any other value,
            // including null, gets an empty array.
            switch (shipClass)
            {
                case "warrior": return new string[] { "purfocus", "bravado", "dominion" };
                case "assassin": return new string[] { "shadowcloak", "shadowstep", "execute" };
                case "tank": return new string[] { "provoke", "quake", "bastion" };
                case "mender": return new string[] { "hulltransfer", "shieldtransfer", "lifering" };
                case "mage": return new string[] { "multiember", "deathgrip", "elementpower" };
                default: return new string[0];
            }
        }
        /// <summary>
        /// Slots 0 to 2 give levels 5, 10 and 15, and any other slot gives 0.
        /// </summary>
        public static int AbilityUnlockLevel(int slot) { return slot >= 0 && slot < AbilityUnlockLevels.Count ? AbilityUnlockLevels[slot] : 0; }
        public static readonly IReadOnlyList<LaserGrade> LaserGrades = new LaserGrade[]
        {
            new LaserGrade(1, "L1", Hex("#ffb057"), 0.6f, 10), new LaserGrade(2, "L2", Hex("#5dff9b"), 0.8f, 30),
            new LaserGrade(3, "L3", Hex("#41b6ff"), 0.6f, 80, null, true), new LaserGrade(4, "L4", Hex("#ffffff"), 1f, null),
            new LaserGrade(5, "L5", Hex("#ff1f3d"), 1.2f, null, 4f),
        };
        // Map side lengths
        public static readonly IReadOnlyList<int> MapSides = new int[] { 180, 240, 300 };
        /// <summary>
        /// Hex is a static method, so calling it from the LaserGrades initializer does not depend
        /// on field order.
        /// </summary>
        public static Color Hex(string hex) { return ColorUtility.TryParseHtmlString(hex, out var colour) ? colour : Color.magenta; }
        public const int GroupMax = 5;
        public const int HoldCapacity = 3000;
    }
}
