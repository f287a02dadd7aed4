/*
 * Builds three depot pages as UI Toolkit element trees: the help atlas, the piece shop and the
 * materials page. Each page reads the current `_view` and the `Rules` tables and appends sections
 * and cards to `_body`. Buttons either send a depot action through `Ask` or change local state and
 * call `Render` again, so every page is rebuilt from scratch on each change. `_shopLevel` is the
 * one piece of state these pages keep between renders: the shop level the player has picked for
 * each module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    public sealed partial class ShopController
    {
        private static int MapNumber(SectorConfig sector)
        {
            // Returns the part after the dash only when the label has exactly two parts, that part
            // parses as an integer and the prefix is not "Z". For example, "P-3" gives 3, while
            // "Z-2", "P-x" and a label with no dash all give 0.
            var parts = sector.Label.Split('-');
            return parts.Length == 2 && int.TryParse(parts[1], out var n) && parts[0] != "Z" ? n : 0;
        }

        // Campaign maps read in their number's order; Zektor's frames come after all of them,
        // and a label without a number goes last.
        private static int MapOrder(SectorConfig sector)
        {
            int n;
            var parts = sector.Label.Split('-');
            // The number is parsed the same way, but 99 stands in when it can't be read. Then
            // "C-4" gives 4, "Z-2" gives 12, "Z-x" gives 109 and "Base" gives 99.
            n = parts.Length == 2 && int.TryParse(parts[1], out var found) ? found : 99;
            return parts[0] == "Z" ? 10 + n : n;
        }

        // A material and what it yields, the way every shelf in the depot names a thing.
        private VisualElement MaterialLine(string id, string detail)
        {
            // If the id has no entry in `Rules.Materials`, the name block stays empty, but the
            // detail text is still shown.
            var line = UiBuild.Div("cost__row");
            var name = UiBuild.Div("materials__name");
            if (Rules.Materials.TryGetValue(id, out var frame))
            {
                name.Add(MaterialMark(id));
                name.Add(UiBuild.Text(frame.Label, "materials__label"));
            }
            line.Add(name);
            line.Add(UiBuild.Text(detail, "atlas__detail"));
            return line;
        }

        // The help shelf: every map with its creatures and what they drop, where each material
        // is found, the Zektor pools, and the rules in a few lines.
        private void RenderHelp()
        {
            Notice(Strings.Depot.Atlas.Note);
            var race = _view.Race;
            // The first filter drops the drill sector and keeps maps of the player's belt, maps
            // with no belt and maps whose belt is "shared". The second filter then keeps only the
            // player's own belt or labels starting "Z-" or "P-" (ordinal, case-sensitive). So a
            // shared map with any other prefix is left out.
            var maps = Rules.Sectors.Where(s => s.Id != Rules.DrillSector
                && (s.Belt == race || string.IsNullOrEmpty(s.Belt) || Rules.BeltOf(s) == "shared"))
                .Where(s => s.Belt == race || s.Label.StartsWith("Z-", StringComparison.Ordinal)
                    || s.Label.StartsWith("P-", StringComparison.Ordinal)).OrderBy(MapOrder).ToList();
            Section(Strings.Depot.Atlas.MapsTitle, Strings.Depot.Atlas.MapsNote);
            var grid = UiBuild.Div("mk-grid", "atlas-grid");
            foreach (var sector in maps)
            {
                var card = UiBuild.Div("mk-card", "mk-card--gear", "atlas-card");
                // `MapNumber` gives 0 for Zektor and unnumbered labels, so `MapName` receives 0 in
                // those cases.
                card.Add(UiBuild.Text(Strings.Depot.Atlas.MapName(sector.Label, MapNumber(sector)), "mk-gear__name"));
                var roster = Rules.PopulationOf(sector);
                // A map with no population gets only the PvP blurb; its creature and drop sections
                // are skipped.
                if (roster.Count == 0)
                {
                    card.Add(UiBuild.Text(Strings.Depot.Atlas.Pvp, "mk-gear__blurb"));
                    grid.Add(card);
                    continue;
                }
                card.Add(UiBuild.Upper(Strings.Depot.Atlas.Creatures, "merge__cost-label"));
                var creatures = UiBuild.Div("cost");
                // A Zektor among them brings a note on its escorts.
                var sheltered = false;
                foreach (var entry in roster)
                {
                    // The first roster row with a matching id wins, and population entries whose
                    // id is not in the roster are skipped silently.
                    var species = Rules.EnemyRoster.FirstOrDefault(row => row.Id == entry.Id);
                    if (species == null) continue;
                    if (species.Species == "zektor") sheltered = true;
                    var line = UiBuild.Div("cost__row");
                    var name = UiBuild.Div("materials__name");
                    name.Add(UiBuild.Text(species.Label, "materials__label"));
                    // Its size and whether it is a boss.
                    var tags = new List<string>();
                    // A size tag appears only when the species string has an entry in `Sizes`. The
                    // boss tag appears only when `Boss` is exactly true. Tags are joined with " ·
                    // " after two leading spaces.
                    if (species.Species != null && Strings.Depot.Atlas.Sizes.TryGetValue(species.Species, out var size)) tags.Add(size);
                    if (species.Boss == true) tags.Add(Strings.Depot.Atlas.Boss);
                    if (tags.Count > 0) name.Add(UiBuild.Text("  " + string.Join(" · ", tags), "atlas__tag"));
                    line.Add(name);
                    line.Add(UiBuild.Text(Strings.Depot.Atlas.Count(entry.Count), "atlas__detail"));
                    creatures.Add(line);
                }
                card.Add(creatures);
                // The escort note is added once per card, however many Zektor entries the map
                // holds.
                if (sheltered) card.Add(UiBuild.Text(Strings.Depot.Atlas.Escorts(15), "mk-gear__blurb"));
                // And below them, what the map drops.
                card.Add(UiBuild.Upper(Strings.Depot.Atlas.Drops, "merge__cost-label"));
                var drops = UiBuild.Div("cost");
                var table = Rules.MaterialDropsFor(sector.Id, null, null);
                // An empty drop table shows the "none" line in place of rows.
                if (table.Count == 0) drops.Add(UiBuild.Text(Strings.Depot.Atlas.None, "atlas__detail"));
                foreach (var entry in table)
                    drops.Add(MaterialLine(entry.Id, Strings.Depot.Atlas.Chance(entry.Chance, entry.Min, entry.Max)));
                card.Add(drops);
                grid.Add(card);
            }
            _body.Add(grid);
            Section(Strings.Depot.Atlas.MaterialsTitle, null);
            // Every frame, and where to find it.
            var frames = UiBuild.Div("cost", "atlas-where");
            foreach (var id in Rules.MaterialIds)
            {
                // This collects every sector rule that drops this material, as its label followed
                // by its chance text. The second loop then adds the Zektor forms whose pool
                // contains the material, but only forms that have a display name.
                var where = Rules.MaterialSectorDrops
                    .SelectMany(rule => rule.Drops.Where(drop => drop.Id == id)
                        .Select(drop => rule.Label + " (" + Strings.Depot.Atlas.Chance(drop.Chance, drop.Min, drop.Max) + ")")).ToList();
                foreach (var (form, drops) in Rules.ZektorPools)
                    if (drops.Any(drop => drop.Id == id) && Strings.Depot.Atlas.ZektorForms.TryGetValue(form, out var name))
                        where.Add(name);
                // A material that no sector or named form drops still gets a row, with the "none"
                // text.
                frames.Add(MaterialLine(id, where.Count > 0 ? string.Join("  ·  ", where) : Strings.Depot.Atlas.None));
            }
            _body.Add(frames);
            Section(Strings.Depot.Atlas.ZektorTitle, Strings.Depot.Atlas.ZektorNote);
            var zektor = UiBuild.Div("mk-grid", "atlas-grid");
            foreach (var (form, drops) in Rules.ZektorPools)
            {
                var card = UiBuild.Div("mk-card", "mk-card--gear", "atlas-card");
                // A form with no display name falls back to its raw key as the card title.
                card.Add(UiBuild.Text(Strings.Depot.Atlas.ZektorForms.TryGetValue(form, out var name) ? name : form, "mk-gear__name"));
                var pool = UiBuild.Div("cost");
                foreach (var drop in drops)
                    pool.Add(MaterialLine(drop.Id, Strings.Depot.Atlas.Range(drop.Min, drop.Max)));
                card.Add(pool);
                zektor.Add(card);
            }
            _body.Add(zektor);
            Section(Strings.Depot.Atlas.RulesTitle, null);
            foreach (var tip in Strings.Depot.Atlas.Tips) _body.Add(UiBuild.Text("• " + tip, "rack__empty", "rack__note"));
        }

        // The piece shop: every main module of the owned kit, at a level the player picks,
        // with the count he owns and the price in stars.
        private void RenderPieceShelf()
        {
            var view = _view;
            // The same cap appears in the section note and stops the "+" button.
            var cap = 8; // the highest level on offer
            Section(Strings.Depot.Pieces.ShopTitle, Strings.Depot.Pieces.ShopNote(cap));
            var grid = UiBuild.Div("mk-grid", "merge-grid");
            foreach (var module in OwnedKit())
            {
                // A module with no stored pick starts at level 1. The pick lives in `_shopLevel`,
                // so it survives the `Render` calls that rebuild this card.
                var level = _shopLevel.TryGetValue(module.Id, out var chosen) ? chosen : 1;
                var owned = Rules.MainPieceCount(view.Inventory, module.Id);
                var price = Rules.MainShopPrice(level);
                // Owning 3 counts as full: the card is marked owned and the buy button is
                // disabled.
                var full = owned >= 3;
                var card = UiBuild.Div("mk-card", "mk-card--gear", "merge-card", MainModuleText.Tone(module));
                if (full) card.AddToClassList("is-owned");
                card.Add(ModuleCardHead(module, Strings.Depot.Pieces.Owned(owned, 3)));
                card.Add(UiBuild.Text(MainModuleText.Headline(module, level, false), "mk-gear__blurb"));
                var pick = UiBuild.Div("level-pick");
                // The lambda captures `level` from this render, and the clamp keeps the stored
                // value at 1 or more. `Render` then rebuilds the card with the new level and
                // price.
                var down = UiBuild.Btn("−", () => { _shopLevel[module.Id] = Math.Max(1, level - 1); Render(); },
                    "level-pick__step");
                down.SetEnabled(level > 1);
                pick.Add(down);
                pick.Add(UiBuild.Text(Strings.Depot.Pieces.LevelPick(level), "level-pick__value"));
                var up = UiBuild.Btn("+", () => { _shopLevel[module.Id] = Math.Min(cap, level + 1); Render(); },
                    "level-pick__step");
                up.SetEnabled(level < cap);
                pick.Add(up);
                card.Add(pick);
                var foot = UiBuild.Div("mk-gear__foot");
                foot.Add(UiBuild.Text(full ? Strings.Depot.Pieces.CapReached : "", "mk-gear__level"));
                // Buying needs both room under the cap of 3 and enough stars for the price at the
                // level shown. The request carries that level.
                foot.Add(CardButton(new RowAction(
                    Strings.Depot.BuyFor(N(price)),
                    !full && view.Wallet.Stars >= price,
                    () => Ask(new DepotActionMainBuy { Id = module.Id, Level = level })),
                    "is-price"));
                card.Add(foot);
                grid.Add(card);
            }
            _body.Add(grid);
        }

        // The materials page: his hold on top with a bar against its limit, and the depot
        // below it. Stowing is one button, and away from his base it says why it waits.
        private void RenderMaterials()
        {
            var view = _view;
            // A missing hold or depot dictionary is treated as empty, so totals and racks still
            // render.
            var hold = view.Inventory.Hold ?? new Dictionary<string, double>();
            var depot = view.Inventory.Depot ?? new Dictionary<string, double>();
            var holdTotal = Rules.MaterialTotal(hold);
            // The bar fill is the hold total over 3000; for example, a hold of 1500 gives 0.5.
            var rack = MaterialRack(Strings.Depot.Materials.Hold(N(holdTotal), N(3000d)), hold,
                Strings.Depot.Materials.HoldEmpty, (float)(holdTotal / 3000d));
            // Away from his base the stow button explains itself, on hover and below it.
            var stow = UiBuild.Btn("", () => { Ask(new DepotActionStow()); Render(); }, "materials__stow", "vs-upper");
            UiText.Set(stow, Strings.Depot.Materials.Stow);
            // Stowing is possible only inside the player's own base with something in the hold.
            stow.SetEnabled(view.InOwnBase && holdTotal > 0);
            if (!view.InOwnBase) _tooltip.Attach(stow, () => Strings.Hud.Hold.StowHint);
            rack.Add(stow);
            if (!view.InOwnBase)
                rack.Add(UiBuild.Text(Strings.Hud.Hold.StowHint, "materials__hint"));
            _body.Add(rack);
            // The depot rack passes a null fill, so it shows no bar.
            _body.Add(MaterialRack(Strings.Depot.Materials.Depot(N(Rules.MaterialTotal(depot))), depot,
                Strings.Depot.Materials.DepotEmpty, null));
            _body.Add(UiBuild.Text(Strings.Depot.Materials.Note, "rack__empty", "rack__note"));
        }

        // A material rack: its title, a bar when it has a limit, and one row per material held,
        // with its mark, name and count.
        private static VisualElement MaterialRack(string title, Dictionary<string, double> counts, string empty, float? fill)
        {
            var rack = UiBuild.Div("rack", "materials");
            var label = UiBuild.Div("rack__label");
            label.Add(UiBuild.Upper(title, "rack__label-text"));
            rack.Add(label);
            if (fill != null)
                rack.Add(UiBuild.Bar(Mathf.Min(1f, Mathf.Round(fill.Value * 100f) / 100f),
                    "materials__bar", "materials__fill"));

            var list = UiBuild.Div("materials__list");
            // Rows follow the order of `Rules.MaterialIds`, not the dictionary's order. Keys that
            // are not in that list are never shown, and counts of zero or below are skipped.
            foreach (var id in Rules.MaterialIds)
            {
                var count = Get(counts, id);
                if (count <= 0) continue;
                var row = UiBuild.Div("materials__row");
                var name = UiBuild.Div("materials__name");
                if (Rules.Materials.TryGetValue(id, out var frame))
                {
                    name.Add(MaterialMark(id));
                    name.Add(UiBuild.Text(frame.Label, "materials__label"));
                }
                row.Add(name);
                row.Add(UiBuild.Text(N(count), "materials__count"));
                list.Add(row);
            }
            // The empty text shows only when no material produced a row.
            if (list.childCount == 0) list.Add(UiBuild.Text(empty, "rack__empty"));
            rack.Add(list);
            return rack;
        }

        // A card's button: its label, whether it may be pressed, and what it does.
        private sealed class RowAction
        {
            public string Label;
            public bool Enabled;
            public Action OnClick;

            /// <summary>
            /// `CardButton` takes these three values to build a card's footer button.
            /// </summary>
            public RowAction(string label, bool enabled, Action onClick)
            {
                Label = label;
                Enabled = enabled;
                OnClick = onClick;
            }
        }
    }

    // Adds a class and hands the element back, so building stays one line long.
    internal static class ShopElementExtensions
    {
        public static VisualElement WithClass(this VisualElement element, string className)
        {
            // The element is changed in place, and the same instance is returned for chaining.
            element.AddToClassList(className);
            return element;
        }
    }
}
