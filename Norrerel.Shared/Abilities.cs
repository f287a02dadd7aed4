using System.Collections.Generic;

namespace Norrerel.Shared
{
    public sealed class CasterState
    {
        public bool Alive;
        public bool Stunned;
        public double Level;
    }

    public sealed class AbilityEffectsResult
    {
        public EffectDef? OnTarget;
        public EffectDef? OnSelf;
        public List<EffectDef> Costs = new();
    }

    /// <summary>One ability row of the view a peer receives about a unit.</summary>
    public sealed class AbilityView
    {
        public double CooldownLeft;
        public double CastLeft;
    }

    /// <summary>
    /// Ability helpers: the catalogue of defs, rounding and slot lookup.
    /// </summary>
    internal static class AbilityUtil
    {
        /// <summary>The catalogue of abilities, keyed by their string ids.</summary>
        public static Dictionary<string, AbilityDef> ById = null!;
        public static readonly List<AbilityView> NoAbilities = new();

        /// <summary>
        /// Scales by ten, rounds, then scales back to keep one decimal: 2.34 becomes 23.4, then 23,
        /// then 2.3.
        /// </summary>
        public static double Round1(double value)
            => JsNumbers.Round(value * 10) / 10;

        /// <summary>
        /// Returns null for a fractional, negative or out-of-range slot; the integer check runs
        /// first so the cast never truncates.
        /// </summary>
        public static AbilitySlot? SlotAt(AbilitySet set, double slot)
            => JsNumbers.IsInteger(slot) && slot >= 0 && slot < set.Slots.Count
                ? set.Slots[(int)slot] : null;
    }
}
