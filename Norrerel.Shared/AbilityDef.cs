/*
 * Holds one ability's parameters as public fields; unset reference fields such as Effect, Costs
 * and Requires stay null, and Clone returns a separate object.
 */
using System;
using System.Collections.Generic;

namespace Norrerel.Shared
{
    public sealed class AbilityDef
    {
        public string Id = "";
        public string Label = "";
        public double Cooldown;
        public double Cast;
        public double Range;
        public double Radius;
        public string Target = "";
        public string Effect;
        public string SelfEffect;
        public double? Damage;
        public double? Blink;
        public List<string> Costs;
        public double? Charges;
        public string Requires;
        public bool? OthersOnly;
        public bool? Pilots;
        public string? Special;

        /// <summary>
        /// MemberwiseClone copies field values only, so the clone and the original share one Costs
        /// list.
        /// </summary>
        public AbilityDef Clone() => (AbilityDef)MemberwiseClone();
    }
}
