/*
 * Carries out depot requests against a DepotContext, mostly through Rules lookups. Each command
 * runs its checks in a fixed order and returns Fail with a code at the first one that fails.
 * Wallet, inventory and loadout are changed in place only after every check has passed, so a
 * refused request leaves the context as it was. Success goes through Done, which records the star
 * amount charged and a label for the notice.
 */
using System;
using System.Collections.Generic;

namespace Norrerel.Shared;

/// <summary>Los pedidos al taller: cada uno comprueba, cobra y devuelve un <see cref="DepotResult"/>.</summary>
internal static class DepotCommands
{
	/// <summary>
	/// This is the upper bound WholeBatch applies to every rocket and laser-round quantity.
	/// </summary>
	public const double MaxBatch = 10000d;

	public static DepotResult Fail(string failure)
	{
		return new DepotResult { Ok = false, Failure = failure };
	}

	public static DepotResult Done(double spent, string label)
	{
		return new DepotResult { Ok = true, Spent = spent, Label = label };
	}

	/// <summary>
	/// A null failure means success: nothing is charged, and the label is the quest title, or the
	/// raw id when Rules.QuestById finds nothing.
	/// </summary>
	public static DepotResult Quest(string failure, string id)
	{
		return failure != null ? Fail(failure) : Done(0d, Rules.QuestById(id)?.Title ?? id);
	}

	// Solo se venden cascos de la raza del piloto, si tiene una.
	public static bool SellsTo(DepotContext context, string race)
	{
		// A pilot with a null or empty race may buy hulls of any race.
		return string.IsNullOrEmpty(context.Race) || context.Race == race;
	}

	/// <summary>
	/// The ownership check comes before the price check, so a pilot who already owns a hull is told
	/// so even without the stars. After paying, the hull's class is passed to Rules.SeedMainPieces.
	/// </summary>
	public static DepotResult BuyShip(DepotContext context, string id)
	{
		ShipConfig ship = Rules.FindShip(id);
		if (ship == null)
		{
			return Fail("unknown-item");
		}
		if (!SellsTo(context, ship.Race))
		{
			return Fail("wrong-class");
		}
		if (context.Inventory.Ships.Contains(id))
		{
			return Fail("already-owned");
		}
		if (context.Wallet.Stars < ship.Price)
		{
			return Fail("too-poor");
		}
		context.Wallet.Stars -= ship.Price;
		context.Inventory.Ships.Add(id);
		Rules.SeedMainPieces(context.Inventory, ship.ShipClass);
		return Done(ship.Price, ship.Label);
	}

	/// <summary>
	/// The label is the module label, or the raw id when there is none, followed by " Sv." and the
	/// level written by JsNumbers.Str, for example "… Sv.3".
	/// </summary>
	private static string PieceLabel(string id, double level)
	{
		return (Rules.MainModuleById(id)?.Label ?? id) + " Sv." + JsNumbers.Str(level);
	}

	// fit elige entre ponerse la pieza o quitársela; las dos cosas solo a resguardo.
	public static DepotResult FitPiece(DepotContext context, string uid, bool fit)
	{
		// Ownership is checked before shelter, so an unknown uid reports not-owned even outside
		// shelter. Taking a piece off cannot fail past this point; only fitting can, when no slot
		// is free.
		MainPiece piece = Rules.MainPieceByUid(context.Inventory, uid);
		if (piece == null)
		{
			return Fail("not-owned");
		}
		if (!context.Sheltered)
		{
			return Fail("needs-sanctuary");
		}
		if (!fit)
		{
			Rules.TakeOff(piece);
		}
		else if (!Rules.FitIntoSlot(context.Inventory, piece))
		{
			return Fail("slots-full");
		}
		return Done(0d, PieceLabel(piece.Id, piece.Level));
	}

	public static DepotResult MergePiece(DepotContext context, string uid)
	{
		MainPiece piece = Rules.MainPieceByUid(context.Inventory, uid);
		if (piece == null)
		{
			return Fail("not-owned");
		}
		// The cost and the fee are both looked up for the next level, Level + 1. Materials, stars
		// and crystal are all checked before any of them are spent.
		if (piece.Level >= Rules.MainMaxLevel)
		{
			return Fail("max-level");
		}
		Dictionary<string, double> items = Rules.MainMergeCost(piece.Id, piece.Level + 1d);
		if (items == null)
		{
			return Fail("unknown-item");
		}
		if (!Rules.CanAfford(context.Inventory, items))
		{
			return Fail("not-enough-materials");
		}
		MainMergeFee fee = Rules.MainMergeFeeFor(piece.Level + 1d);
		if (context.Wallet.Stars < fee.Stars)
		{
			return Fail("too-poor");
		}
		if (context.Wallet.Crystal < fee.Crystal)
		{
			return Fail("not-enough-crystal");
		}
		Rules.SpendMaterials(context.Inventory, items);
		context.Wallet.Stars -= fee.Stars;
		context.Wallet.Crystal -= fee.Crystal;
		// A merge raises the level by one and clears accumulated Xp. Spent reports only the star
		// part of the fee.
		piece.Level++;
		piece.Xp = 0d;
		return Done(fee.Stars, PieceLabel(piece.Id, piece.Level));
	}

