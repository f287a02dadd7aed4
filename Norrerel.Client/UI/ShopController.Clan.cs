/*
 * Builds the shop's clan pages and part of its daily-retention page from the current view state.
 * Clan screens are a detail pane for one clan card, a list of pending and open clans to apply to,
 * a form for founding a clan, and a management page for the pilot's own clan. Clan screens turn
 * button presses into requests passed to AskClan or Ask. The fields _clanNote, _clanName,
 * _clanTagText, _clanText, _clanDescribe and _clanConfirm hold typed text and pending
 * confirmations between renders, and the code reads them to decide which controls to draw.
 * Incoming boards are cached by kind, and a fingerprint string joins the values the retention
 * pages display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.UIElements;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    public sealed partial class ShopController
    {
        /// <summary>
        /// Returns a detail pane for one clan card, or a prompt to pick one when the card is null.
        /// The status branches are tested in a fixed order: own clan, member elsewhere, pending
        /// application, other race, full, and only then the application form. So a pilot who is
        /// already in a clan never sees Withdraw, even for a clan they have applied to.
        /// </summary>
        VisualElement ClanDetailPanel(ClanCard card)
        {
            var pane = UiBuild.Div("shop__detail", "clan__detail");
            if (card == null) { pane.Add(UiBuild.Text(Strings.Clan.PickOne, "clan__empty")); return pane; }
            pane.Add(UiBuild.Text("[" + card.Tag + "] " + card.Name, "shop__detail-title"));
            pane.Add(UiBuild.Text(RaceLabel(card.Race) + " · " + Strings.Clan.LeaderIs(card.Leader)
                                  + " · " + Strings.Clan.MemberCount(N(card.Members), N(card.Online)), "shop__role"));
            pane.Add(UiBuild.Upper(Strings.Clan.About, "skin__group"));
            pane.Add(UiBuild.Text(string.IsNullOrEmpty(card.Description) ? Strings.Clan.NoDescription : card.Description,
                                  "clan__description"));
            bool member = _clan.Member;
            // Mine is null-conditional, so a member with no Mine data compares null to the card id
            // and is not treated as being in this clan.
            bool mine = member && _clan.Mine?.Id == card.Id;
            bool applied = _clan.Applied.Contains(card.Id);
            bool sameRace = card.Race == _view.Race;
            if (mine) pane.Add(UiBuild.Text(Strings.Clan.YourClan, "shop__status"));
            else if (member) pane.Add(UiBuild.Text(Strings.Clan.AlreadyMember, "shop__status"));
            else if (applied)
            {
                pane.Add(UiBuild.Text(Strings.Clan.Waiting, "shop__status"));
                pane.Add(UiBuild.Btn(Strings.Clan.Withdraw, () => AskClan(new ClanAction { Do = "withdraw", Clan = card.Id }),
                                     "shop__detail-action", "vs-upper"));
            }
            else if (!sameRace) pane.Add(UiBuild.Text(Strings.Clan.OtherRace, "shop__status"));
            else if (card.Members >= Rules.ClanCapacity(card.Level)) pane.Add(UiBuild.Text(Strings.Clan.Full, "shop__status"));
            else
            {
                // The note field is capped at 120 characters and writes every change into
                // _clanNote, so the typed note survives re-renders of the pane.
                pane.Add(Field(_clanNote, Strings.Clan.NoteHint, 120, v => _clanNote = v, "clan__field"));
                var go = UiBuild.Btn(Strings.Clan.Apply, () =>
                {
                    AskClan(new ClanAction { Do = "apply", Clan = card.Id, Text = _clanNote });
                    // The note is cleared after the request is built, so the next application form
                    // starts empty.
                    _clanNote = "";
                }, "shop__detail-action", "vs-upper");
                go.AddToClassList("is-spend"); pane.Add(go);
            }
            return pane;
        }

        void RenderClanApply()
        {
            // Cards the pilot has applied to are listed regardless of race or size. The open list
            // leaves out applied, other-race and full clans, so each card lands in at most one of
            // the two lists.
            var mine = _clanList.Where(c => _clan.Applied.Contains(c.Id)).ToList();
            var open = _clanList.Where(c => !_clan.Applied.Contains(c.Id)
                                            && c.Race == _view.Race && c.Members < Rules.ClanCapacity(c.Level)).ToList();
            _body.Add(UiBuild.Upper(Strings.Clan.MyApplications, "skin__group"));
            if (mine.Count == 0) _body.Add(UiBuild.Text(Strings.Clan.NoApplications, "clan__empty"));
            foreach (var card in mine)
                Row("[" + card.Tag + "] " + card.Name, Strings.Clan.MemberCount(N(card.Members), N(card.Online)),
                    new[] { new RowAction(Strings.Clan.Withdraw, true,
                        () => AskClan(new ClanAction { Do = "withdraw", Clan = card.Id })) }, null);
            _body.Add(UiBuild.Upper(Strings.Clan.OpenClans, "skin__group"));
            if (open.Count == 0) _body.Add(UiBuild.Text(Strings.Clan.NoOpenClans, "clan__empty"));
            foreach (var card in open)
                Row("[" + card.Tag + "] " + card.Name,
                    Strings.Clan.LeaderIs(card.Leader) + " · " + Strings.Clan.MemberCount(N(card.Members), N(card.Online)),
                    new[]
                    {
                        new RowAction(Strings.Clan.Detail, true, () =>
                        {
                            // The detail page is opened with the list marked as the page to return
                            // to, and the chosen card is stored before its fresh detail is
                            // requested.
                            _clanPage = "list"; _clanDetail = card;
                            AskClan(new ClanAction { Do = PageDetail, Clan = card.Id });
                        }),
                        new RowAction(Strings.Clan.Apply, _clan.Applied.Count < 5,
                            () => AskClan(new ClanAction { Do = "apply", Clan = card.Id }))
                    }, null);
            Notice(Strings.Clan.ApplyNote);
        }

        /// <summary>
        /// Draws the clan-founding form. Creation needs pilot level 20 and at least
        /// Rules.ClanCreateCrystal crystal, and a missing wallet counts as zero crystal.
        /// </summary>
        void RenderClanCreate()
        {
            var v = _view;
            bool got = v.Level >= 20;
            bool wall = (v.Wallet?.Crystal ?? 0) >= Rules.ClanCreateCrystal;
            var form = UiBuild.Div("clan__form");
            form.Add(UiBuild.Text(Strings.Clan.CreateIntro(N(20), N(Rules.ClanCreateCrystal)), "clan__description"));
            form.Add(UiBuild.Upper(Strings.Clan.NameLabel, "skin__group"));
            form.Add(Field(_clanName, Strings.Clan.NameHint, 24, v2 => _clanName = v2, "clan__field"));
            form.Add(UiBuild.Upper(Strings.Clan.TagLabel, "skin__group"));
            // The tag field is capped at four characters. The name field allows 24 and the
            // description 300.
            form.Add(Field(_clanTagText, Strings.Clan.TagHint, 4, v2 => _clanTagText = v2, "clan__field", "clan__field--tag"));
            form.Add(UiBuild.Upper(Strings.Clan.About, "skin__group"));
            form.Add(Field(_clanText, Strings.Clan.DescriptionHint, 300, v2 => _clanText = v2,
                           "clan__field", "clan__field--area"));
            // The level check comes first, so only one reason is shown. For example, a level-25
            // pilot holding 300 crystal against a 500 cost sees a shortfall of 200.
            string why = !got ? Strings.Clan.NeedLevel(N(20), N(v.Level))
                       : !wall ? Strings.Clan.NeedCrystal(N(Rules.ClanCreateCrystal - (v.Wallet?.Crystal ?? 0))) : null;
            if (why != null) form.Add(UiBuild.Text(why, "shop__status"));
            var go = UiBuild.Btn(Strings.Clan.CreateFor(N(Rules.ClanCreateCrystal)), () =>
            {
                // The name and then the tag go through the Rules cleaners, where null means the
                // text is rejected. The first failure shows a refusal notice and stops before the
                // found request is sent.
                if (Rules.CleanClanName(_clanName) == null) { Notice(Strings.Clan.Refusal("clan-bad-name")); return; }
                if (Rules.CleanClanTag(_clanTagText) == null) { Notice(Strings.Clan.Refusal("clan-bad-tag")); return; }
                Ask(new DepotActionClanFound { Name = _clanName, Tag = _clanTagText, Text = _clanText });
            }, "shop__detail-action", "vs-upper");
            // The button is disabled while any reason is shown, and it only gets the spend styling
            // when it is usable.
            go.SetEnabled(why == null);
            if (why == null) go.AddToClassList("is-spend");
            form.Add(go);
            _body.Add(form);
            Notice(Strings.Clan.CreateNote);
        }

        /// <summary>
        /// Draws the own-clan page: header, level progress, coffers, donations, applications,
        /// members, description and the leave or disband footer. Manage rights come from Rules, and
        /// leader status is an exact match on the role "leader".
        /// </summary>
        void RenderClanMine(ClanView mine)
        {
            bool manage = Rules.ClanMayManage(mine.Role);
            bool leader = mine.Role == "leader";
            int online = mine.Members.Count(m => m.Online);
            var head = UiBuild.Div("clan__head");
            head.Add(UiBuild.Text("[" + mine.Tag + "] " + mine.Name, "shop__detail-title"));
            head.Add(UiBuild.Text(RaceLabel(mine.Race) + " · " + Strings.Clan.MemberCount(N(mine.Members.Count), N(online))
                                  + " · " + Strings.Clan.RoleName(mine.Role), "shop__role"));
            _body.Add(head);
            _body.Add(UiBuild.Upper(Strings.Clan.Growth, "skin__group"));
            // Level 10 is treated as the top level and shows a full bar.
            bool maxed = mine.Level >= 10;
            _body.Add(UiBuild.Text(maxed ? Strings.Clan.LevelMax(N(mine.Level))
                                          : Strings.Clan.LevelLine(N(mine.Level), N(mine.Xp - mine.LevelXp), N(mine.NextXp - mine.LevelXp)),
                                   "clan__description"));
            var track = UiBuild.Div("clan__track");
            var fill = UiBuild.Div("clan__fill");
            // Progress is XP gained within the current level divided by the XP span of that level,
            // clamped to 0–1, and the divisor is at least 1 so an empty span cannot divide by
            // zero. For example, Xp 1500, LevelXp 1000 and NextXp 2000 give 500/1000, which fills
            // 50%.
            float part = maxed ? 1f : (float)Math.Max(0d, Math.Min(1d, (mine.Xp - mine.LevelXp) / Math.Max(1d, mine.NextXp - mine.LevelXp)));
            fill.style.width = UnityEngine.UIElements.Length.Percent(part * 100f);
            track.Add(fill); _body.Add(track);
            _body.Add(UiBuild.Text(Strings.Clan.Room(N(mine.Members.Count), N(mine.Capacity)), "clan__description"));
            _body.Add(UiBuild.Text(Strings.Clan.Coffers(N(mine.Stars), N(mine.Crystal)), "clan__description"));
            _body.Add(UiBuild.Text(Strings.Clan.War(N(mine.WarScore)), "clan__description"));
            var donate = UiBuild.Div("clan__search");
            // A missing wallet counts as a zero balance, so every donate button is then disabled.
            double wallet = _view.Wallet?.Stars ?? 0, crystal = _view.Wallet?.Crystal ?? 0;
            // Each iteration's lambda captures its own amount, so every button sends the value
            // printed on it. A button is disabled while the pilot holds less than that amount.
            foreach (var amount in new[] { 10000.0, 100000.0 })
            {
                var go = UiBuild.Btn(Strings.Clan.DonateStars(N(amount)),
                    () => Ask(new DepotActionClanDonate { Stars = amount }), "clan__button");
                go.SetEnabled(wallet >= amount); donate.Add(go);
            }
            foreach (var amount in new[] { 100.0, 1000.0 })
            {
                var go = UiBuild.Btn(Strings.Clan.DonateCrystal(N(amount)),
                    () => Ask(new DepotActionClanDonate { Crystal = amount }), "clan__button");
                go.SetEnabled(crystal >= amount); donate.Add(go);
            }
            _body.Add(UiBuild.Upper(Strings.Clan.Donate, "skin__group"));
            _body.Add(donate);
            _body.Add(UiBuild.Text(Strings.Clan.GrowthNote, "clan__empty"));
            // Applications appear only to pilots with manage rights and only when at least one is
            // pending.
            if (manage && mine.Applications != null && mine.Applications.Count > 0)
            {
                _body.Add(UiBuild.Upper(Strings.Clan.Applications(N(mine.Applications.Count)), "skin__group"));
                // Accept is enabled only while the clan has room below its capacity, and Reject is
                // always available. The second line shows the applicant's note in quotes, or their
                // online state when they left no note.
                foreach (var app in mine.Applications)
                    Row(app.Name + " · " + Strings.Clan.LevelShort(N(app.Level)),
                        string.IsNullOrEmpty(app.Text) ? (app.Online ? Strings.Clan.Online : Strings.Clan.Offline) : "“" + app.Text + "”",
                        new[]
                        {
                            new RowAction(Strings.Clan.Accept, mine.Members.Count < mine.Capacity,
                                () => AskClan(new ClanAction { Do = "accept", Pilot = app.PilotId })),
                            new RowAction(Strings.Clan.Reject, true,
                                () => AskClan(new ClanAction { Do = "reject", Pilot = app.PilotId }))
                        }, "warn");
            }
            _body.Add(UiBuild.Upper(Strings.Clan.Members, "skin__group"));
            // The viewer is found by matching member names against the pilot's name. If nobody
            // matches, selfId is null and no row is marked as the viewer. If two members share a
            // name, the first one wins.
            var selfId = mine.Members.FirstOrDefault(m => m.Name == _view.PilotName)?.PilotId;
            foreach (var member in mine.Members)
            {
                bool itsSelf = member.PilotId == selfId;
                string secondary = (member.Online ? Strings.Clan.Online : Strings.Clan.Offline)
                                   + (member.Online && !string.IsNullOrEmpty(member.Sector) ? " · " + SectorName(member.Sector) : "");
                var acts = new List<RowAction>();
                // Kicking requires the viewer's role rank to be strictly higher than the member's,
                // so equal ranks cannot kick each other.
                bool outranked = Rules.ClanRoleRank(mine.Role) > Rules.ClanRoleRank(member.Role);
                // _clanConfirm holds one pending confirmation as "kick:<id>", "lead:<id>", "leave"
                // or "disband". A first click stores the key and the next render shows confirm and
                // cancel buttons in its place. Because there is a single field, starting another
                // confirmation replaces the earlier one.
                if (!itsSelf && _clanConfirm == "kick:" + member.PilotId)
                {
                    acts.Add(new RowAction(Strings.Clan.ConfirmKick, true, () => { _clanConfirm = null; AskClan(new ClanAction { Do = "kick", Pilot = member.PilotId }); }));
                    acts.Add(new RowAction(Strings.Clan.Cancel, true, () => _clanConfirm = null));
                }
                else if (!itsSelf && _clanConfirm == "lead:" + member.PilotId)
                {
                    acts.Add(new RowAction(Strings.Clan.ConfirmLead, true, () => { _clanConfirm = null; AskClan(new ClanAction { Do = "lead", Pilot = member.PilotId }); }));
                    acts.Add(new RowAction(Strings.Clan.Cancel, true, () => _clanConfirm = null));
                }
                else if (!itsSelf)
                {
                    // Only the leader can promote members, demote officers or hand over
                    // leadership. Handing over leadership goes through the "lead:" confirmation
                    // step rather than acting at once.
                    if (leader && member.Role == "member") acts.Add(new RowAction(Strings.Clan.Promote, true, () => AskClan(new ClanAction { Do = "promote", Pilot = member.PilotId })));
                    if (leader && member.Role == "officer") acts.Add(new RowAction(Strings.Clan.Demote, true, () => AskClan(new ClanAction { Do = "demote", Pilot = member.PilotId })));
                    if (leader) acts.Add(new RowAction(Strings.Clan.Lead, true, () => _clanConfirm = "lead:" + member.PilotId));
                    if (manage && outranked) acts.Add(new RowAction(Strings.Clan.Kick, true, () => _clanConfirm = "kick:" + member.PilotId));
                }
                Row(member.Name + (itsSelf ? " " + Strings.Clan.You : "") + " · " + Strings.Clan.LevelShort(N(member.Level))
                    + " · " + Strings.Clan.RoleName(member.Role), secondary, acts,
                    member.Online ? "online" : "offline");
            }
            _body.Add(UiBuild.Upper(Strings.Clan.About, "skin__group"));
            // A non-null _clanDescribe means edit mode. Edit seeds it with the current
            // description, or empty text when there is none. Save sends it and Cancel discards it,
            // and both clear it and re-render.
            if (manage && _clanDescribe != null)
            {
                _body.Add(Field(_clanDescribe, Strings.Clan.DescriptionHint, 300, v => _clanDescribe = v, "clan__field", "clan__field--area"));
                var save = UiBuild.Div("clan__search");
                save.Add(UiBuild.Btn(Strings.Clan.Save, () => { AskClan(new ClanAction { Do = "describe", Text = _clanDescribe }); _clanDescribe = null; Render(); }, "clan__button"));
                save.Add(UiBuild.Btn(Strings.Clan.Cancel, () => { _clanDescribe = null; Render(); }, "clan__button"));
                _body.Add(save);
            }
            else
            {
                _body.Add(UiBuild.Text(string.IsNullOrEmpty(mine.Description) ? Strings.Clan.NoDescription : mine.Description, "clan__description"));
                if (manage) _body.Add(UiBuild.Btn(Strings.Clan.Edit, () => { _clanDescribe = mine.Description ?? ""; Render(); }, "clan__button"));
            }
            var foot = UiBuild.Div("clan__search", "clan__foot");
            if (_clanConfirm == "leave")
            {
                foot.Add(UiBuild.Btn(Strings.Clan.ConfirmLeave, () => { _clanConfirm = null; AskClan(new ClanAction { Do = "leave" }); }, "clan__button", "is-danger"));
                foot.Add(UiBuild.Btn(Strings.Clan.Cancel, () => { _clanConfirm = null; Render(); }, "clan__button"));
            }
            else if (_clanConfirm == "disband")
            {
                foot.Add(UiBuild.Btn(Strings.Clan.ConfirmDisband, () => { _clanConfirm = null; AskClan(new ClanAction { Do = "disband" }); }, "clan__button", "is-danger"));
                foot.Add(UiBuild.Btn(Strings.Clan.Cancel, () => { _clanConfirm = null; Render(); }, "clan__button"));
            }
            else
            {
                var leave = UiBuild.Btn(Strings.Clan.Leave, () => { _clanConfirm = "leave"; Render(); }, "clan__button", "is-danger");
                // A leader can leave only as the last member. Otherwise the button is disabled and
                // only disbanding is left.
                leave.SetEnabled(!leader || mine.Members.Count == 1);
                foot.Add(leave);
                if (leader) foot.Add(UiBuild.Btn(Strings.Clan.Disband, () => { _clanConfirm = "disband"; Render(); }, "clan__button", "is-danger"));
            }
            _body.Add(foot);
            // The leader-specific note is shown only while the leader has others in the clan,
            // which is the case where Leave is disabled.
            Notice(leader && mine.Members.Count > 1 ? Strings.Clan.LeaderNote : Strings.Clan.MineNote);
        }

        /// <summary>
        /// True while a text field holds the focus.
        /// </summary>
        bool Typing()
        {
            // The focus controller is reached through the panel, so a body that is not attached to
            // a panel yields null and counts as not typing. The ancestor check also catches focus
            // on the inner input element nested inside a TextField.
            var focused = _body?.panel?.focusController?.focusedElement as VisualElement;
            return focused != null && (focused is TextField || focused.GetFirstAncestorOfType<TextField>() != null);
        }

        UnityEngine.UIElements.TextField Field(string value, string hint, int max, System.Action<string> changed, params string[] classes)
        {
            // A null starting value becomes empty text. With isDelayed off, the change callback
            // fires on each edit instead of only when editing ends, which keeps the backing field
            // current before any button reads it.
            var f = new UnityEngine.UIElements.TextField { value = value ?? "", maxLength = max, isDelayed = false };
            foreach (var name in classes) f.AddToClassList(name);
            f.textEdition.placeholder = hint; f.textEdition.hidePlaceholderOnFocus = true;
            // Only fields carrying the area class become multiline with an automatic vertical
            // scroller.
            if (classes.Contains("clan__field--area")) { f.multiline = true; f.verticalScrollerVisibility = UnityEngine.UIElements.ScrollerVisibility.Auto; }
            f.RegisterValueChangedCallback(e => changed(e.newValue));
            return f;
        }

        /// <summary>
        /// A null race is looked up as empty text, and a race missing from the table is shown as
        /// its raw id.
        /// </summary>
        static string RaceLabel(string race) => Strings.Races.TryGetValue(race ?? "", out var n) ? n.Label : race ?? "";
        /// <summary>
        /// An unknown sector id falls back to the id itself.
        /// </summary>
        static string SectorName(string id) => Rules.Sectors.FirstOrDefault(s => s.Id == id)?.Label ?? id;

        public event Action<string> BoardRequested;

        /// <summary>
        /// Current UTC time in whole Unix seconds, returned as a double for the Rules day and
        /// reward calculations.
        /// </summary>
        static double Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>Takes a board off the wire.</summary>
        public void SetBoard(BoardMessage board)
        {
            // Null messages are ignored. Boards are stored by Kind, so a newer board replaces the
            // earlier one of the same kind. The shop refreshes only while it is open on the
            // profile tab's ranking page.
            if (board == null) return;
            _boards[board.Kind] = board;
            if (_open && _tab == ShopController.TabProfile && _profilePage == "ranking") Refresh();
        }

        /// <summary>Everything the retention pages read, joined into one key.</summary>
        string RetentionFingerprint()
        {
            // A missing inventory is replaced by an empty one so the string can still be built.
            // Changes to the mission page, the selected board kind, daily streak data, task
            // counts, finished tasks, achievements, title or the current day give a different
            // string. For the board, only its row count and first row's name are included, so
            // changes further down the board leave the string unchanged.
            var inv = _view.Inventory ?? new Inventory();
            var parts = new StringBuilder();
            parts.Append(_missionPage).Append('|').Append(_boardKind).Append('|')
                 .Append(inv.DailyDay).Append(':').Append(inv.DailyStreak).Append(':').Append(inv.DailyBest).Append('|')
                 .Append(string.Join(",", inv.TaskCounts.Select(kv => string.Format("{0}={1}", kv.Key, kv.Value))))
                 .Append('|').Append(string.Join(",", inv.TaskDone)).Append('|').Append(string.Join(",", inv.Achieved))
                 .Append('|').Append(inv.Title).Append('|').Append(Rules.DayOf(Now()));
            if (_boards.TryGetValue(_boardKind, out var board))
                parts.Append('|').Append(board.Rows.Count).Append(board.Rows.FirstOrDefault()?.Name);
            return parts.ToString();
        }

        void RenderDaily()
        {
            // Draws the daily login strip, the claim button and the daily and weekly task lists.
            // The step is the one-based day of the next claim, and it is shown as the current
            // day's reward even after that reward has been taken.
            var inv = _view.Inventory ?? new Inventory();
            double now = Now();
            bool ready = Rules.DailyReady(inv, now);
            int step = Rules.DailyNextStep(inv, now);
            Section(Strings.Retention.DailyTitle, ready ? Strings.Retention.DailyReady(step) : Strings.Retention.DailyTaken(step));
            var strip = UiBuild.Div("daily__strip");
            for (int d = 0; d < Rules.DailyRewards.Count; d++)
            {
                int day = d + 1;
                var cell = UiBuild.Div("daily__day");
                // Days before the step are marked taken. When no claim is ready, the step's own
                // day is marked taken too. For example, at step 3: when ready, days 1–2 are taken
                // and day 3 is today; when not ready, days 1–3 are all taken.
                if (day < step || (!ready && day == step)) cell.AddToClassList("is-taken");
                if (ready && day == step) cell.AddToClassList("is-today");
                cell.Add(UiBuild.Upper(Strings.Retention.Day(day), "daily__label"));
                cell.Add(UiBuild.Text(Rules.RewardText(Rules.DailyRewards[d]), "daily__reward"));
                strip.Add(cell);
            }
            _body.Add(strip);
            // The same button claims when ready and otherwise shows a disabled come-back label.
            var go = CardButton(new RowAction(ready ? Strings.Retention.Claim : Strings.Retention.ComeBack, ready,
                                              () => Ask(new DepotActionDailyClaim())), "is-price", "daily__claim");
            _body.Add(go);
            // The boolean separates the weekly task list from the daily one, and both lists are
            // computed for the same moment as the strip.
            TaskList(Strings.Retention.DailyTasks, Rules.DailyTasks(now), false, inv, now);
            TaskList(Strings.Retention.WeeklyTasks, Rules.WeeklyTasks(now), true, inv, now);
            Notice(Strings.Retention.DailyNote);
        }
    }
}
