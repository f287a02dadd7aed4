// The materials a pilot holds and the rules for where they drop.
// Pure rules, no engine types.

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    public sealed class MaterialConfig
    {
        public string Label = "";
        public string Colour = "";
    }

    /// <summary>One material and how much of it is held.</summary>
    public sealed class MaterialStack
    {
        public string Id = "";
        public double Count;

        public MaterialStack Clone() => new()
        {
            Id = Id, Count = Count,
        };
    }

    public sealed class MaterialDrop
    {
        public string Id = "";
        public double Min;
        public double Max;
        public double Chance;
    }

    public sealed class MaterialSectorRule
    {
        public string Label = "";
        public List<string> Sectors = new();
        public List<MaterialDrop> Drops = new();
    }

    public sealed class MaterialCreatureRule
    {
        public string Label = "";
        public string Species = "";
        public string Mode = "replace";

        /// <summary>
        /// Never overrides any serializer-wide ignore rule, so Variant is written even when it is
        /// null instead of being dropped.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string? Variant;

        /// <summary>
        /// Unlike the sector rule's list, this one is nullable, so a missing list stays distinct
        /// from an empty one.
        /// </summary>
        public List<string>? Sectors;

        public List<MaterialDrop> Drops = new();
    }
}