	public static DepotResult CraftPiece(DepotContext context, string id)
	{
		if (!Rules.IsPieceModule(id))
		{
			return Fail("unknown-item");
		}
		// At most three pieces of one id may be held, counting crafted and bought pieces alike.
		if (Rules.MainPieceCount(context.Inventory, id) >= 3d)
		{
			return Fail("piece-cap");
		}
		Dictionary<string, double> items = Rules.MainMergeCost(id, 1d);
		if (items == null)
		{
			return Fail("unknown-item");
		}
		if (!Rules.CanAfford(context.Inventory, items))
		{
			return Fail("not-enough-materials");
		}
		// Crafting uses the level-1 cost and fee, and only the stars field of the fee is checked
		// and deducted here.
		MainMergeFee fee = Rules.MainMergeFeeFor(1d);
		if (context.Wallet.Stars < fee.Stars)
		{
			return Fail("too-poor");
		}
		Rules.SpendMaterials(context.Inventory, items);
		context.Wallet.Stars -= fee.Stars;
		context.Inventory.MainPieces.Add(new MainPiece
		{
			Uid = Rules.NewPieceUid(),
			Id = id,
			Level = 1d,
			Xp = 0d
		});
		return Done(fee.Stars, PieceLabel(id, 1d));
	}

	public static DepotResult BuyPiece(DepotContext context, string id, double level)
	{
		if (!Rules.IsPieceModule(id))
		{
			return Fail("unknown-item");
		}
		// The level must be a whole number from 1 to 8, so 0, 2.5 or 9 are refused as
		// not-for-sale.
		if (!JsNumbers.IsInteger(level) || level < 1 || level > 8d)
		{
			return Fail("not-for-sale");
		}
		if (Rules.MainPieceCount(context.Inventory, id) >= 3d)
		{
			return Fail("piece-cap");
		}
		double price = Rules.MainShopPrice(level);
		if (context.Wallet.Stars < price)
		{
			return Fail("too-poor");
		}
		context.Wallet.Stars -= price;
		context.Inventory.MainPieces.Add(new MainPiece { Uid = Rules.NewPieceUid(), Id = id, Level = level, Xp = 0d });
		return Done(price, PieceLabel(id, level));
	}

	public static DepotResult BuyModule(DepotContext context, string id)
	{
		SideModule module = Rules.SideModuleById(id);
		if (module == null)
		{
			return Fail("unknown-item");
		}
		if (context.Inventory.SideModules.Contains(id))
		{
			return Fail("already-owned");
		}
		if (context.Level < module.MinLevel)
		{
			return Fail("level-too-low");
		}
		if (context.Wallet.Stars < module.Price)
		{
			return Fail("too-poor");
		}
		context.Wallet.Stars -= module.Price;
		context.Inventory.SideModules.Add(id);
		return Done(module.Price, module.Label);
	}

	public static DepotResult BuyRockets(DepotContext context, double count)
	{
		// The quantity is validated before the price is computed. If the unit price were 10, a
		// batch of 5 would cost 50 stars.
		double? batch = WholeBatch(count);
		if (batch == null)
		{
			return Fail("bad-quantity");
		}
		double price = Rules.Rocket.Price * batch.Value;
		if (context.Wallet.Stars < price)
		{
			return Fail("too-poor");
		}
		context.Wallet.Stars -= price;
		context.Inventory.Rockets += batch.Value;
		return Done(price, Rules.Rocket.Label);
	}

