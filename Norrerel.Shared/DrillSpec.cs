using System.Collections.Generic;

namespace Norrerel.Shared;

public sealed class DrillEntry
{
	public string Id = "";
	public double Count;
	// El nivel propio; ausente si no lo hay.
	public double? Level;
}

/// <summary>
/// Un ensayo de duelo ya saneado: si las naves reaparecen, la semilla, los contendientes y el piloto.
/// </summary>
public sealed class DrillSpec
{
	public bool Respawn;
	/// <summary>
	/// A double, like every number read from JSON.
	/// </summary>
	public double Seed;
	public List<DrillEntry> Entries = new List<DrillEntry>();
	public RivalPilot Pilot = new RivalPilot();
}

/// <summary>El recuento de un ensayo de duelo terminado.</summary>
public sealed class DrillTally
{
	public double Elapsed;
	public double Dealt;
	public double Taken;
	public double Kills;
	public double Deaths;
	public double Shots;
	public double Hits;
	public double Alive;
	// El número de pilotos que peleaban.
	public double Total;
}

/// <summary>
/// The fields are nullable so an absent option can be told apart from false or zero. Pilot is an
/// untyped object.
/// </summary>
public sealed class SanitiseDrillOptions
{
	/// <summary>Si las naves que caen reaparecen.</summary>
	public System.Nullable<bool> Respawn;
	public System.Nullable<double> Seed;
	public object Pilot;
}
