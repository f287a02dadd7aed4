namespace Norrerel.Shared;

/// <summary>La ficha de un efecto.</summary>
public sealed class EffectDef
{
	/// <summary>Una copia superficial de la ficha.</summary>
	public EffectDef Clone()
	{
		// Every field is a string or a (nullable) value, so the copy shares nothing mutable with
		// the original.
		return (EffectDef)MemberwiseClone();
	}

	// id, label, kind, stack, duration, magnitude: esos seis son los argumentos de Def() y vienen
	// siempre; lo demás es opcional.
	public string Id = "";
	public string Label = "";
	public string Kind = "";
	public double Duration;
	public double Magnitude;
	public string Stack = "";
	public double? MaxStacks;
	public double? Interval;
	public bool? Direct;
	public bool? Hidden;
}

/// <summary>Una copia puesta y corriendo de un efecto.</summary>
public sealed class EffectInstance
{
	/// <summary>
	/// Def is shared by reference, not copied. Editing it changes every instance built from it, so
	/// Clone a def first to vary it.
	/// </summary>
	public readonly EffectDef Def;
	public double Remaining;
	public double Magnitude;
	public double Source;
	/// <summary>El daño acumulado que todavía no se ha aplicado.</summary>
	public double Pending;
	public double Since;

	public EffectInstance(EffectDef def)
	{
		Def = def;
	}
}

/// <summary>Un daño pendiente de un efecto.</summary>
public sealed class EffectDamage
{
	public double Amount;
	public double Source;
	public bool Direct;
	public string DefId = "";
}

/// <summary>
/// Los modificadores que suman los efectos en este instante. <c>Assign</c> copia en su sitio sin
/// reservar memoria; <c>Clone</c> hace una copia nueva.
/// </summary>
public sealed class EffectMods
{
	public double Mobility;
	public bool Stunned;
	public double Incoming;
	public double Outgoing;
	public double HullPerSecond;
	public double ShieldPerSecond;
	public double Taken;
	public double Breach;
	public double Regen;
	public bool Elusive;
	public bool Immune;
	public double Laser;
	public double Leech;
	public bool Rooted;
	public bool Blind;
	public double TauntBy;

	public EffectMods Clone()
	{
		// All fields are value types, so the copy is fully independent.
		return (EffectMods)MemberwiseClone();
	}

	/// <summary>Copia campo por campo.</summary>
	public void Assign(EffectMods from)
	{
		// A field added to EffectMods must also be copied here, or Assign leaves it stale.
		Mobility = from.Mobility;
		Stunned = from.Stunned;
		Incoming = from.Incoming;
		Outgoing = from.Outgoing;
		HullPerSecond = from.HullPerSecond;
		ShieldPerSecond = from.ShieldPerSecond;
		Taken = from.Taken;
		Breach = from.Breach;
		Regen = from.Regen;
		Elusive = from.Elusive;
		Immune = from.Immune;
		Laser = from.Laser;
		Leech = from.Leech;
		Rooted = from.Rooted;
		Blind = from.Blind;
		TauntBy = from.TauntBy;
	}
}

/// <summary>El conjunto de efectos que lleva cada nave.</summary>
public sealed class EffectSet
{
	/// <summary>
	/// The references are readonly, but the lists and Mods are meant to be filled and cleared in
	/// place.
	/// </summary>
	public readonly System.Collections.Generic.List<EffectInstance> Active = new System.Collections.Generic.List<EffectInstance>();
	public readonly EffectMods Mods = Rules.ClearMods();
	public readonly System.Collections.Generic.List<EffectDamage> Due = new System.Collections.Generic.List<EffectDamage>();
	public readonly System.Collections.Generic.List<string> Expired = new System.Collections.Generic.List<string>();
}

/// <summary>Cómo se aplica un efecto nuevo.</summary>
public sealed class ApplyOptions
{
	public double? Source;
	public double? Magnitude;
	public double? Duration;
}

/// <summary>El efecto tal como viaja al cliente.</summary>
public sealed class EffectView
{
	/// <summary>
	/// With the camelCase policy these go out as k, t, m, n and d.
	/// </summary>
	public double K;
	public double T;
	public double M;
	public double N;
	public string D = "";
}