	public static DepotResult BuyLaserRounds(DepotContext context, double tier, double count)
	{
		double? batch = WholeBatch(count);
		if (batch == null)
		{
			return Fail("bad-quantity");
		}
		// The batch is checked before the tier lookup, so a bad count reports bad-quantity even
		// for an unknown tier.
		LaserAmmo ammo = Rules.LaserAmmoByTier(tier);
		if (ammo == null)
		{
			return Fail("unknown-item");
		}
		// A null price marks a tier that exists but is not sold.
		if (ammo.Price == null)
		{
			return Fail("not-for-sale");
		}
		double price = ammo.Price.Value * batch.Value;
		if (context.Wallet.Stars < price)
		{
			return Fail("too-poor");
		}
		context.Wallet.Stars -= price;
		Rules.GrantLaserRounds(context.Inventory, ammo.Tier, batch.Value);
		return Done(price, ammo.Label);
	}

	// Cambiar de raza cambia cada casco por el de la misma clase de la otra raza.
	public static DepotResult SwitchRace(DepotContext context, string asked)
	{
		// A pilot without a race cannot switch.
		string previous = context.Race;
		if (previous == null)
		{
			return Fail("unknown-item");
		}
		if (!context.Sheltered)
		{
			return Fail("needs-sanctuary");
		}
		// Without an explicit target, "aitarion" goes to "varkon", and any other race goes to
		// "aitarion".
		string to = asked ?? (previous == "aitarion" ? "varkon" : "aitarion");
		if (to == previous)
		{
			return Fail("unknown-item");
		}
		Dictionary<string, string> map = new Dictionary<string, string>();
		// The whole mapping is built first, so one unknown hull aborts the switch before anything
		// is changed.
		foreach (string id in context.Inventory.Ships)
		{
			PilotChoice owner = Rules.OwnerOf(id);
			if (owner == null)
			{
				return Fail("unknown-item");
			}
			map[id] = Rules.HullFor(to, owner.ShipClass).Id;
		}
		PilotChoice current = Rules.OwnerOf(context.Loadout.ShipId);
		if (current == null)
		{
			return Fail("unknown-item");
		}
		ShipConfig equipped = Rules.HullFor(to, current.ShipClass);
		// Ships that map to the same hull are kept once, in their first-seen order. The equipped
		// hull is appended if it is not already among them.
		List<string> mapped = new List<string>();
		foreach (string used in context.Inventory.Ships)
		{
			string next = map[used];
			if (!mapped.Contains(next))
			{
				mapped.Add(next);
			}
		}
		if (!mapped.Contains(equipped.Id))
		{
			mapped.Add(equipped.Id);
		}
		// Los cascos que pasan a ser el mismo se quedan una sola vez.
		context.Inventory.Ships = mapped;
		context.Loadout.ShipId = equipped.Id;
		context.Race = to;
		context.ShipClass = equipped.ShipClass;
		return Done(0d, Rules.RaceLabel[to]);
	}

	public static DepotResult StowHold(DepotContext context)
	{
		// A null InBase counts as not being in base.
		if (!context.InBase.GetValueOrDefault())
		{
			return Fail("needs-base");
		}
		if (Rules.MaterialTotal(context.Inventory.Hold) <= 0d)
		{
			return Fail("hold-empty");
		}
		// Stowed carries whatever Rules.EmptyHold returns, while Spent stays 0 and Label is empty.
		double stayed = Rules.EmptyHold(context.Inventory.Hold, context.Inventory.Depot);
		return new DepotResult { Ok = true, Spent = 0d, Label = "", Stowed = stayed };
	}

	// La subida de tier está cerrada.
	public static DepotResult UpgradeShip(DepotContext context)
	{
		// This command refuses for every context and never inspects it.
		return Fail("tier-capped");
	}

	/// <summary>Pilotar otro casco del inventario; solo a resguardo.</summary>
	public static DepotResult ChangeShip(DepotContext context, string id)
	{
		ShipConfig ship = Rules.FindShip(id);
		if (ship == null)
		{
			return Fail("unknown-item");
		}
		if (!context.Inventory.Ships.Contains(id))
		{
			return Fail("not-owned");
		}
		if (!context.Sheltered)
		{
			return Fail("needs-sanctuary");
		}
		// Rules.SwitchShip can still refuse after all the earlier checks pass, and that refusal is
		// also reported as not-owned.
		if (!Rules.SwitchShip(context.Inventory, context.Loadout, id))
		{
			return Fail("not-owned");
		}
		return Done(0d, ship.Label);
	}

	/// <summary>Un lote entero de 1 a <see cref="MaxBatch"/>; si no lo es, null.</summary>
	public static double? WholeBatch(double count)
	{
		// Values such as 0, 2.5, 10001 or NaN give null, because NaN fails the `count >= 1`
		// comparison.
		return JsNumbers.IsInteger(count) && count >= 1 && count <= MaxBatch ? (double?)count : null;
	}
}
