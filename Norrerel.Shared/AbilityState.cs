using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Norrerel.Shared
{
    /// <summary>A per-unit slot: the reference to its def plus mutable state.</summary>
    public sealed class AbilitySlot
    {
        /// <summary>
        /// Readonly reference to a def; the cooldown and cast fields hold this unit's own state.
        /// </summary>
        public readonly AbilityDef Definition;
        public double Cooldown;        // remaining cooldown
        public double Casting;         // remaining cast time
        public CastAim? Aim;

        public AbilitySlot(AbilityDef def)
        {
            Definition = def;
        }
    }

    /// <summary>Aim of a cast.</summary>
    public sealed class CastAim
    {
        public double Id;
        public double X;
        public double Z;
        /// <summary>
        /// Left out of JSON, so Pilot comes back false after a round trip.
        /// </summary>
        [JsonIgnore]
        public bool Pilot;
    }

    /// <summary>
    /// A caster's ability state: its slot array plus its landed list.
    /// </summary>
    public sealed class AbilitySet
    {
        public readonly List<AbilitySlot> Slots = new();
        public readonly List<double> Landed = new();
    }
}
