/*
 * Gathers shared effect helpers: rounding, a builder for EffectDef records, a neutral EffectMods
 * value and an empty effect list. ById is declared but not filled here.
 */
using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>El catálogo de efectos y sus utilidades.</summary>
internal static class EffectCatalog
{
	public const double ExpiryEpsilon = 1e-06;
	public static Dictionary<string, EffectDef> ById;

	/// <summary>
	/// The value is scaled by 10, passed through JsNumbers.Round and scaled back, keeping one
	/// decimal.
	/// </summary>
	public static double Round1(double value)
	{
		return JsNumbers.Round(value * 10d) / 10d;
	}

	public static double Round2(double value)
	{
		return JsNumbers.Round(value * 100d) / 100d;
	}

	/// <summary>
	/// Parameters are renamed onto fields: time and intensity become Duration and Magnitude, cap
	/// becomes MaxStacks, perHit becomes Interval, casterImmune becomes Direct, and source becomes
	/// Hidden.
	/// </summary>
	public static EffectDef Def(string id, string label, string kind, double time, double intensity, string stack = "refresh", double? cap = null, double? perHit = null, bool? casterImmune = null, bool? source = null)
	{
		return new EffectDef
		{
			Id = id,
			Label = label,
			Kind = kind,
			Duration = time,
			Magnitude = intensity,
			Stack = stack,
			MaxStacks = cap,
			Interval = perHit,
			Direct = casterImmune,
			Hidden = source
		};
	}

	// Los modificadores sin ningún efecto.
	public static readonly EffectMods Clear = new EffectMods
	{
		Mobility = 1d,
		Stunned = false,
		Incoming = 1d,
		Outgoing = 1d,
		HullPerSecond = 0d,
		ShieldPerSecond = 0d,
		Taken = 1d,
		Breach = 0d,
		Regen = 0d,
		Elusive = false,
		Immune = false,
		Laser = 0d,
		Leech = 0d,
		Rooted = false,
		Blind = false,
		TauntBy = -1d
	};

	/// <summary>
	/// This one list instance is shared by every caller that uses it.
	/// </summary>
	public static readonly List<EffectView> NoEffects = new List<EffectView>();
}
