using System;

namespace Norrerel.Shared;

/// <summary>Un proyectil enemigo: daño, cadencia, velocidad y alcance.</summary>
public sealed class HostileRocket
{
	public double Damage;
	public double Interval;
	public double Speed;
	public double Range;

	/// <summary>Una copia superficial.</summary>
	public HostileRocket Clone()
	{
		// All fields are doubles, so the shallow copy is independent of the original.
		return (HostileRocket)MemberwiseClone();
	}
}

/// <summary>Lo que cobra quien lo tumba.</summary>
public sealed class Bounty
{
	public double Credits;
	public double Xp;
}

public sealed class CreatureKind
{
	/// <summary>
	/// Variant has no default. It stays null when absent and is then omitted on write.
	/// </summary>
	public string Variant;
	public string Species = "";
}

/// <summary>El nombre del jefe y sus valores propios.</summary>
public sealed class BossOptions
{
	public string Id = "";
	public string Label = "";
	public double? Presence;
	public double? Hull;
}
