/*
 * Builds the pilot dossier card in UI Toolkit from a DepotView's current state: a hero strip,
 * level and rank ladders, stat tiles, a race-defection panel and a combat record. Build reads host
 * fields and Rules lookups, then stacks the pieces made by the private helpers into one card in a
 * fixed order. The one piece of changing state is inside Defect: the chosen race and the note text
 * are captured by button closures that the pick view and the confirm view share. Nothing is
 * cached, so each call builds new elements from whatever the host holds at that moment.
 */
namespace Norrerel.Client.UI
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine.UIElements;
    using Norrerel.Shared;
    using Rules = Norrerel.Shared.Rules;

    /// <summary>The pilot dossier: who they are at the wheel, their ladders, and their record. Pure
    /// function of player state.</summary>
    public static class DossierView
    {
        /// <summary>Counts print through the shared count formatter.</summary>
        private static string N(double value) => value.Count();

        /// <summary>
        /// Rank 0 gives an empty string, which Build drops from the detail line. Otherwise the
        /// bonus is (PilotPower(rank) − 1) × 100, passed through Fixed(1) with any '.' swapped for
        /// ','. For example, a power of 1.05 yields about 5 before formatting.
        /// </summary>
        private static string RankNote(int rank) =>
            rank == 0 ? ""
            : Strings.Depot.Pilot.PilotBonus(((Rules.PilotPower(rank) - 1.0) * 100.0).Fixed(1).Replace('.', ','));

        /// <summary>Builds the dossier card; <paramref name="switchRace"/> fires once a defection is confirmed.</summary>
        public static VisualElement Build(DepotView host, System.Action<string> switchRace)
        {
            var ship = Rules.ShipById(host.Loadout.ShipId);
            // A null ship class is looked up as "". When the class has no entry in ClassAccents,
            // the fixed fallback colour is used, so the card always has a tint for its borders,
            // text and bar.
            var tint = StringsExtra.Colour(Rules.ClassAccents.TryGetValue(host.ShipClass ?? "", out var a) ? a : "#5ff2e4", 1f);

            var card = UiBuild.Div("dossier");

            // Hero — who you are and what you fly.
            var hero = UiBuild.Div("dossier__hero");
            hero.style.borderLeftColor = tint;
            var who = UiBuild.Div("dossier__who");
            var name = UiBuild.Text(host.PilotName, "dossier__name");
            who.Add(name);
            var classText = ClassText(host.ShipClass);
            // Race and class labels are joined with a middle dot. Both helpers fall back to the
            // raw id, so an unknown race or class still prints something.
            var kind = UiBuild.Text($"{RaceLabel(host.Race)} · {classText.Label}", "dossier__kind");
            kind.style.color = tint;
            who.Add(kind);
            who.Add(UiBuild.Text(classText.Summary, "dossier__summary"));
            var shipBox = UiBuild.Div("dossier__ship");
            shipBox.Add(UiBuild.Text(ship.Label, "dossier__ship-name"));
            shipBox.Add(UiBuild.Text(host.SectorLabel, "dossier__ship-where"));
            hero.Add(who);
            hero.Add(shipBox);

            // Two ladders — character level and pilot rank.
            var ladders = UiBuild.Div("dossier__ladders");
            // A Span of 0 means the level is capped. The standing then shows XpCapped and the next
            // line is empty. Otherwise Into 300 and Span 1000 read as "300 of 1000", with 700
            // still to go.
            var level = Rules.ProgressFor(host.Xp);
            ladders.Add(Ladder(
                null,
                Strings.Depot.Pilot.LadderLevel((int)level.Level),
                level.Span == 0 ? Strings.Depot.Pilot.XpCapped : Strings.Depot.Pilot.XpInto(N(level.Into), N(level.Span)),
                (float)level.Fraction,
                level.Span == 0 ? "" : Strings.Depot.Pilot.NextXp(N(level.Span - level.Into))));

            var pilot = Rules.PilotProgress(host.RankPoints);
            var rank = (int)pilot.Rank;
            // Rank points, flight time and the rank note are joined with " · ". Empty parts are
            // filtered out first, so at rank 0 no separator is left dangling.
            var detail = string.Join(" · ", new[]
            {
                Strings.Depot.Pilot.RankPoints(N(pilot.Points)),
                Strings.Depot.Pilot.Flown(Strings.Depot.Pilot.Duration(host.FlightSeconds)),
                RankNote(rank),
            }.Where(s => !string.IsNullOrEmpty(s)));
            // The pilot ladder is tinted with the class colour. At max rank (Span 0) the next line
            // shows Maxed. Otherwise it names rank + 1, for which RankLabel returns "" if that
            // index is past the end of Ranks.
            ladders.Add(Ladder(
                tint,
                Strings.Depot.Pilot.LadderPilot(RankLabel(rank)),
                detail,
                (float)pilot.Fraction,
                pilot.Span == 0 ? Strings.Depot.Tier.Maxed : Strings.Depot.Pilot.NextRank(RankLabel(rank + 1), N(pilot.Span - pilot.Into))));

            // Flying-sheet totals.
            var power = host.Stats;
            // Six entries lay out as two rows of three in Tiles. Only the purse tile carries a
            // modifier, "yeng".
            var stats = Tiles(new[]
            {
                (N(power.ShotDamage), Strings.Depot.Pilot.ShotDamage, (string?)null),
                (N(power.MaxShield), Strings.Depot.Pilot.ShieldPool, (string?)null),
                (N(power.MaxHull), Strings.Depot.Pilot.HullPool, (string?)null),
                ($"{N(host.Wallet.Stars)} ★", Strings.Depot.Pilot.Purse, "yeng"),
                (N(host.Kills), Strings.Depot.Pilot.Kills, (string?)null),
                (N(host.Inventory.Rockets), Strings.Depot.Pilot.Loaded, (string?)null),
            });

            // Sections are added top to bottom in this order: hero, ladders, stats, defect,
            // record.
            card.Add(hero);
            card.Add(ladders);
            card.Add(stats);
            card.Add(Defect(host, tint, switchRace));
            // A null ledger is replaced by an empty CombatLedger, so Record never has to handle
            // null itself.
            card.Add(Record(host.Ledger ?? new CombatLedger()));
            return card;
        }

        /// <summary>
        /// An unknown or null class yields a NamedText with the raw id as its label and an empty
        /// summary.
        /// </summary>
        private static NamedText ClassText(string shipClass) =>
            Strings.Classes.TryGetValue(shipClass ?? "", out var text) ? text : new NamedText(shipClass ?? "", "");

        private static string RaceLabel(string race) =>
            Strings.Races.TryGetValue(race ?? "", out var text) ? text.Label : race ?? "";

        /// <summary>
        /// Any rank below 0 or at or above Ranks.Count gives an empty label instead of throwing.
        /// </summary>
        private static string RankLabel(int rank) =>
            rank < 0 || rank >= Rules.Ranks.Count ? "" : Rules.Ranks[rank].Label;

        // ─── bits ──────────────────────────────────────────────────────────

        /// <summary>One progression ladder — label, a fraction bar on its track, then what comes next.
        /// <paramref name="rung"/> retints the fill (character = default; pilot = the ship class).</summary>
        private static VisualElement Ladder(
            UnityEngine.Color? rung, string label, string standing, float fraction, string next)
        {
            var box = UiBuild.Div("ladder");
            var head = UiBuild.Div("ladder__head");
            head.Add(UiBuild.Text(label, "ladder__label"));
            head.Add(UiBuild.Text(standing, "ladder__standing"));
            box.Add(head);
            // The fraction is clamped to at most 1 so the fill cannot overrun its track. It is not
            // clamped from below.
            var bar = UiBuild.Bar(UnityEngine.Mathf.Min(1f, fraction), "ladder__bar", "ladder__fill", rung);
            box.Add(bar);
            box.Add(UiBuild.Text(next, "ladder__next"));
            return box;
        }

        /// <summary>A grid of three-per-row stat tiles (value over label), first row unruled. The
        /// optional <paramref name="kind"/> names a USS modifier.</summary>
        private static VisualElement Tiles(IReadOnlyList<(string Value, string Label, string? Kind)> tiles)
        {
            var grid = UiBuild.Div("dossier__stats");
            // Position drives the ruling. Index 3 and above gets --below, so only rows after the
            // first are ruled. Indices not divisible by 3 get --right. For example, index 4 gets
            // both, index 3 gets only --below, and index 0 gets neither.
            for (var i = 0; i < tiles.Count; i++)
            {
                var (value, label, kind) = tiles[i];
                var tile = UiBuild.Div("dossier__tile");
                if (kind is not null) tile.AddToClassList($"dossier__tile--{kind}");
                if (i >= 3) tile.AddToClassList("dossier__tile--below");
                if (i % 3 != 0) tile.AddToClassList("dossier__tile--right");
                tile.Add(UiBuild.Text(value, "dossier__tile-value"));
                tile.Add(UiBuild.Text(label, "dossier__tile-label"));
                grid.Add(tile);
            }
            return grid;
        }

        /// <summary>Defect — pick the other side, then confirm. Picking only works while sheltered.</summary>
        private static VisualElement Defect(DepotView host, UnityEngine.Color accent, System.Action<string> switchRace)
        {
            // Every race except the current one is offered. chosen starts at the first of these
            // and is replaced whenever a pick button succeeds. It is null only when no other race
            // exists, and then no pick buttons are made.
            var others = Rules.Races.Where(race => race != host.Race).ToList();
            string? chosen = others.FirstOrDefault();

            var box = UiBuild.Div("dossier__defect");
            var label = UiBuild.Upper(Strings.Depot.Pilot.Defect, "dossier__rule");
            var note = UiBuild.Text("", "dossier__defect-note");
            // pick and ask use the same style class. They differ only in which one ShowPick or a
            // pick button makes visible.
            var pick = UiBuild.Div("dossier__defect-ask");
            var ask = UiBuild.Div("dossier__defect-ask");

            // ShowPick returns to the pick view. Its note reads Sheltered at the moment it runs,
            // so the hint follows the host's current status.
            void ShowPick()
            {
                UiText.Show(ask, false);
                UiText.Show(pick, true);
                note.text = host.Sheltered ? Strings.Depot.Pilot.DefectPick : Strings.Depot.Pilot.DefectNeedsSanctuary;
            }

            foreach (var race in others)
            {
                var button = UiBuild.Btn(
                    Strings.Depot.Pilot.DefectTo(RaceLabel(race)),
                    () =>
                    {
                        // Sheltered is checked at click time, not at build time. An unsheltered
                        // click only updates the note and leaves the view on the pick buttons.
                        if (!host.Sheltered)
                        {
                            note.text = Strings.Depot.Pilot.DefectNeedsSanctuary;
                            return;
                        }
                        chosen = race;
                        UiText.Show(pick, false);
                        UiText.Show(ask, true);
                        note.text = Strings.Depot.Pilot.DefectNote(
                            RaceLabel(race), Rules.HomeSectorFor(race).Label);
                    },
                    "dossier__defect-btn");
                button.style.color = accent;
                button.style.borderTopColor = accent;
                button.style.borderBottomColor = accent;
                button.style.borderLeftColor = accent;
                button.style.borderRightColor = accent;
                pick.Add(button);
            }

            // Yes is created without a handler; its click logic is attached below.
            var yes = UiBuild.Btn(Strings.Depot.Pilot.DefectYes, null, "dossier__defect-btn", "dossier__defect-btn--yes");
            var no = UiBuild.Btn(Strings.Depot.Pilot.DefectNo, ShowPick, "dossier__defect-btn");
            no.style.color = accent;
            no.style.borderTopColor = accent;
            no.style.borderBottomColor = accent;
            no.style.borderLeftColor = accent;
            no.style.borderRightColor = accent;
            // On confirm, the panel first resets to the pick view, then reports the chosen race.
            // switchRace may be null, in which case the panel just resets.
            yes.clicked += () =>
            {
                ShowPick();
                if (chosen is not null) switchRace?.Invoke(chosen);
            };
            ask.Add(yes);
            ask.Add(no);
            // The panel starts in the pick view with the ask buttons hidden.
            ShowPick();

            box.Add(label);
            box.Add(note);
            box.Add(pick);
            box.Add(ask);
            return box;
        }

        /// <summary>A ranked column — the heading, then up to six name/figure rows; rows hang off the
        /// column so a short one doesn't stretch a long one's separators.</summary>
        private static VisualElement Column(string title, IReadOnlyList<(string Label, double Count)> entries)
        {
            var column = UiBuild.Div("dossier__column");
            column.Add(UiBuild.Text(title, "dossier__column-title"));
            var list = UiBuild.Div("dossier__column-list");
            // At most six rows are drawn, whatever the list length.
            foreach (var (rowLabel, rowCount) in entries.Take(6))
            {
                var row = UiBuild.Div("dossier__column-row");
                row.Add(UiBuild.Text(rowLabel, "dossier__column-label"));
                row.Add(UiBuild.Text(N(rowCount), "dossier__column-count"));
                list.Add(row);
            }
            // The placeholder row appears only when the list is empty, never alongside real rows.
            if (entries.Count == 0)
            {
                var row = UiBuild.Div("dossier__column-row", "is-empty");
                row.Add(UiBuild.Text(Strings.Depot.Pilot.RecordNone, "dossier__column-label"));
                list.Add(row);
            }
            column.Add(list);
            return column;
        }

        /// <summary>Your record — lifetime totals, then ranked columns: creatures cleared, pilots
        /// beaten, and — last — what killed you.</summary>
        private static VisualElement Record(CombatLedger ledger)
        {
            var totals = Rules.LedgerTotals(ledger);
            var box = UiBuild.Div("dossier__record");

            // "Killed by" merges creature and pilot deaths, plus the remaining tally.
            var deaths = ledger.Deaths ?? new CombatLedgerDeaths();
            // Creature keys go through CreatureLabel, while pilot keys are shown as stored. Each
            // source is ranked on its own before the two are concatenated, and null maps count as
            // empty.
            var killedBy = Rules.LedgerRanked(deaths.Creatures ?? new Dictionary<string, double>())
                .Select(e => (Rules.CreatureLabel(e.Key), e.Count))
                .Concat(Rules.LedgerRanked(deaths.Pilots ?? new Dictionary<string, double>())
                    .Select(e => (e.Key, e.Count)))
                .ToList();
            // The catch-all tally is added only when it is positive, so a zero never shows up as a
            // row.
            if (deaths.Other > 0) killedBy.Add((Strings.Depot.Pilot.DeathsOther, deaths.Other));

            // One rank ordering for the killed-by column — the remaining tally joins the ranking
            // instead of sitting at the end out of order. Stable on ties.
            killedBy = killedBy.Select((entry, index) => (entry, index))
                .OrderByDescending(x => x.entry.Item2).ThenBy(x => x.index)
                .Select(x => x.entry).ToList();

            // Three lifetime totals fill exactly one tile row. The deaths tile gets its own
            // "deaths" modifier.
            var tiles = Tiles(new[]
            {
                (N(totals.CreatureKills), Strings.Depot.Pilot.CreatureKills, (string?)null),
                (N(totals.PilotKills), Strings.Depot.Pilot.PilotKills, (string?)null),
                (N(totals.Deaths), Strings.Depot.Pilot.Deaths, "deaths"),
            });
            var columns = UiBuild.Div("dossier__columns");
            columns.Add(Column(
                Strings.Depot.Pilot.TopCreatures,
                Rules.LedgerRanked(ledger.Creatures ?? new Dictionary<string, double>())
                    .Select(e => (Rules.CreatureLabel(e.Key), e.Count)).ToList()));
            // Pilots beaten are listed by their raw keys, with no label lookup.
            columns.Add(Column(
                Strings.Depot.Pilot.PilotsBeaten,
                Rules.LedgerRanked(ledger.Pilots ?? new Dictionary<string, double>())
                    .Select(e => (e.Key, e.Count)).ToList()));
            columns.Add(Column(Strings.Depot.Pilot.KilledBy, killedBy));

            box.Add(UiBuild.Upper(Strings.Depot.Pilot.RecordTitle, "dossier__rule"));
            box.Add(tiles);
            box.Add(columns);
            return box;
        }
    }
}
