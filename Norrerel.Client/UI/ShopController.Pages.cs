using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
/// <summary>
/// The depot's rail and page tables, the shared card pieces, and the pages of the
/// profile, the hangar's ships and the market.
/// </summary>
public sealed partial class ShopController
{
    // The house sells crystal at 200 stars apiece (Rules.BuyCrystal); a Star Portal
    // spin costs 100 crystal (RenderPortal).
    private const double CrystalPrice = 200;
    private const double SpinCrystal = 100;

    static ShopController()
    {
        // The rail, in the order of its labels; only VIP has nothing behind it yet.
        Rail = new[] { TabProfile, TabHangar, TabMarket, "missions", "portal", "merge", TabBazaar, "vip", TabClan, TabSettings };
        // Rail entries listed here have a rail slot and an icon but no page content yet.
        Soon = new HashSet<string> { "vip" };
        ProfilePages = new[] { PageHome, PageRank, "ranking", "titles", PageDetail };
        HangarPages = new[] { "ships", "skins", "kit" };
        SettingsPages = new[] { "keys", "sound", "language" };
        SettingsPagesWithLook = new[] { "keys", "sound", "look", "language" };
        // Taken once when the type initialises, in Rules.MaterialIds order.
        ProfileMaterials = Rules.MaterialIds.ToArray();
        // An icon per rail entry, named for what the entry is rather than its wire id.
        RailIcons = Rail.ToDictionary(tab => tab, tab => tab == TabBazaar ? "bazaar" : tab == TabClan ? "clan" : tab);
        // No material ships with icon art, so each is drawn as its colour swatch.
        MaterialIcons = new HashSet<string>();
    }

    // A heading over the next block, with an optional line beneath it.
    private void Section(string title, string note = null)
    {
        Heading(title);
        // A null or empty note adds nothing, so callers may pass either.
        if (!string.IsNullOrEmpty(note)) _body.Add(UiBuild.Text(note, "shop__note"));
    }

    // A card's button: pressing it runs the action and redraws.
    private Button CardButton(RowAction action, params string[] classes)
    {
        // Every press that reaches the handler redraws, even when the action is null.
        var button = UiBuild.Btn("", () => { action.OnClick?.Invoke(); Render(); }, "mk-card__button", "vs-upper");
        // Empty class names are skipped so callers can pass "" for none.
        foreach (var name in classes) if (!string.IsNullOrEmpty(name)) button.AddToClassList(name);
        UiText.Set(button, action.Label);
        button.SetEnabled(action.Enabled);
        return button;
    }

    private void RenderSoon()
    {
        var soon = UiBuild.Div("shop__soon");
        soon.Add(UiBuild.Upper(Strings.Depot.Menu.Soon, "shop__soon-title"));
        soon.Add(UiBuild.Text(Strings.Depot.Menu.SoonNote, "shop__soon-note"));
        _body.Add(soon);
    }

    private static string ClassLabel(string shipClass) =>
        Strings.Classes.TryGetValue(shipClass ?? "", out var text) ? text.Label : shipClass ?? "";

    // Classes in the order the character screen lists them.
    private static int ClassOrder(string shipClass)
    {
        for (var i = 0; i < UiCatalog.ShipClassIds.Count; i++)
            if (UiCatalog.ShipClassIds[i] == shipClass) return i;
        // Classes missing from the character screen's list sort after all listed ones.
        return int.MaxValue;
    }

    // A hull's still portrait in a frame; filled in when the picture is made.
    private VisualElement HullPic(ShipConfig hull, string cls)
    {
        var frame = UiBuild.Inert("shop__pic", cls);
        // Without a thumbnail source or a hull the frame stays empty.
        if (_thumbs == null || hull == null) return frame;
        var image = new Image { scaleMode = ScaleMode.ScaleToFit, pickingMode = PickingMode.Ignore };
        image.AddToClassList("shop__pic-image");
        frame.Add(image);
        // A cached picture is set at once; otherwise the callback fills this image when the
        // picture is made.
        if (_thumbs.TryGetNow(hull, out var ready)) image.image = ready;
        else _thumbs.Request(hull, picture => image.image = picture);
        return frame;
    }

    // The dossier; a confirmed defection goes to the server as a race switch.
    private void RenderPilot()
    {
        _body.Add(DossierView.Build(_view, race => Ask(new DepotActionSwitchRace { To = race })));
    }

