/*
 * Builds UI Toolkit element trees for the depot's hangar and missions views, plus the ammo and
 * gear market cards. RenderHangar writes a ship summary heading. For the current ship's class it
 * then shows three slots of fitted pieces and a rack of stored pieces, followed by a rack of
 * weapon tiles, and ends by calling RenderMaterials. RenderMissions lists taken, offered and
 * completed quests. Every read goes through the _view snapshot. Buttons send depot actions through
 * Ask; piece fitting and quest reordering also call Render so the whole view is rebuilt from fresh
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
public sealed partial class ShopController
{
    /// <summary>
    /// The hex colour drives both the top border and the badge text; the badge border reuses that
    /// colour at 55% alpha. The tooltip string is built once here, so it will not change until the
    /// card is rebuilt. A locked card's tooltip puts the not-sold text ahead of the price.
    /// </summary>
    private VisualElement AmmoCard(string mark, string hex, string badge, string name, string effect,
        double held, string price, double? unit, IEnumerable<RowAction> actions, bool locked = false)
    {
        Color c = StringsExtra.Colour(hex, 1f);
        VisualElement card = UiBuild.Div("mk-card", "mk-card--ammo", "mk-card--art");
        if (locked) { card.AddToClassList("is-locked"); }
        card.style.borderTopColor = c;
        string tip = name + "\n" + effect + "\n" + (locked ? Strings.Depot.Market.NotSold + " · " + price : price);
        _tooltip.Attach(card, () => tip);

        VisualElement top = UiBuild.Div("mk-card__top");
        Label tag = UiBuild.Text(name, "mk-card__badge");
        tag.style.color = c;
        tag.style.borderTopColor = tag.style.borderBottomColor = tag.style.borderLeftColor = tag.style.borderRightColor = new Color(c.r, c.g, c.b, 0.55f);
        top.Add(tag);
        top.Add(UiBuild.Text(N(held), "mk-card__held"));
        card.Add(top);

        // The art key comes from the mark, except that a "bolt" mark combines "l" with the badge.
        // For example, badge "2" gives class "item-art--l2".
        string art = mark == "bolt" ? "l" + badge : mark;
        card.Add(UiBuild.Inert("item-art", "item-art--" + art, "mk-card__art"));

        VisualElement cost = UiBuild.Div("mk-card__cost");
        // With no unit price the cost row shows the not-sold label instead of a coin and a number.
        if (unit.HasValue)
        {
            cost.Add(UiBuild.Inert("item-art", "item-art--credits", "mk-card__coin"));
            cost.Add(UiBuild.Text(N(unit.Value), "mk-card__price"));
        }
        else { cost.Add(UiBuild.Text(Strings.Depot.Market.NotSold, "mk-card__soon")); }
        card.Add(cost);

        VisualElement buys = UiBuild.Div("mk-card__buys");
        foreach (RowAction row in actions) { buys.Add(CardButton(row)); }
        card.Add(buys);
        return card;
    }

    /// <summary>
    /// The owned check comes first, so an owned item never gets is-locked, even when the level is
    /// too low.
    /// </summary>
    private VisualElement GearCard(Norrerel.Shared.SideModule item, string key, bool owned, bool tooLow, RowAction action)
    {
        VisualElement card = UiBuild.Div("mk-card", "mk-card--gear");
        if (owned) { card.AddToClassList("is-owned"); }
        else if (tooLow) { card.AddToClassList("is-locked"); }

        VisualElement head = UiBuild.Div("mk-gear__head");
        head.Add(UiBuild.Text(key, "mk-gear__key"));
        head.Add(UiBuild.Inert("item-art", "item-art--" + item.Id, "mk-gear__art"));
        VisualElement names = UiBuild.Div("mk-gear__names");
        names.Add(UiBuild.Text(item.Short, "mk-gear__short"));
        // Drops a leading "Short · " prefix from the full label so the short name is not shown
        // twice. For example, Short "AB" and Label "AB · Long" give "Long". A label without that
        // exact ordinal prefix is shown whole.
        string cut = item.Label.StartsWith(item.Short + " · ", StringComparison.Ordinal) ? item.Label.Substring(item.Short.Length + " · ".Length) : item.Label;
        names.Add(UiBuild.Text(cut, "mk-gear__name"));
        head.Add(names);
        card.Add(head);

        _tooltip.Attach(card, () => item.Label + "\n" + item.Blurb);

        VisualElement foot = UiBuild.Div("mk-gear__foot");
        foot.Add(UiBuild.Text(Strings.Depot.MinLevel((int)item.MinLevel), "mk-gear__level", tooLow ? "is-short" : "is-met"));
        // The button gets is-owned or is-price so CSS can style the bought state apart from the
        // buy state.
        foot.Add(CardButton(action, owned ? "is-owned" : "is-price"));
        card.Add(foot);
        return card;
    }

    /// <summary>
    /// Only weapon modules take their level from their own progress record. Other modules take it
    /// from Rules.MainLevel over the whole xp dictionary, with a null dictionary replaced by an
    /// empty one. Only weapon tiles can be marked is-maxed, and only once they reach their module's
    /// max level.
    /// </summary>
    private VisualElement MainTile(Norrerel.Shared.MainModuleDef def, bool mastered)
    {
        double xp = Get(_view.MainXp, def.Id);
        Norrerel.Shared.ModuleProgress p = Norrerel.Shared.Rules.MainProgress(def.Id, xp);
        double lvl = def.Weapon != null ? p.Level : Norrerel.Shared.Rules.MainLevel(_view.MainXp ?? new Dictionary<string, double>(), def.Id);
        VisualElement card = UiBuild.Div("tile", "tile--main", MainModuleText.Tone(def));
        if (def.Weapon != null && p.Level >= Norrerel.Shared.Rules.MainMaxLevelOf(def.Id)) { card.AddToClassList("is-maxed"); }
        string tip = MainModuleText.Summary(def, lvl, mastered);
        _tooltip.Attach(card, () => tip);
        card.Add(new MarkIcon(Marks.ForMain(def)));
        card.Add(UiBuild.Text(MainModuleText.Name(def), "tile__name"));
        string value = MainModuleText.Headline(def, lvl, mastered);
        // An empty headline adds no value label, so tiles without one stay compact.
        if (value != "") { card.Add(UiBuild.Text(value, "tile__value")); }
        if (def.Weapon != null)
        {
            card.Add(UiBuild.Text(Strings.Depot.Grid.LevelMark((int)lvl), "tile__level"));
            // The progress fraction is rounded to two decimals before it reaches the bar. For
            // example, 0.456 becomes round(45.6)=46, then 0.46.
            card.Add(UiBuild.Bar((float)System.Math.Round(p.Fraction * 100.0) / 100.0f, "tile__xp", "tile__xp-fill"));
        }
        return card;
    }

    /// <summary>
    /// Tiles are added in enumeration order. Callers may add modifier classes to the returned rack
    /// afterwards, as RenderHangar does with rack--main.
    /// </summary>
    private VisualElement Rack(string title, IEnumerable<VisualElement> tiles)
    {
        VisualElement rack = UiBuild.Div("rack");
        VisualElement label = UiBuild.Div("rack__label");
        label.Add(UiBuild.Upper(title, "rack__label-text"));
        rack.Add(label);
        VisualElement grid = UiBuild.Div("rack__grid");
        foreach (VisualElement tile in tiles) { grid.Add(tile); }
        rack.Add(grid);
        return rack;
    }

    private void RenderHangar()
    {
        DepotView view = _view;
        Norrerel.Shared.ShipConfig ship = Norrerel.Shared.Rules.ShipById(view.Loadout.ShipId);
        // Turns the payout multiplier into a whole percentage. For example, 1.25 gives 25, and
        // 1.125 gives 12.5, which rounds away from zero to 13.
        int bonusPct = (int)System.Math.Round((view.Stats.PayoutBonus - 1.0) * 100.0, MidpointRounding.AwayFromZero);
        Heading(Strings.Depot.HangarSummary(ship.Label, N(view.Stats.ShotDamage), N(view.Stats.MaxShield), bonusPct));

        List<Norrerel.Shared.MainModuleDef> mine = Norrerel.Shared.Rules.MainModulesFor(ship.ShipClass);
        Dictionary<string, double> xp = view.MainXp ?? new Dictionary<string, double>();
        bool mastered = Norrerel.Shared.Rules.MainMastered(xp, ship.ShipClass);
        // These are the non-weapon modules bound to a ship class. The slot and depot racks appear
        // only when the current class has at least one.
        List<Norrerel.Shared.MainModuleDef> own = mine.Where(def => def.Weapon == null && def.ShipClass != null).ToList();
        if (own.Count > 0)
        {
            Norrerel.Shared.Inventory inv = view.Inventory;
            int fitted = 0;
            VisualElement slots = UiBuild.Div("pieces", "pieces--slots");
            // There are always exactly three slots. A slot counts as fitted only when its piece
            // and that piece's definition both resolve. A piece whose id has no definition is
            // drawn as an empty slot.
            for (int slot = 0; slot < 3; slot++)
            {
                Norrerel.Shared.MainPiece piece = Norrerel.Shared.Rules.PieceInSlot(inv, ship.ShipClass, slot);
                Norrerel.Shared.MainModuleDef def = piece != null ? Norrerel.Shared.Rules.MainModuleById(piece.Id) : null;
                if (piece != null && def != null) { fitted++; }
                slots.Add(piece != null && def != null ? PieceCard(def, piece, slot) : EmptySlot(slot));
            }
            VisualElement racked = UiBuild.Div("rack", "rack--pieces");
            VisualElement rackLabel = UiBuild.Div("rack__label");
            rackLabel.Add(UiBuild.Upper(Strings.Depot.Pieces.SlotsRack(ClassLabel(ship.ShipClass), fitted, 3), "rack__label-text"));
            racked.Add(rackLabel);
            racked.Add(slots);
            _body.Add(racked);

            // Stored pieces are the unfitted ones belonging to this class's modules. They are
            // grouped by their module's position in own, and within each module sorted from
            // highest level down.
            List<Norrerel.Shared.MainPiece> stored = Pieces.Where(piece => !piece.Fitted && own.Any(def => def.Id == piece.Id))
                .OrderBy(piece => own.FindIndex(def => def.Id == piece.Id)).ThenByDescending(piece => piece.Level).ToList();
            VisualElement depotRack = UiBuild.Div("rack", "rack--pieces");
            VisualElement depotLabel = UiBuild.Div("rack__label");
            depotLabel.Add(UiBuild.Upper(Strings.Depot.Pieces.DepotRack(stored.Count), "rack__label-text"));
            // Adds one summary entry per module, each showing how many pieces of it the inventory
            // holds against 3.
            depotLabel.Add(UiBuild.Text(string.Join("  ·  ", own.Select(def => MainModuleText.Name(def) + " " + Strings.Depot.Pieces.Owned(Norrerel.Shared.Rules.MainPieceCount(inv, def.Id), 3)).ToArray()), "pieces__count"));
            depotRack.Add(depotLabel);
            if (stored.Count == 0)
            {
                depotRack.Add(UiBuild.Text(Strings.Depot.Pieces.DepotEmpty, "rack__empty"));
            }
            else
            {
                VisualElement grid = UiBuild.Div("pieces", "pieces--depot");
                foreach (Norrerel.Shared.MainPiece piece in stored) { grid.Add(PieceCard(Norrerel.Shared.Rules.MainModuleById(piece.Id), piece, -1)); }
                depotRack.Add(grid);
            }
            // The hangar note is added whether or not the depot is empty.
            depotRack.Add(UiBuild.Text(Strings.Depot.Pieces.HangarNote, "rack__empty", "rack__note"));
            _body.Add(depotRack);
        }

        // Every weapon tile shares the mastered flag computed once for the whole class.
        List<Norrerel.Shared.MainModuleDef> wp = mine.Where(def => def.Weapon != null).ToList();
        if (wp.Count > 0) { VisualElement wr = Rack(Strings.Depot.Pieces.Weapons, wp.Select(def => MainTile(def, mastered))); wr.AddToClassList("rack--main"); _body.Add(wr); }
        RenderMaterials();
    }

    /// <summary>
    /// When the inventory or its piece list is null this returns a new empty list. Callers can
    /// enumerate it without null checks, but anything added to that empty list is lost.
    /// </summary>
    private List<Norrerel.Shared.MainPiece> Pieces { get { return _view.Inventory?.MainPieces ?? new List<Norrerel.Shared.MainPiece>(); } }

    /// <summary>
    /// Maps each owned ship id to its owner's ship class and skips ids with no owner. Each class
    /// appears only once, sorted by ClassOrder.
    /// </summary>
    private List<string> OwnedClasses()
    {
        List<string> classes = new List<string>();
        foreach (string id in _view.Inventory?.Ships ?? new List<string>())
        {
            Norrerel.Shared.PilotChoice owner = Norrerel.Shared.Rules.OwnerOf(id);
            if (owner != null && !classes.Contains(owner.ShipClass)) { classes.Add(owner.ShipClass); }
        }
        return classes.OrderBy(ClassOrder).ToList();
    }

    /// <summary>
    /// Returns the non-weapon, class-bound modules across all owned classes, following the class
    /// order of OwnedClasses.
    /// </summary>
    private List<Norrerel.Shared.MainModuleDef> OwnedKit()
    {
        return OwnedClasses().SelectMany(shipClass => Norrerel.Shared.Rules.MainModulesFor(shipClass))
            .Where(def => def.Weapon == null && def.ShipClass != null).ToList();
    }

    /// <summary>
    /// Returns false when there is no inventory. Otherwise it defers to the shared merge rule,
    /// which also sees the wallet.
    /// </summary>
    private bool CanMerge(Norrerel.Shared.MainPiece piece)
    {
        return _view.Inventory != null && Norrerel.Shared.Rules.MainPieceCanMerge(_view.Inventory, piece, _view.Wallet);
    }

    /// <summary>
    /// The slot index is zero-based and displayed one-based, so slot 0 reads as slot 1.
    /// </summary>
    private VisualElement EmptySlot(int slot)
    {
        VisualElement card = UiBuild.Div("pieces__col", "piece", "is-empty");
        card.Add(UiBuild.Upper(Strings.Depot.Pieces.SlotName(slot + 1), "piece__state"));
        card.Add(UiBuild.Text(Strings.Depot.Pieces.Empty, "piece__empty"));
        card.Add(UiBuild.Text(Strings.Depot.Pieces.EmptyHint, "piece__hint"));
        return card;
    }

    /// <summary>
    /// A slot of -1 marks a stored piece and shows the stored label. A slot of 0 or more is a
    /// fitted index, shown one-based.
    /// </summary>
    private VisualElement PieceCard(Norrerel.Shared.MainModuleDef def, Norrerel.Shared.MainPiece piece, int slot)
    {
        bool ready = CanMerge(piece);
        bool maxed = piece.Level >= Norrerel.Shared.Rules.MainMaxLevel;
        VisualElement card = UiBuild.Div("pieces__col", "piece", MainModuleText.Tone(def));
        if (piece.Fitted) { card.AddToClassList("is-fitted"); }
        if (ready) { card.AddToClassList("is-ready"); }
        if (maxed) { card.AddToClassList("is-maxed"); }
        string tip = MainModuleText.Summary(def, piece.Level, false);
        _tooltip.Attach(card, () => tip);

        VisualElement head = UiBuild.Div("pieces__head");
        MarkIcon icon = new MarkIcon(Marks.ForMain(def));
        icon.AddToClassList("pieces__mark");
        head.Add(icon);
        VisualElement names = UiBuild.Div("pieces__names");
        names.Add(UiBuild.Text(MainModuleText.Name(def), "pieces__name"));
        names.Add(UiBuild.Upper(slot >= 0 ? Strings.Depot.Pieces.SlotName(slot + 1) : Strings.Depot.Pieces.Stored, "piece__state"));
        head.Add(names);
        card.Add(head);

        VisualElement top = UiBuild.Div("piece__top");
        top.Add(UiBuild.Text(Strings.Depot.Pieces.LevelPick((int)piece.Level), "piece__level"));
        card.Add(top);
        string value = MainModuleText.Headline(def, piece.Level, false);
        if (value != "") { card.Add(UiBuild.Text(value, "piece__value")); }

        card.Add(UiBuild.Div("piece__fill"));
        // The status text checks in a fixed order: maxed first, then ready to merge, then waiting.
        card.Add(UiBuild.Text(maxed ? Strings.Depot.Pieces.Maxed : ready ? Strings.Depot.Pieces.Ready : Strings.Depot.Pieces.Waiting, "piece__xp-text"));

        // A fitted piece is unfitted and any other piece is fitted, keyed by its Uid. Render then
        // rebuilds everything, so this card and the piece it captured are replaced.
        Button act = UiBuild.Btn("", () =>
        {
            if (piece.Fitted) { Ask(new Norrerel.Shared.DepotActionMainUnfit { Uid = piece.Uid }); }
            else { Ask(new Norrerel.Shared.DepotActionMainFit { Uid = piece.Uid }); }
            Render();
        }, "piece__action", "vs-upper");
        // For an unfitted piece, this looks for a fitted piece of the same module. If one exists
        // the button offers a swap into that piece's slot, shown one-based, so Slot 0 reads as 1.
        Norrerel.Shared.MainPiece swap = piece.Fitted ? null : Pieces.FirstOrDefault(other => other.Fitted && other.Id == piece.Id);
        UiText.Set(act, piece.Fitted
            ? Strings.Depot.Pieces.Unfit
            : (swap != null ? Strings.Depot.Pieces.Swap((int)swap.Slot + 1) : Strings.Depot.Pieces.Fit));
        // Fitting is only possible while sheltered. Otherwise the button is disabled and a tooltip
        // explains why.
        act.SetEnabled(_view.Sheltered);
        if (!_view.Sheltered) { _tooltip.Attach(act, () => Strings.Depot.Pieces.NeedsSanctuary); }
        card.Add(act);
        return card;
    }

    /// <summary>
    /// Fee rows come first: stars, then crystal, each only when a fee and a wallet exist and the
    /// amount is positive. Material rows follow in Rules.MaterialIds order, skipping ids absent
    /// from the cost, so a null cost yields only fee rows.
    /// </summary>
    private VisualElement CostList(Dictionary<string, double> cost, Norrerel.Shared.MainMergeFee fee = null)
    {
        VisualElement list = UiBuild.Div("cost");
        if (fee != null && _view.Wallet != null)
        {
            if (fee.Stars > 0) { list.Add(FeeRow(Strings.Depot.Pieces.FeeStars, _view.Wallet.Stars, fee.Stars)); }
            if (fee.Crystal > 0) { list.Add(FeeRow(Strings.Depot.Pieces.FeeCrystal, _view.Wallet.Crystal, fee.Crystal)); }
        }
        foreach (string id in Norrerel.Shared.Rules.MaterialIds)
        {
            double amount;
            if (cost == null || !cost.TryGetValue(id, out amount)) { continue; }
            double have = Norrerel.Shared.Rules.MaterialOnHand(_view.Inventory, id);
            VisualElement row = UiBuild.Div("cost__row");
            // Short rows get is-short. The count shows the lesser of held and needed, so holding 7
            // of 5 reads "5 / 5" and holding 2 reads "2 / 5".
            if (have < amount) { row.AddToClassList("is-short"); }
            VisualElement label = UiBuild.Div("materials__name");
            Norrerel.Shared.MaterialConfig mat;
            // The icon and label are added only when the material has a config entry. Otherwise
            // the name cell stays empty but the count still shows.
            if (Norrerel.Shared.Rules.Materials.TryGetValue(id, out mat)) { label.Add(MaterialMark(id)); label.Add(UiBuild.Text(mat.Label, "materials__label")); }
            row.Add(label);
            row.Add(UiBuild.Text(N(System.Math.Min(have, amount)) + " / " + N(amount), "cost__count"));
            list.Add(row);
        }
        return list;
    }

    /// <summary>
    /// Uses the same clamped "have / need" display and is-short rule as the material rows in
    /// CostList.
    /// </summary>
    private VisualElement FeeRow(string label, double have, double need)
    {
        VisualElement row = UiBuild.Div("cost__row");
        if (have < need) { row.AddToClassList("is-short"); }
        VisualElement tag = UiBuild.Div("materials__name");
        tag.Add(UiBuild.Text(label, "materials__label"));
        row.Add(tag);
        row.Add(UiBuild.Text(N(System.Math.Min(have, need)) + " / " + N(need), "cost__count"));
        return row;
    }

    private void RenderMissions()
    {
        // A null inventory is replaced with a new one so the quest queries below run on empty data
        // rather than null.
        Norrerel.Shared.Inventory inv = _view.Inventory ?? new Norrerel.Shared.Inventory();
        // The cap on taken quests is fixed at 3 here. It feeds the notice, the taken title and the
        // full flag for offered quests.
        int max = 3;
        Notice(Strings.Depot.Quests.Note(max));

        List<Norrerel.Shared.QuestDef> taken = Norrerel.Shared.Rules.QuestsTaken(inv);
        Section(Strings.Depot.Quests.TakenTitle(taken.Count, max), null);
        if (taken.Count == 0)
        {
            _body.Add(UiBuild.Text(Strings.Depot.Quests.TakenNone, "rack__empty", "rack__note"));
        }
        else
        {
            VisualElement grid = UiBuild.Div("mk-grid", "quest-grid");
            // Each taken card gets its index and the total count so it can draw its move buttons.
            for (int i = 0; i < taken.Count; i++) { grid.Add(QuestCard(inv, taken[i], true, false, i, taken.Count)); }
            _body.Add(grid);
        }

        List<Norrerel.Shared.QuestDef> offered = Norrerel.Shared.Rules.QuestsOffered(inv, _view.Level);
        Section(Strings.Depot.Quests.OfferedTitle, null);
        if (offered.Count == 0)
        {
            _body.Add(UiBuild.Text(Strings.Depot.Quests.OfferedNone, "rack__empty", "rack__note"));
        }
        else
        {
            VisualElement grid = UiBuild.Div("mk-grid", "quest-grid");
            // Once the taken count reaches the cap, every offered card is built as full and its
            // take button is disabled.
            foreach (Norrerel.Shared.QuestDef quest in offered) { grid.Add(QuestCard(inv, quest, false, taken.Count >= max)); }
            _body.Add(grid);
        }

        // Completed ids are resolved through QuestById and unknown ones are dropped. The section
        // appears only when at least one resolves.
        List<Norrerel.Shared.QuestDef> done = inv.QuestsDone.Select(Norrerel.Shared.Rules.QuestById).Where(quest => quest != null).ToList();
        if (done.Count > 0)
        {
            Section(Strings.Depot.Quests.DoneTitle(done.Count), null);
            _body.Add(UiBuild.Text(string.Join("  ·  ", done.Select(quest => quest.Title).ToArray()), "rack__empty", "rack__note"));
        }
    }

    /// <summary>
    /// Only taken cards use place and of; offered cards keep the defaults of 0.
    /// </summary>
    private VisualElement QuestCard(Norrerel.Shared.Inventory inv, Norrerel.Shared.QuestDef quest, bool taken, bool full,
        int place = 0, int of = 0)
    {
        VisualElement card = UiBuild.Div("mk-card", "mk-card--gear", "quest-card");
        if (taken) { card.AddToClassList("is-taken"); }

        VisualElement head = UiBuild.Div("mk-gear__head");
        // The key shows the one-based queue position, for example place 0 displays as "1".
        if (taken) { head.Add(UiBuild.Text((place + 1).ToString(), "mk-gear__key")); }
        VisualElement names = UiBuild.Div("mk-gear__names");
        names.Add(UiBuild.Text(Strings.Depot.Quests.MinLevel((int)quest.MinLevel), "mk-gear__short"));
        names.Add(UiBuild.Text(quest.Title, "mk-gear__name"));
        head.Add(names);
        // Move buttons appear only when more than one quest is taken. Up is disabled on the first
        // card and down on the last, and each sends a step of -1 or +1 before Render rebuilds the
        // view.
        if (taken && of > 1)
        {
            VisualElement moves = UiBuild.Div("quest-card__moves");
            Button up = UiBuild.Btn("▲", () => { Ask(new Norrerel.Shared.DepotActionQuestMove { Id = quest.Id, By = -1 }); Render(); }, "quest-card__move");
            up.tooltip = Strings.Depot.Quests.MoveUp;
            up.SetEnabled(place > 0);
            Button down = UiBuild.Btn("▼", () => { Ask(new Norrerel.Shared.DepotActionQuestMove { Id = quest.Id, By = 1 }); Render(); }, "quest-card__move");
            down.tooltip = Strings.Depot.Quests.MoveDown;
            down.SetEnabled(place < of - 1);
            moves.Add(up);
            moves.Add(down);
            head.Add(moves);
        }
        card.Add(head);

        VisualElement goals = UiBuild.Div("cost");
        foreach (Norrerel.Shared.QuestGoal goal in quest.Goals)
        {
            VisualElement row = UiBuild.Div("cost__row");
            // Progress is fetched only for taken quests and truncated to an int; offered quests
            // show just the goal count.
            int have = taken ? (int)Norrerel.Shared.Rules.QuestGoalProgress(inv, quest, goal) : 0;
            if (taken && have < goal.Count) { row.AddToClassList("is-short"); }
            row.Add(UiBuild.Text(Norrerel.Shared.Rules.QuestGoalText(goal, _view.Race), "materials__label"));
            row.Add(UiBuild.Text(taken ? have + " / " + N(goal.Count) : N(goal.Count), "cost__count"));
            goals.Add(row);
            // The bar fraction is clamped to 0..1, so 3 of 4 gives 0.75. A goal count of zero
            // shows a full bar instead of dividing by zero.
            if (taken) { goals.Add(UiBuild.Bar(goal.Count > 0 ? Mathf.Clamp01(have / (float)goal.Count) : 1f, "quest-card__bar", "quest-card__fill")); }
        }
        card.Add(goals);

        VisualElement foot = UiBuild.Div("mk-gear__foot");
        foot.Add(UiBuild.Text(Strings.Depot.Quests.Reward(N(quest.Stars), N(quest.Xp)), "mk-gear__level"));
        // Drop is always enabled, while Take is enabled only when not full. Unlike fitting and
        // moving, neither of these calls Render here.
        foot.Add(taken
            ? CardButton(new RowAction(Strings.Depot.Quests.Drop, true, () => { Ask(new Norrerel.Shared.DepotActionQuestDrop { Id = quest.Id }); }))
            : CardButton(new RowAction(full ? Strings.Depot.Quests.NoRoom : Strings.Depot.Quests.Take, !full, () => { Ask(new Norrerel.Shared.DepotActionQuestTake { Id = quest.Id }); }), "is-price"));
        card.Add(foot);
        return card;
    }
}
}
