using System;

namespace Norrerel.Shared;

/// <summary>Lo que un pedido al taller necesita del piloto y de su entorno.</summary>
public sealed class DepotContext
{
	/// <summary>Las monedas del piloto.</summary>
	public Wallet Wallet;
	/// <summary>
	/// DepotCommands changes Wallet, Inventory, Loadout, Race and ShipClass in place. The caller
	/// sees the results through these same objects.
	/// </summary>
	public Inventory Inventory;
	public Loadout Loadout;
	public double Level;
	/// <summary>
	/// A null or empty Race lets any hull be sold. A null Race makes SwitchRace fail.
	/// </summary>
	public string Race;

	/// <summary>La clase del casco equipado.</summary>
	public string ShipClass;

	/// <summary>El tier del casco, si se conoce.</summary>
	public double? ShipTier;

	/// <summary>Los puntos de tier acumulados.</summary>
	public double? TierPoints;

	// Si el piloto está a resguardo: sin ello no se cambia de equipo.
	public bool Sheltered;

	/// <summary>Si el piloto está en su base.</summary>
	public bool? InBase;

	public Func<double> Random;
	public string SectorId;
	public double X;
	public double Z;
	public double Heading;
	public string PortalRunning;

	/// <summary>Si lo están atacando ahora.</summary>
	public bool UnderAttack;
	public double Now;

	public Func<string, string, string> ClanReserve;

	public CombatLedger Ledger;

	public Func<double, double, string> ClanDonate;

	public string PilotId;
	public string PilotName;
	public MarketDesk Market;

	/// <summary>Si el piloto está vivo.</summary>
	public bool Alive = true;
}