    // The rank page: the points, the next rank, what the rank is worth, where points come
    // from, and the whole ladder with the pilot's place on it.
    private void RenderRank()
    {
        var v = _view;
        var pilot = Rules.PilotProgress(v.RankPoints);
        var rank = (int)pilot.Rank;
        Section(Strings.Depot.Menu.RankPage.Points(N(pilot.Points)),
            pilot.Span == 0 ? Strings.Depot.Menu.RankPage.Top
                : Strings.Depot.Menu.RankPage.Next(RankLabel(rank + 1), N(pilot.Span - pilot.Into)));
        _body.Add(UiBuild.Bar((float)pilot.Fraction, "rank__bar", "rank__fill"));
        _body.Add(UiBuild.Text(Strings.Depot.Menu.RankPage.Power(
            Strings.Fixed((Rules.PilotPower(rank) - 1.0) * 100.0, 1).Replace('.', ',')), "shop__note"));

        // A missing ledger is totalled as an empty one.
        var totals = Rules.LedgerTotals(v.Ledger ?? new CombatLedger());
        Section(Strings.Depot.Menu.RankPage.Sources);
        foreach (var line in new[]
        {
            Strings.Depot.Menu.RankPage.Level((int)v.Level),
            Strings.Depot.Menu.RankPage.Creatures(N(totals.CreatureKills)),
            Strings.Depot.Menu.RankPage.Pilots(N(totals.PilotKills)),
            Strings.Depot.Menu.RankPage.Missions,
        })
            _body.Add(UiBuild.Text(line, "rank__source"));

        Section(Strings.Depot.Menu.RankPage.Ladder);
        var ladder = UiBuild.Div("rank__ladder");
        for (var i = 0; i < Rules.Ranks.Count; i++)
        {
            var row = UiBuild.Div("rank__step");
            // Ranks below the pilot's are done. Every rank but the current one shows its points
            // requirement, done ones included.
            UiText.Toggle(row, "is-done", i < rank);
            UiText.Toggle(row, "is-current", i == rank);
            row.Add(new RankInsignia(i, 22f));
            row.Add(UiBuild.Text(RankLabel(i), "rank__label"));
            row.Add(UiBuild.Text(i == rank ? Strings.Depot.Menu.RankPage.You
                : Strings.Depot.Menu.RankPage.Need(N(Rules.Ranks[i].Points)), "rank__need"));
            ladder.Add(row);
        }
        _body.Add(ladder);
    }

    // The house's shop: laser rounds, rockets and crystal by the batch, the side modules,
    // then the main modules of the owned kit.
    private void RenderMarket()
    {
        var view = _view;
        var inv = view.Inventory ?? new Inventory();
        var stars = view.Wallet?.Stars ?? 0;
        Notice(Strings.Depot.Market.Note);

        Section(Strings.Depot.Market.Ammo, Strings.Depot.Market.Lasers);
        var supplies = UiBuild.Div("mk-grid", "ammo-grid");
        foreach (var grade in Rules.LaserAmmo)
        {
            var tier = grade.Tier;
            var price = grade.Price;
            var effect = grade.Drain
                ? Strings.Depot.Market.LaserDrain(grade.Multiplier)
                : Strings.Depot.Market.LaserDamage(grade.Multiplier);
            var buys = price.HasValue
                ? Rules.LaserBatches.Select(n => new RowAction(Strings.Depot.BuyBatch((int)n), stars >= price.Value * n,
                    () => Ask(new DepotActionBuyLaser { Tier = tier, Count = n }))).ToList()
                : new List<RowAction>();
            supplies.Add(AmmoCard("bolt", grade.Colour, StringsExtra.Js(tier), grade.Label, effect, Get(inv.Ammo, grade.Id),
                price.HasValue ? Strings.Depot.Market.Each(N(price.Value)) : Strings.Depot.Market.FromMissions,
                price, buys, locked: !price.HasValue));
        }

        var rocket = Rules.Rocket;
        supplies.Add(AmmoCard("rocket", rocket.Colour, "", rocket.Label, Strings.Depot.ModuleDamage(N(rocket.Damage)),
            inv.Rockets, Strings.Depot.Market.Each(N(rocket.Price)), rocket.Price,
            RocketBatches.Select(n => new RowAction(Strings.Depot.BuyBatch(n), stars >= rocket.Price * n,
                () => Ask(new DepotActionBuyRocket { Count = n }))).ToList()));

        var crystal = AmmoCard("crystal", "#5ff2e4", "", Strings.Depot.Market.Crystal,
            Strings.Depot.Market.CrystalEffect + " · " + Strings.Depot.Market.CrystalSpin(N(SpinCrystal)),
            view.Wallet?.Crystal ?? 0, Strings.Depot.Market.Each(N(CrystalPrice)), CrystalPrice,
            Rules.CrystalBatches.Select(n => new RowAction(Strings.Depot.BuyBatch((int)n), stars >= CrystalPrice * n,
                () => Ask(new DepotActionBuyCrystal { Count = n }))).ToList());
        supplies.Add(crystal);
        _body.Add(supplies);
        // Sent here from the Star Portal page to buy crystal.
        if (_scrollToCrystal)
        {
            // Cleared first so the jump happens once, not on every later redraw.
            _scrollToCrystal = false;
            // Deferred one scheduler tick so the freshly added card has a layout to scroll to.
            _body.schedule.Execute(() => _body.ScrollTo(crystal));
        }

        Section(Strings.Depot.Market.Gear);
        var gear = UiBuild.Div("mk-grid", "gear-grid");
        for (var i = 0; i < Rules.SideModules.Count; i++)
        {
            var item = Rules.SideModules[i];
            var owned = inv.SideModules.Contains(item.Id);
            var tooLow = view.Level < item.MinLevel;
            // Modules beyond the key list get no key label.
            var key = i < Rules.SideModuleKeys.Length ? StringsExtra.Js(Rules.SideModuleKeys[i]) : "";
            // An owned module gets a disabled, action-less button. Buying needs both the minimum
            // level and enough stars.
            var action = owned
                ? new RowAction(Strings.Depot.ModuleOwned, false, null)
                : new RowAction(Strings.Depot.BuyFor(N(item.Price)), !tooLow && stars >= item.Price,
                    () => Ask(new DepotActionBuyModule { Id = item.Id }));
            gear.Add(GearCard(item, key, owned, tooLow, action));
        }
        _body.Add(gear);

        RenderPieceShelf();
    }

