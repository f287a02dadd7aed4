/*
 * Renders two depot tabs of the shop: a main-gear workbench of merge, growing and craft cards, and
 * the Star Portal screen with its spin wheel, live-run controls, portal cards and helper rental.
 * Each Render method reads the current DepotView snapshot in _view and appends elements to the
 * shared _body. Most buttons send a depot action through Ask or raise a portal event. The market
 * button and the break and leave buttons set controller fields instead. _breakArmed and
 * _leaveArmed last from one render to the next and act as a two-step confirm. BatchText and
 * SpinText are static and turn spin results into display lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using Norrerel.Client.Core;
using Norrerel.Client.Audio;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    public sealed partial class ShopController
    {
        // Main gear workbench: pieces ready to merge, pieces still growing, and modules to craft. Each card shows the
        // step from L{n} to L{n+1} and what it costs.
        private void RenderMerge()
        {
            Notice(Strings.Depot.Pieces.MergeNote);
            // The kit is the main modules for the class of the loaded ship, keeping only entries
            // that have no Weapon and do have a ShipClass; its order also fixes the card order
            // below.
            System.Collections.Generic.List<Norrerel.Shared.MainModuleDef> kit = Norrerel.Shared.Rules.MainModulesFor(Norrerel.Shared.Rules.ShipById(_view.Loadout.ShipId).ShipClass).Where(def => def.Weapon is null && def.ShipClass is not null).ToList();
            // ToDictionary throws on a duplicate Id, so the kit must list each module once.
            System.Collections.Generic.Dictionary<string, Norrerel.Shared.MainModuleDef> defs = kit.ToDictionary(def => def.Id);
            // Kit order first, so the workbench reads bow -> stern instead of reshuffling as pieces level up mid-merge.
            System.Collections.Generic.List<Norrerel.Shared.MainPiece> mine = Pieces.Where(piece => defs.ContainsKey(piece.Id)).OrderBy(piece => kit.FindIndex((def) => def.Id == piece.Id)).ThenByDescending(piece => piece.Level).ToList();
            Section(Strings.Depot.Pieces.ReadyTitle);
            // The ready grid is drawn under its title even when empty, where it shows a
            // placeholder line instead.
            System.Collections.Generic.List<Norrerel.Shared.MainPiece> ready = mine.Where(CanMerge).ToList();

            if (ready.Count == 0)
            {
                _body.Add(UiBuild.Text(Strings.Depot.Pieces.ReadyNone, "rack__empty", "rack__note"));
            }
            else
            {
                VisualElement grid = UiBuild.Div("mk-grid", "merge-grid");
                foreach (Norrerel.Shared.MainPiece piece in ready) grid.Add(MergeCard(defs[piece.Id], piece));
                _body.Add(grid);
            }

            // Growing pieces are those that cannot merge yet and are below MainMaxLevel. A
            // max-level piece that CanMerge rejects shows in neither grid.
            System.Collections.Generic.List<Norrerel.Shared.MainPiece> growing = mine.Where(piece => !CanMerge(piece) && piece.Level < Norrerel.Shared.Rules.MainMaxLevel).ToList();
            // Unlike the ready section, this title is drawn only when something is growing.
            if (growing.Count > 0)
            {
                Section(Strings.Depot.Pieces.GrowingTitle);
                VisualElement grid = UiBuild.Div("mk-grid", "merge-grid");
                foreach (Norrerel.Shared.MainPiece piece in growing) grid.Add(MergeCard(defs[piece.Id], piece));
                _body.Add(grid);
            }

            // Craft only the modules you hold fewer than three of.
            Section(Strings.Depot.Pieces.CraftTitle);
            // The limit of 3 here matches the Owned(owned, 3) badge on each craft card.
            System.Collections.Generic.List<Norrerel.Shared.MainModuleDef> holdings = kit.Where(def => Norrerel.Shared.Rules.MainPieceCount(_view.Inventory, def.Id) < 3).ToList();
            if (holdings.Count == 0)
            {
                _body.Add(UiBuild.Text(Strings.Depot.Pieces.CraftNone, "rack__empty", "rack__note"));
                // With nothing to craft the method ends here, so no empty craft grid is added.
                return;
            }

            VisualElement holdGrid = UiBuild.Div("mk-grid", "merge-grid");
            foreach (Norrerel.Shared.MainModuleDef def in holdings) holdGrid.Add(CraftCard(def));
            _body.Add(holdGrid);
        }

        // The head shared by merge and craft cards: the gear's icon, its class and name, and an optional badge.
        private VisualElement ModuleCardHead(MainModuleDef def, string badge)
        {
            VisualElement head = UiBuild.Div("mk-gear__head");
            MarkIcon icon = new MarkIcon(Marks.ForMain(def)); icon.AddToClassList("mk-gear__icon");
            head.Add(icon);
            VisualElement names = UiBuild.Div("mk-gear__names");
            names.Add(UiBuild.Text(ClassLabel(def.ShipClass), "mk-gear__short"));
            names.Add(UiBuild.Text(MainModuleText.Name(def), "mk-gear__name"));
            head.Add(names);
            // A null badge leaves the head with just the icon and names.
            if (badge is not null) head.Add(UiBuild.Text(badge, "merge__badge"));
            return head;
        }

        /// <summary>
        /// Builds one card for the step from the piece's current level to the next. For a piece at
        /// L3, the badge reads LevelUp(3, 4) and both the cost list and the fee are looked up for
        /// level 4. When CanMerge is false the card loses "is-ready" and the button shows the Short
        /// label disabled.
        /// </summary>
        private VisualElement MergeCard(Norrerel.Shared.MainModuleDef def, Norrerel.Shared.MainPiece piece)
        {
            System.Collections.Generic.Dictionary<string, double> cost = Norrerel.Shared.Rules.MainMergeCost(def.Id, piece.Level + 1);
            bool ready = CanMerge(piece);
            VisualElement card = UiBuild.Div("mk-card", "mk-card--gear", "merge-card", MainModuleText.Tone(def));
            if (ready) card.AddToClassList("is-ready");
            card.Add(ModuleCardHead(def, Strings.Depot.Pieces.LevelUp((int)piece.Level, (int)piece.Level + 1)));
            card.Add(UiBuild.Text(MainModuleText.Headline(def, piece.Level + 1, false), "mk-gear__blurb"));
            card.Add(UiBuild.Text(ready ? Strings.Depot.Pieces.Ready : Strings.Depot.Pieces.Waiting, "piece__xp-text"));
            card.Add(UiBuild.Upper(Strings.Depot.Pieces.NextCost, "merge__cost-label"));
            card.Add(CostList(cost, Norrerel.Shared.Rules.MainMergeFeeFor(piece.Level + 1)));
            VisualElement foot = UiBuild.Div("mk-gear__foot");
            foot.Add(UiBuild.Text(piece.Fitted ? Strings.Depot.Pieces.Fitted : Strings.Depot.Pieces.Stored, "mk-gear__level"));
            // The merge is requested by Uid, so it targets this exact piece even when several
            // copies of the same module are held.
            foot.Add(CardButton(new RowAction(ready ? Strings.Depot.Pieces.Merge : Strings.Depot.Pieces.Short, ready, () => Ask(new Norrerel.Shared.DepotActionMainMerge { Uid = piece.Uid })), "is-price"));
            card.Add(foot);
            return card;
        }

        // A craft card for a kit module: L1 costs, how many you hold, and the Craft button.
        private VisualElement CraftCard(Norrerel.Shared.MainModuleDef def)
        {
            // Crafting always makes an L1 piece, so the cost and fee are taken for level 1.
            System.Collections.Generic.Dictionary<string, double> cost = Norrerel.Shared.Rules.MainMergeCost(def.Id, 1);
            Norrerel.Shared.MainMergeFee fee = Norrerel.Shared.Rules.MainMergeFeeFor(1);
            // The null checks come first so that CanAfford and CanPayFee are never reached with a
            // missing cost or wallet. Any one failure disables the Craft button.
            bool affordable = cost is not null && Norrerel.Shared.Rules.CanAfford(_view.Inventory, cost) && _view.Wallet is not null && Norrerel.Shared.Rules.CanPayFee(_view.Wallet, fee);
            int owned = Norrerel.Shared.Rules.MainPieceCount(_view.Inventory, def.Id);
            VisualElement card = UiBuild.Div("mk-card", "mk-card--gear", "merge-card", MainModuleText.Tone(def));
            card.Add(ModuleCardHead(def, Strings.Depot.Pieces.Owned(owned, 3)));
            card.Add(UiBuild.Text(MainModuleText.Headline(def, 1, false), "mk-gear__blurb"));
            card.Add(CostList(cost, fee));
            VisualElement foot = UiBuild.Div("mk-gear__foot");
            foot.Add(UiBuild.Text(Strings.Depot.Pieces.LevelPick(1), "mk-gear__level"));
            // Craft is requested by module Id, not Uid, because no piece exists yet.
            foot.Add(CardButton(new RowAction(affordable ? Strings.Depot.Pieces.Craft : Strings.Depot.Pieces.Short, affordable, () => Ask(new Norrerel.Shared.DepotActionMainCraft { Id = def.Id })), "is-price"));
            card.Add(foot);
            return card;
        }

        // The line a batch of spins puts over the wallet: pieces per portal, then prizes per tier.
        public static string BatchText(System.Collections.Generic.IReadOnlyList<Norrerel.Shared.PortalSpin> spins)
        {
            // Null or empty input yields an empty line rather than a batch header.
            if (spins is null || spins.Count == 0) return "";
            System.Collections.Generic.List<string> got = new System.Collections.Generic.List<string>();
            // Pieces are counted per portal in StarPortalDefs order. A spin whose Piece matches no
            // def is not listed, though it still counts in the total.
            foreach (var def in Norrerel.Shared.Rules.StarPortalDefs)
            {
                int n = spins.Count(s => s.Piece == def.Id);
                if (n > 0) got.Add(Strings.StarPortal.BatchPieces(def.Label, n));
            }
            // Only spins without a piece count as prizes, and their Count values are summed per
            // tier. Three prize spins of one tier with counts 1, 1 and 2 produce WonPrize(tier,
            // 4). Tiers missing from StarPortalPrizeTiers are dropped.
            foreach (double tier in Norrerel.Shared.Rules.StarPortalPrizeTiers)
            {
                double n = spins.Where(s => s.Piece is null && s.Tier == tier).Sum(s => s.Count);
                if (n > 0) got.Add(Strings.StarPortal.WonPrize(tier, n));
            }
            // The header uses spins.Count, meaning every spin in the batch and not only the ones
            // listed.
            return Strings.StarPortal.Batch(spins.Count, got);
        }

        public static string SpinText(Norrerel.Shared.PortalSpin spin)
        {
            if (spin is null) return "";
            // If the piece id is not a known portal, the raw id is shown in place of a label.
            if (spin.Piece is not null)
                return Strings.StarPortal.WonPiece(Norrerel.Shared.Rules.StarPortalById(spin.Piece)?.Label ?? spin.Piece);
            return Strings.StarPortal.WonPrize(spin.Tier, spin.Count);
        }

        // ---- Star Portal: the spin is the whole screen here, with the run below it and the portals under that ----
        private void RenderPortal()
        {
            DepotView v = _view;
            // A missing inventory becomes an empty one, so the portal and helper cards still
            // render.
            Norrerel.Shared.Inventory inv = v.Inventory ?? new Norrerel.Shared.Inventory();
            // The same floorLevel value drives the spin gate, its message and the tips. PortalCard
            // uses its own literal 15.
            int floorLevel = 15;
            double spinCost = 100;

            Notice(Strings.StarPortal.Note);

            // ---- The wheel: balance, the spin batches, and what you last won ----
            VisualElement hero = UiBuild.Div("sp-hero");

            VisualElement stage = UiBuild.Div("sp-hero__purse");
            stage.Add(UiBuild.Upper(Strings.StarPortal.BalanceLabel, "sp-hero__label"));
            stage.Add(UiBuild.Text(Strings.StarPortal.Balance(N(v.Wallet.Crystal)), "sp-hero__balance"));

            // canPay checks the cost of a single spin and only feeds the message below. Each batch
            // button checks its own total: with 250 crystal, a batch of 1 costs 100 and is
            // enabled, while a batch of 3 would cost 300 and stay disabled.
            bool canPay = v.Wallet.Crystal >= spinCost, eligible = v.Level >= floorLevel;
            VisualElement buttons = UiBuild.Div("sp-hero__spins");
            foreach (double press in Norrerel.Shared.Rules.StarPortalSpinBatches)
            {
                // The closure captures this batch size, and the screen is redrawn right after the
                // request is made.
                double n = press; Button b = UiBuild.Btn("", () => { Ask(new Norrerel.Shared.DepotActionPortalSpin { Count = n }); Render(); }, "sp-hero__spin", "sp-hero__spin--batch");
                UiText.Set(b, Strings.StarPortal.SpinTimes(StringsExtra.Js(n), N(spinCost * n)));
                b!.SetEnabled(eligible && v.Wallet.Crystal >= spinCost * n);
                buttons.Add(b);
            }
            stage.Add(buttons);
            // The level message takes priority over the crystal message. When neither applies, why
            // is null and no note appears, even if a larger batch is disabled.
            string why = !eligible ? Strings.StarPortal.SpinLevel(floorLevel) : (!canPay ? Strings.StarPortal.ShortOfCrystal(N(spinCost)) : null);
            if (why is not null) stage.Add(UiBuild.Text(why, "sp-hero__why"));
            // Switches to the market tab and sets the flag that asks it to scroll to crystal
            // before redrawing.
            Button toMarket = UiBuild.Btn("", () => { _tab = TabMarket; _scrollToCrystal = true; Render(); }, "sp-hero__market");
            UiText.Set(toMarket, Strings.StarPortal.BuyCrystal);
            stage.Add(toMarket);
            hero.Add(stage);

            VisualElement last = UiBuild.Div("sp-hero__last");
            last.Add(UiBuild.Upper(Strings.StarPortal.LastTitle, "sp-hero__label"));
            // Entry 0 is shown as the latest win. The log below shows at most the next five
            // entries, indices 1 through 5.
            System.Collections.Generic.List<Norrerel.Shared.PortalSpin> spins = v.Spins ?? new System.Collections.Generic.List<Norrerel.Shared.PortalSpin>();
            if (spins.Count == 0) last.Add(UiBuild.Text(Strings.StarPortal.LastNone, "sp-hero__none"));
            else
            {
                Norrerel.Shared.PortalSpin won = spins[0];
                // A non-empty batch summary replaces the single-spin line for entry 0.
                string summary = v.SpinBatch;
                if (!string.IsNullOrEmpty(summary)) last.Add(UiBuild.Text(summary, "sp-hero__won", "is-batch"));
                else last.Add(UiBuild.Text(SpinText(won), "sp-hero__won", won.Piece is null ? "is-prize" : "is-piece", won.Piece is null ? null : "is-" + won.Piece));
                if (spins.Count > 1)
                {
                    last.Add(UiBuild.Upper(Strings.StarPortal.LogTitle, "sp-hero__label", "sp-hero__label--log"));
                    VisualElement log = UiBuild.Div("sp-log");
                    foreach (Norrerel.Shared.PortalSpin s in spins.Skip(1).Take(5))
                        log.Add(UiBuild.Text(SpinText(s), "sp-log__chip", s.Piece is null ? "is-prize" : "is-piece"));
                    last.Add(log);
                }
            }
            // Each prize tier is paired with StarPortalPrizeMax at the same index, so that list
            // must be at least as long as the tiers. Tiers 4 and 5 with maxima a and b would read
            // "L4 ≤a, L5 ≤b".
            last.Add(UiBuild.Text(Strings.StarPortal.SpinNote(N(spinCost), string.Join(", ", Norrerel.Shared.Rules.StarPortalPrizeTiers.Select((tier, i) => "L" + StringsExtra.Js(tier) + " ≤" + N(Norrerel.Shared.Rules.StarPortalPrizeMax[i])))), "sp-hero__note"));
            hero.Add(last);
            _body.Add(hero);

            // The run box appears only while a run exists. With no run, both arming flags are
            // cleared so a stale confirm cannot show up on a later run.
            Norrerel.Shared.PortalRunView run = v.PortalRun;
            if (run is not null)
            {
                Norrerel.Shared.StarPortalDef live = Norrerel.Shared.Rules.StarPortalById(run.Kind);
                VisualElement box = UiBuild.Div("sp-run");
                box.Add(UiBuild.Text(live?.Label ?? run.Kind, "sp-run__name"));
                box.Add(UiBuild.Text(Strings.StarPortal.RunLine(run.Wave, run.Waves, run.Lives), "sp-run__line"));
                VisualElement actions = UiBuild.Div("sp-run__actions");
                bool won = run.Phase == "done";// the last wave is down - this is the collect button
                bool mid = (run.Phase == "pause" || run.Phase == "fight") && v.Alive;// a break only makes sense with a ship to lose
                // Checks run in order: a finished run shows only the collect button; then the
                // break confirm, but only while mid; then the normal pair unless leave is armed;
                // otherwise the leave confirm.
                if (won) actions.Add(CardButton(new RowAction(Strings.StarPortal.LeaveWon, true, () => PortalLeaveRequested?.Invoke()), "is-price"));
                else if (_breakArmed && mid)
                {
                    actions.Add(UiBuild.Text(Strings.StarPortal.BreakAsk, "sp-run__armed"));
                    // The flag is cleared before the event fires, so the next render shows the
                    // normal buttons again.
                    actions.Add(CardButton(new RowAction(Strings.StarPortal.BreakYes, true, () => { _breakArmed = false; PortalBreakRequested?.Invoke(); }), "is-price"));
                    actions.Add(CardButton(new RowAction(Strings.StarPortal.BreakNo, true, () => _breakArmed = false)));
                }
                else if (!_leaveArmed)
                {
                    // Arming break clears leave, so only one confirm shows at a time. Both buttons
                    // are disabled outside pause or fight, or without a living ship.
                    actions.Add(CardButton(new RowAction(Strings.StarPortal.Break, mid, () => { _breakArmed = true; _leaveArmed = false; })));
                    actions.Add(CardButton(new RowAction(Strings.StarPortal.Leave, mid, () => _leaveArmed = true), "sp-run__leave"));
                }
                else
                {
                    // The leave confirm shows the run's remaining lives.
                    actions.Add(UiBuild.Text(Strings.StarPortal.LeaveArmed(run.Lives), "sp-run__armed"));
                    actions.Add(CardButton(new RowAction(Strings.StarPortal.LeaveYes, true, () => { _leaveArmed = false; PortalLeaveRequested?.Invoke(); }), "sp-run__leave"));
                    actions.Add(CardButton(new RowAction(Strings.StarPortal.LeaveNo, true, () => _leaveArmed = false)));
                }
                box.Add(actions);
                _body.Add(box);
            }
            else _leaveArmed = _breakArmed = false;

            Section(Strings.StarPortal.PortalsTitle);
            VisualElement grid = UiBuild.Div("mk-grid", "sp-grid");
            // One card is drawn per portal def, and the helper card is always placed last in the
            // grid.
            foreach (Norrerel.Shared.StarPortalDef def in Norrerel.Shared.Rules.StarPortalDefs)
                grid.Add(PortalCard(def, inv, run));
            grid.Add(HelperCard(inv, v.Wallet.Crystal));
            _body.Add(grid);

            Section(Strings.StarPortal.TipsTitle);
            VisualElement tips = UiBuild.Div("sp-tips");
            foreach (string line in Strings.StarPortal.Tips(floorLevel, 3))
                tips.Add(UiBuild.Text("•  " + line, "sp-tips__line"));
            _body.Add(tips);
        }

        // The helper's card: the time left on the current rental and a plan picker; buying again extends it.
        private VisualElement HelperCard(Norrerel.Shared.Inventory inv, double crystal)
        {
            // Time is in Unix seconds to match HelperUntil. If HelperUntil is now plus 90000, the
            // label gets a TimeSpan of 1 day 1 hour.
            double now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool rented = Norrerel.Shared.Rules.HelperActive(inv, now);

            VisualElement card = UiBuild.Div("mk-card", "mk-card--gear", "sp-card", "sp-helper");
            if (rented) card.AddToClassList("is-ready");

            VisualElement head = UiBuild.Div("mk-gear__head");
            MarkIcon icon = new MarkIcon("ring"); icon.AddToClassList("mk-gear__icon"); icon.AddToClassList("sp-card__icon");
            head.Add(icon);
            VisualElement names = UiBuild.Div("mk-gear__names");
            // The remaining time is shown only while the rental is active; otherwise the no-helper
            // line is shown.
            names.Add(UiBuild.Text(rented ? Strings.StarPortal.HelperLeft(System.TimeSpan.FromSeconds(inv.HelperUntil - now)) : Strings.StarPortal.HelperNone, "mk-gear__short", rented ? "is-met" : null));
            names.Add(UiBuild.Text(Strings.StarPortal.HelperName, "mk-gear__name"));
            head.Add(names);
            card.Add(head);
            card.Add(UiBuild.Text(Strings.StarPortal.HelperBlurb(N(50)), "mk-gear__blurb", "sp-helper__blurb"));

            VisualElement plans = UiBuild.Div("sp-helper__plans");
            foreach (var p in Norrerel.Shared.Rules.HelperPlans)
            {
                // Days is copied into a local so each plan's button sends its own plan length.
                double days = p.Days;
                VisualElement cell = UiBuild.Div("sp-helper__plan");
                cell.Add(UiBuild.Text(Strings.StarPortal.HelperPlan(days), "sp-helper__days"));
                // Each plan button is enabled only when the crystal balance covers that plan's
                // price.
                cell.Add(CardButton(new RowAction(Strings.StarPortal.HelperPrice(N(p.Crystal)), crystal >= p.Crystal, () => Ask(new Norrerel.Shared.DepotActionHelperRent { Days = days })), "is-price"));
                plans.Add(cell);
            }
            card.Add(plans);
            // The extend hint appears only over an active rental.
            if (rented) card.Add(UiBuild.Text(Strings.StarPortal.HelperExtends, "sp-card__hint"));
            return card;
        }

        private VisualElement PortalCard(Norrerel.Shared.StarPortalDef def, Norrerel.Shared.Inventory inv, Norrerel.Shared.PortalRunView run)
        {
            DepotView v = _view;
            // have and need are doubles, and both the count and the sigil clamp have to need.
            double have = Norrerel.Shared.Rules.PortalPieces(inv, def.Id), need = def.Pieces;
            bool bagged = have >= need;
            Norrerel.Shared.PortalGate gate = Norrerel.Shared.Rules.PortalGateFor(inv, def.Id);
            // yours means the live run is this portal; mine means an opened gate exists for it.
            // Either one, or a full bag of pieces, marks the card ready.
            bool yours = run is not null && run.Kind == def.Id, mine = gate is not null;

            VisualElement card = UiBuild.Div("mk-card", "mk-card--gear", "sp-card", "is-" + def.Id);
            if (bagged || mine || yours) card.AddToClassList("is-ready");

            VisualElement head = UiBuild.Div("mk-gear__head");
            MarkIcon icon = new MarkIcon("ring"); icon.AddToClassList("mk-gear__icon"); icon.AddToClassList("sp-card__icon");
            head.Add(icon);
            VisualElement names = UiBuild.Div("mk-gear__names");
            names.Add(UiBuild.Text(Strings.StarPortal.Difficulty(def.Factor), "mk-gear__short"));
            names.Add(UiBuild.Text(def.Label, "mk-gear__name"));
            head.Add(names);
            head.Add(UiBuild.Text(Strings.StarPortal.MinLevel(15), "merge__badge", "sp-card__level"));
            card.Add(head);
            // The sigil fills in as pieces are bagged and lights up once the gate is open or the run is live.
            card.Add(new PortalSigil(def.Id, (int)def.Pieces, (int)System.Math.Min(have, def.Pieces), mine || yours));

            VisualElement bag = UiBuild.Div("sp-card__pieces");
            bag.Add(UiBuild.Upper(Strings.StarPortal.Pieces, "mk-card__stock-label"));
            // Excess pieces are not shown: holding 7 of 5 reads as 5 of 5.
            bag.Add(UiBuild.Text(Strings.StarPortal.PieceCount(System.Math.Min(have, need), need), "sp-card__count"));
            card.Add(bag);
            // A portal that needs no pieces shows a full bar. Otherwise the ratio is clamped, so 3
            // of 5 fills to 0.6.
            card.Add(UiBuild.Bar(need > 0 ? UnityEngine.Mathf.Clamp01((float)(have / need)) : 1f, "sp-card__bar", "sp-card__fill", null));

            card.Add(UiBuild.Text(Strings.StarPortal.Waves(def.Waves, Norrerel.Shared.Rules.PortalWaveCount(1)), "mk-gear__blurb", "sp-card__line"));
            card.Add(UiBuild.Text(Strings.StarPortal.Reward(N(def.RewardL4), N(def.RewardL5)), "sp-card__reward"));

            VisualElement foot = UiBuild.Div("mk-gear__foot");
            // The foot shows the first state that applies: the running run, then the open gate,
            // then the opener with its reason.
            if (yours)
            {
                foot.Add(UiBuild.Text(Strings.StarPortal.StateRunning, "mk-gear__level", "is-met"));
                foot.Add(UiBuild.Text(Strings.StarPortal.RunLine(run.Wave, run.Waves, run.Lives), "sp-card__hint"));
            }
            else if (mine)
            {
                foot.Add(UiBuild.Text(Strings.StarPortal.StateOpen, "mk-gear__level", "is-met"));
                string where = gate.Sector;
                // If the sector lookup throws, the raw sector id from the gate is kept.
                try { where = Norrerel.Shared.Rules.SectorById(gate.Sector).Label; } catch (Exception) { }
                foot.Add(UiBuild.Text(Strings.StarPortal.GateWhere(where, gate.X, gate.Z), "sp-card__hint"));
                // The parked line appears only once the gate has a wave recorded.
                if (gate.Wave > 0) foot.Add(UiBuild.Text(Strings.StarPortal.ParkedLine(gate.Wave, def.Waves, gate.Lives), "sp-card__hint"));
            }
            else
            {
                // A missing race falls back to "aitarion". The current sector goes through MapIdOf
                // before being compared with the home sector's Id.
                Norrerel.Shared.SectorConfig home = Norrerel.Shared.Rules.HomeSectorFor(v.Race ?? "aitarion");
                bool atHome = home.Id == Norrerel.Shared.Rules.MapIdOf(v.SectorId ?? "");
                // Only the first missing condition is shown: pieces, then level, then alive, then
                // home sector. With 3 of 5 pieces this reads PiecesShort(2).
                string gateWhy = !bagged ? Strings.StarPortal.PiecesShort(need - have) : v.Level < 15 ? Strings.StarPortal.NeedsLevel(15) : !v.Alive ? Strings.StarPortal.NeedsAlive : (atHome ? null : Strings.StarPortal.OpensAtHome(home.Label));
                // ok leaves out atHome, so the home-sector text is only a hint and the Open button
                // stays enabled away from home.
                bool ok = bagged && v.Level >= 15 && v.Alive;
                // "is-short" applies only when the pieces are bagged but level or alive still
                // blocks opening.
                foot.Add(UiBuild.Text(gateWhy ?? "", "sp-card__hint", bagged && !ok ? "is-short" : null));
                // The id is copied so the click handler sends this card's portal kind.
                string kind = def.Id;
                foot.Add(CardButton(new RowAction(Strings.StarPortal.Open, ok, () => Ask(new Norrerel.Shared.DepotActionPortalOpen { Kind = kind })), "is-price"));
            }
            card.Add(foot);
            return card;
        }
    }
}
