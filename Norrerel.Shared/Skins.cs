using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>Un color de un diseño del catálogo de aspectos.</summary>
public sealed class SkinPalette
{
	public string Id = "";
	public string Label = "";
	public double Price;
	// El color de la muestra de la tienda.
	public string Swatch = "#888888";
	public bool Ready;
}

public sealed class SkinDesign
{
	// El diseño de serie se llama "base".
	public string Id = "base";
	public string Label = "";
	/// <summary>
	/// Null Model, ModelScale, Engines or Muzzles are omitted on write. SkinShip's values cover
	/// designs that bring none.
	/// </summary>
	public string Model;
	public double? ModelScale;
	public List<EnginePort> Engines;
	public List<HullPoint> Muzzles;
	/// <summary>
	/// Starts as an empty list, so a design without palettes still writes [].
	/// </summary>
	public List<SkinPalette> Palettes = new List<SkinPalette>();
	public double Price;
	public bool Ready;
}

public sealed class SkinShip
{
	public string Id = "";
	public string ShipClass = "";
	public string Label = "";
	public string Model;
	// La escala y el casco de serie, para los diseños que no traen la suya.
	public double? ModelScale;
	public List<EnginePort> Engines;
	public List<HullPoint> Muzzles;
	/// <summary>
	/// Starts empty rather than null, like Palettes.
	/// </summary>
	public List<SkinDesign> Designs = new List<SkinDesign>();
	public bool Ready;
}