    // The hulls of the pilot's race, one per class: bought here, flown from a sanctuary, and
    // the flown one's tier raised with its points.
    private void RenderShips()
    {
        var view = _view;
        var inv = view.Inventory ?? new Inventory();
        var stars = view.Wallet?.Stars ?? 0;
        var flying = view.Loadout?.ShipId;
        // A missing race falls back to "aitarion".
        var hulls = Rules.HullsForRace(view.Race ?? "aitarion");
        // The list selection wins, then the flown hull, then the first hull of the race.
        var shown = hulls.FirstOrDefault(h => h.Id == _selectedShip) ?? hulls.FirstOrDefault(h => h.Id == flying) ?? hulls[0];
        Notice(Strings.Depot.ShipsNote);

        var split = UiBuild.Div("shop__split");
        var list = UiBuild.Div("shop__list");
        foreach (var hull in hulls)
        {
            var id = hull.Id;
            var entry = new Button(() => { _selectedShip = id; Render(); });
            entry.AddToClassList("shop__entry");
            UiText.Toggle(entry, "is-selected", hull == shown);
            var text = UiBuild.Div("shop__entry-text");
            text.Add(UiBuild.Text(hull.Label, "shop__entry-name"));
            // Toughness is hull plus shield, e.g. 4000 and 2000 show 6000.
            text.Add(UiBuild.Upper(Strings.Depot.Toughness + " " + N(hull.Vitals.MaxHull + hull.Vitals.MaxShield), "shop__entry-role"));
            entry.Add(text);
            // The tag order matters: flown beats owned, owned beats a level lock, and only then is
            // the price shown.
            var tag = id == flying ? Strings.Depot.FlyingTag
                : inv.Ships.Contains(id) ? Strings.Depot.OwnedTag
                : view.Level < hull.MinLevel ? Strings.Depot.UnlockLevel((int)hull.MinLevel)
                : N(hull.Price) + " ★";
            entry.Add(UiBuild.Text(tag, "shop__entry-tag"));
            list.Add(entry);
        }
        split.Add(list);

        var detail = UiBuild.Div("shop__detail");
        detail.Add(HullPic(shown, "shop__pic--hero"));
        detail.Add(UiBuild.Text(shown.Label, "shop__detail-title"));
        detail.Add(UiBuild.Text(Strings.Classes.TryGetValue(shown.ShipClass ?? "", out var summary) ? summary.Summary : "", "shop__role"));

        // What the hull would give this pilot, at the pilot's level and standing.
        var power = Rules.LoadoutStats(inv, new Loadout { ShipId = shown.Id, LaserTier = view.Loadout?.LaserTier ?? 1 },
            new PilotStanding
            {
                Level = view.Level,
                ShipTier = view.ShipTier,
                PilotRank = Rules.PilotRank(view.RankPoints),
                MainXp = view.MainXp,
                MainFitted = Rules.FittedLevels(inv, shown.ShipClass),
            });
        var stats = UiBuild.Div("shop__stats");
        foreach (var (label, value) in new[]
        {
            (Strings.Depot.LaserDamage, N(power.LaserDamage)),
            (Strings.Depot.Hull, N(power.MaxHull)),
            (Strings.Depot.BaseShield, N(power.MaxShield)),
            (Strings.Depot.RepairLabel, Strings.Depot.RepairRate(N(shown.Vitals.HullRepair))),
            (Strings.Depot.RangeLabel, Strings.Depot.WeaponRange((int)shown.Weapon.Range)),
            (Strings.Depot.Speed, N(power.MaxSpeed)),
            (Strings.Depot.Handling, Strings.Fixed(shown.TurnRate, 1)),
        })
        {
            var row = UiBuild.Div("shop__stat");
            row.Add(UiBuild.Text(label, "shop__stat-label"));
            row.Add(UiBuild.Text(value, "shop__stat-value"));
            stats.Add(row);
        }
        detail.Add(stats);
        detail.Add(UiBuild.Text(Strings.Depot.AtLevel((int)view.Level), "shop__note"));
        var perks = Rules.ShipPerks(shown).Select(PerkText).Where(line => line != null).ToList();
        if (perks.Count > 0) detail.Add(UiBuild.Text(string.Join(" · ", perks), "shop__perks"));

        var owned = inv.Ships.Contains(shown.Id);
        string status;
        RowAction act;
        // Checked in this order, so an owned hull never shows a level lock or a price.
        if (shown.Id == flying)
        {
            status = Strings.Depot.StatusInService;
            act = new RowAction(Strings.Depot.InService, false, null);
        }
        else if (owned)
        {
            status = view.Sheltered ? Strings.Depot.StatusReady : Strings.Depot.StatusNeedSanctuary;
            // Switching ships works only from a sanctuary; elsewhere the button stays off and says
            // why.
            act = new RowAction(view.Sheltered ? Strings.Depot.Fly : Strings.Depot.SanctuaryOnly, view.Sheltered,
                () => Ask(new DepotActionSwitchShip { Id = shown.Id }));
        }
        else if (view.Level < shown.MinLevel)
        {
            status = Strings.Depot.StatusLocked((int)shown.MinLevel, (int)view.Level);
            act = new RowAction(Strings.Depot.NeedLevelShort((int)shown.MinLevel), false, null);
        }
        else if (stars < shown.Price)
        {
            status = Strings.Depot.StatusShort(N(shown.Price), N(shown.Price - stars));
            act = new RowAction(Strings.Depot.BuyFor(N(shown.Price)), false, null);
        }
        else
        {
            status = Strings.Depot.StatusAvailable(N(shown.Price));
            act = new RowAction(Strings.Depot.BuyFor(N(shown.Price)), true, () => Ask(new DepotActionBuyShip { Id = shown.Id }));
        }
        detail.Add(UiBuild.Text(status, "shop__status"));
        var button = CardButton(act, "shop__detail-action");
        // Only a live purchase is marked as spending; flying an owned hull is not.
        if (act.Enabled && !owned) button.AddToClassList("is-spend");
        detail.Add(button);

        // The flown hull's tier.
        if (shown.Id == flying)
        {
            var tier = Rules.ClampTier(view.ShipTier);
            var ready = Rules.CanUpgrade(tier, view.TierPoints);
            detail.Add(UiBuild.Upper(Strings.Depot.Tier.Label, "skin__group"));
            detail.Add(UiBuild.Text(Strings.Depot.Tier.Short + " " + N(tier) + " · " + Strings.Depot.Tier.Points + " " + N(view.TierPoints), "shop__perks"));
            // The cost shown is for the next tier, tier + 1.
            detail.Add(UiBuild.Text(ready ? Strings.Depot.Tier.NextCost(N(Rules.UpgradeCost(tier + 1))) : Strings.Depot.Tier.Maxed, "shop__status"));
            detail.Add(CardButton(new RowAction(Strings.Depot.Tier.Upgrade, ready, () => Ask(new DepotActionUpgradeShip())), "shop__detail-action"));
        }
        split.Add(detail);
        _body.Add(split);
    }

    private static string PerkText(ShipPerk perk)
    {
        // Values are truncated to whole numbers. Unknown kinds return null and are dropped from
        // the perk line.
        switch (perk.Kind)
        {
            case "magnet": return Strings.Depot.Perks.Magnet((int)perk.Value);
            case "payout": return Strings.Depot.Perks.Payout((int)perk.Value);
            case "fasterRockets": return Strings.Depot.Perks.FasterRockets((int)perk.Value);
            case "slowerRockets": return Strings.Depot.Perks.SlowerRockets((int)perk.Value);
            default: return null;
        }
    }
}
}
