using System.Text.Json.Serialization;

namespace Norrerel.Shared;

/// <summary>
/// Los pedidos al taller, un tipo por acción. <c>Do</c> es el discriminador que viaja en el mensaje.
/// </summary>
public abstract class DepotAction
{
	// Se escribe antes que los datos.
	[JsonPropertyOrder(-1)]
	public string Do;

	/// <summary>
	/// Each subclass fixes its own discriminator here. JsonPropertyOrder(-1) writes Do before the
	/// subclass fields.
	/// </summary>
	protected DepotAction(string @do)
	{
		Do = @do;
	}
}

/// <summary>Comprar un casco del taller: <c>{ do: "buy-ship", id }</c>.</summary>
public sealed class DepotActionBuyShip : DepotAction
{
	/// <summary>
	/// The empty default means a message without an id leaves "" here, not null.
	/// </summary>
	public string Id = "";

	public DepotActionBuyShip() : base("buy-ship") { }
}

/// <summary>Comprar un módulo lateral: <c>{ do: "buy-module", id }</c>.</summary>
public sealed class DepotActionBuyModule : DepotAction
{
	public string Id = "";

	public DepotActionBuyModule() : base("buy-module") { }
}

/// <summary>Un lote de cohetes: <c>{ do: "buy-rocket", count }</c>, <c>count</c> de 1 a 10000.</summary>
public sealed class DepotActionBuyRocket : DepotAction
{
	/// <summary>
	/// This is a double because it arrives as a JSON number. A JSON null is read as NaN by
	/// JsNumberConverter, and NaN fails every range comparison, so WholeBatch rejects it.
	/// </summary>
	public double Count;

	public DepotActionBuyRocket() : base("buy-rocket") { }
}

/// <summary>Un lote de munición del láser: <c>{ do: "buy-laser", tier, count }</c>.</summary>
public sealed class DepotActionBuyLaser : DepotAction
{
	/// <summary>
	/// Both fields are doubles for the same reason. A null in the message becomes NaN.
	/// </summary>
	public double Tier;
	public double Count;

	public DepotActionBuyLaser() : base("buy-laser") { }
}

/// <summary>Pilotar casco del <b>inventario</b>: <c>{ do: "switch-ship", id }</c>.</summary>
public sealed class DepotActionSwitchShip : DepotAction
{
	public string Id = "";

	public DepotActionSwitchShip() : base("switch-ship") { }
}

/// <summary>Subir de tier el casco: <c>{ do: "upgrade-ship" }</c>.</summary>
public sealed class DepotActionUpgradeShip : DepotAction
{
	/// <summary>
	/// This action carries no payload. UpgradeShip always answers tier-capped.
	/// </summary>
	public DepotActionUpgradeShip() : base("upgrade-ship") { }
}

/// <summary>Cambiar de raza: <c>{ do: "switch-race", to }</c> (<c>to</c> es opcional).</summary>
public sealed class DepotActionSwitchRace : DepotAction
{
	// Ausente: se pasa a la otra raza.
	public string To;

	/// <summary>
	/// To has no initializer, so it stays null when absent. SwitchRace reads null as "the other
	/// race".
	/// </summary>
	public DepotActionSwitchRace() : base("switch-race") { }
}

/// <summary>Guardar la bodega: <c>{ do: "stow" }</c>.</summary>
public sealed class DepotActionStow : DepotAction
{
	public DepotActionStow() : base("stow") { }
}

/// <summary>Ponerse una pieza crafteada: <c>{ do: "main-fit", uid }</c>.</summary>
public sealed class DepotActionMainFit : DepotAction
{
	public string Uid = "";

	public DepotActionMainFit() : base("main-fit") { }
}

/// <summary>Soltarse una pieza puesta: <c>{ do: "main-unfit", uid }</c>.</summary>
public sealed class DepotActionMainUnfit : DepotAction
{
	public string Uid = "";

	public DepotActionMainUnfit() : base("main-unfit") { }
}

/// <summary>Fusionar una pieza: <c>{ do: "main-merge", uid }</c>.</summary>
public sealed class DepotActionMainMerge : DepotAction
{
	public string Uid = "";

	public DepotActionMainMerge() : base("main-merge") { }
}

/// <summary>Fabricar una pieza: <c>{ do: "main-craft", id }</c>.</summary>
public sealed class DepotActionMainCraft : DepotAction
{
	public string Id = "";

	public DepotActionMainCraft() : base("main-craft") { }
}

/// <summary>Comprar una pieza en la tienda: <c>{ do: "main-buy", id, level }</c>.</summary>
public sealed class DepotActionMainBuy : DepotAction
{
	public string Id = "";
	/// <summary>
	/// BuyPiece accepts only a whole level from 1 to 8.
	/// </summary>
	public double Level;

	public DepotActionMainBuy() : base("main-buy") { }
}

/// <summary>Tomar una prueba: <c>{ do: "quest-take", id }</c>.</summary>
public sealed class DepotActionQuestTake : DepotAction
{
	public string Id = "";

	public DepotActionQuestTake() : base("quest-take") { }
}

/// <summary>Mover una prueba: <c>{ do: "quest-move", id, by }</c>.</summary>
public sealed class DepotActionQuestMove : DepotAction
{
	public double By;
	public string Id = "";

	public DepotActionQuestMove() : base("quest-move") { }
}

/// <summary>Dejar una prueba: <c>{ do: "quest-drop", id }</c>.</summary>
public sealed class DepotActionQuestDrop : DepotAction
{
	public string Id = "";

	public DepotActionQuestDrop() : base("quest-drop") { }
}

/// <summary>Un giro —o una tanda— de la rueda: <c>{ do: "portal-spin", count? }</c> (asume 1).</summary>
public sealed class DepotActionPortalSpin : DepotAction
{
	/// <summary>
	/// The default of 1 makes a message without count spin once. An explicit null would instead be
	/// read as NaN.
	/// </summary>
	public double Count = 1d;

	public DepotActionPortalSpin() : base("portal-spin") { }
}

/// <summary>Abrir un portal: <c>{ do: "portal-open", kind }</c>.</summary>
public sealed class DepotActionPortalOpen : DepotAction
{
	public string Kind = "";

	public DepotActionPortalOpen() : base("portal-open") { }
}

/// <summary>Un lote de cristal: <c>{ do: "buy-crystal", count }</c>.</summary>
public sealed class DepotActionBuyCrystal : DepotAction
{
	public double Count;

	public DepotActionBuyCrystal() : base("buy-crystal") { }
}

/// <summary>Alquilar el ayudante: <c>{ do: "helper-rent", days }</c>.</summary>
public sealed class DepotActionHelperRent : DepotAction
{
	public double Days;

	public DepotActionHelperRent() : base("helper-rent") { }
}

/// <summary>Comprar un diseño: <c>{ do: "skin-buy", key }</c>.</summary>
public sealed class DepotActionSkinBuy : DepotAction
{
	public string Key = "";

	public DepotActionSkinBuy() : base("skin-buy") { }
}

/// <summary>Ponerse un diseño: <c>{ do: "skin-wear", key }</c>.</summary>
public sealed class DepotActionSkinWear : DepotAction
{
	public string Key = "";

	public DepotActionSkinWear() : base("skin-wear") { }
}
