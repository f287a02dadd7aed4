using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.Core;
using Norrerel.Shared;
using static Norrerel.Client.Core.Loc;
using static Norrerel.Client.UI.UiBuild;

namespace Norrerel.Client.UI
{
/// <summary>
/// The depot screens — profile, market, trade, clan, settings and more. Stock, wallet
/// and loadout come from the server; this only asks for things and shows the reply.
/// </summary>
public sealed partial class ShopController
{
    private void TaskList(string title, List<TaskDef> tasks, bool weekly, Inventory inv, double now)
    {
        Section(title, weekly ? Strings.Retention.WeekResets : Strings.Retention.DayResets);
        foreach (var t in tasks)
        {
            // Progress is clamped to Target, so the row never reads beyond it, such as 7 / 5.
            var progress = Math.Min(t.Target, Rules.TaskProgress(inv, t, weekly, now));
            bool done = progress >= t.Target;
            bool taken = Rules.TaskClaimed(inv, t, weekly, now);
            // A claimed task shows a disabled Taken. Otherwise Claim is enabled once progress
            // reaches Target.
            var act = taken
                ? new RowAction(Strings.Retention.Taken, false, null)
                : new RowAction(Strings.Retention.Claim, done,
                    () => Ask(new DepotActionTaskClaim { Id = t.Id }));
            Row(t.Label + "  (" + N(progress) + " / " + N(t.Target) + ")",
                Rules.RewardText(t.Reward), new[] { act }, taken ? "owned" : done ? "warn" : null);
        }
    }

    private void RenderTitles()
    {
        var inv = _view.Inventory ?? new Inventory();
        var owned = Rules.TitlesOwned(inv);
        var worn = Rules.WornTitle(inv);
        // The section note appears only when no title is owned.
        Section(Strings.Retention.TitlesTitle, owned.Count == 0 ? Strings.Retention.NoTitles : null);
        if (owned.Count > 0)
        {
            // Not wearing one, then each earned title to wear.
            Row(Strings.Retention.NoTitle, "",
                new[] { new RowAction(worn == null ? Strings.Retention.Worn : Strings.Retention.Wear, worn != null,
                    () => Ask(new DepotActionTitleSet { Title = "" })) }, null);
            // Titles match the worn one by name. The worn title's button is disabled and its row
            // marked owned.
            foreach (var name in owned)
            {
                Row(name, "",
                    new[] { new RowAction(worn == name ? Strings.Retention.Worn : Strings.Retention.Wear, worn != name,
                        () => Ask(new DepotActionTitleSet { Title = name })) }, worn == name ? "owned" : null);
            }
        }

        // Achievements run continually.
        Section(Strings.Retention.AchievementsTitle, null);
        foreach (var d in Rules.Achievements)
        {
            // Clamped like task progress, so the fraction stops at Target.
            var progress = Math.Min(d.Target, Rules.AchievementStat(d.Stat, inv, _view.Ledger, _view.Level));
            bool taken = inv.Achieved.Contains(d.Id);
            bool done = progress >= d.Target;
            // The title reward is appended only when the achievement grants a title.
            var extra = Rules.RewardText(d.Reward) + (d.Title != null ? " · " + Strings.Retention.TitleReward(d.Title) : "");
            var act = taken
                ? new RowAction(Strings.Retention.Taken, false, null)
                : new RowAction(Strings.Retention.Claim, done,
                    () => Ask(new DepotActionAchievementClaim { Id = d.Id }));
            Row(d.Label + " — " + d.Description + "  (" + N(progress) + " / " + N(d.Target) + ")",
                extra, new[] { act }, taken ? "owned" : done ? "warn" : null);
        }
        Notice(Strings.Retention.TitlesNote);
    }

    private void RenderBoards()
    {
        // A leader board per kind; the rows and your own place come from the server.
        var boardTabs = Div("clan__search");
        foreach (var kind in BoardKinds)
        {
            // A tab press forces a fresh board, bypassing the 20 second wait.
            var tab = Btn(Strings.Retention.BoardName(kind), () => { _boardKind = kind;
                AskBoard(kind, true);
                Render(); }, "clan__button");
            UiText.Toggle(tab, "is-active", kind == _boardKind);
            boardTabs.Add(tab);
        }
        _body.Add(boardTabs);
        // Every render asks again, and AskBoard throttles it.
        AskBoard(_boardKind, false);

        // Until the first reply for this kind arrives, only the loading line shows.
        if (!_boards.TryGetValue(_boardKind, out var board))
        {
            _body.Add(Text(Strings.Retention.Loading, "clan__empty"));
            return;
        }
        // Clan and war boards always bracket the tag. Other boards bracket it only when the player
        // has one.
        bool clans = _boardKind == "clans" || _boardKind == "war";
        if (board.Rows.Count == 0) _body.Add(Text(Strings.Retention.BoardEmpty, "clan__empty"));
        foreach (var r in board.Rows)
        {
            var name = clans ? "[" + r.Clan + "] " + r.Name
                : string.IsNullOrEmpty(r.Clan) ? r.Name : "[" + r.Clan + "] " + r.Name;
            // Your row is found by name. Any row with the same name as board.Mine is highlighted.
            bool you = board.Mine != null && board.Mine.Name == r.Name;
            Row(N(r.Place) + ".  " + name, Strings.Retention.BoardValue(_boardKind, r.Value, r.Extra ?? 0),
                Array.Empty<RowAction>(), you ? "online" : null);
        }
        Notice(board.Mine != null
            ? Strings.Retention.YourPlace(N(board.Mine.Place))
            : Strings.Retention.BoardNote);
    }
    private void AskBoard(string kind, bool force)
    {
        // Unless forced, a board is asked for at most once every 20 seconds.
        var now = Time.realtimeSinceStartup;
        // The wait is per kind, on unscaled time. Asked at 10 s, a render at 25 s does nothing and
        // one at 31 s asks again.
        if (!force && _boardAskedAt.TryGetValue(kind, out var last) && now - last < 20f) return;
        // A forced ask also restarts the 20 seconds.
        _boardAskedAt[kind] = now;
        BoardRequested?.Invoke(kind);
    }

    /// <summary>Cosmetics — the skins for the hull you fly: pick a costume and a colour,
    /// then buy it with crystal or wear it. What you cannot afford is shown too.</summary>
    private void RenderSkins()
    {
        var view = _view;
        var inv = view.Inventory ?? new Inventory();
        // Without a known loadout ship, the view's own ship class is used.
        var flown = Rules.FindShip(view.Loadout?.ShipId)?.ShipClass ?? view.ShipClass;

        // The page opens on the hull you fly, in what it wears.
        var shipPick = Rules.SkinShipById(Rules.WornSkin(inv, flown).Split('.')[0]) ?? Rules.SkinShipById(flown + "-1")
            ?? Rules.SkinShips[0];
        // On a hull change, design and colour picks are cleared so they do not carry over from
        // another hull.
        if (_skinShip != shipPick.Id) { _skinShip = shipPick.Id; _skinDesign = null; _skinPalette = null; }
        var worn = Rules.WornSkin(inv, shipPick.ShipClass);
        Rules.ResolveSkin(worn, out var wornShip, out var wornDesign, out var wornPalette);
        // Where browsing has not reached yet, what the hull is shown in is what you wear.
        var designPick = shipPick.Designs.FirstOrDefault(d => d.Id == _skinDesign)
            ?? (wornShip == shipPick ? wornDesign : shipPick.Designs[0]);
        // The worn colour is the default only when both hull and design match what is worn.
        // Otherwise the first palette is used. Designs and Palettes must not be empty.
        var palettePick = designPick.Palettes.FirstOrDefault(p => p.Id == _skinPalette)
            ?? ((wornShip == shipPick && wornDesign == designPick) ? wornPalette
                : designPick.Palettes[0]);
        var pickKey = Rules.SkinKey(shipPick.Id, designPick.Id, palettePick.Id);

        var split = Div("shop__split");
        var detail = SkinDetail(inv, view.Wallet?.Crystal ?? 0, shipPick, designPick, palettePick, pickKey, worn);
        detail.style.borderLeftWidth = 0f;
        split.Add(detail);
        _body.Add(split);
        Notice(Strings.Skins.Note);
    }

    private static int ShipNumber(string id)
    {
        var i = id.LastIndexOf('-');
        // "x-3" gives 3. An id with no dash or no number after the last dash gives int.MaxValue.
        return i < 0 || !int.TryParse(id.Substring(i + 1), out var n) ? int.MaxValue : n;
    }

    /// <summary>The costumes you can wear on one ship, then its colours — two groups, one
    /// window, and the hull itself shown above them.</summary>
    private VisualElement SkinDetail(Inventory inv, double crystal, SkinShip ship, SkinDesign design,
        SkinPalette colour, string key, string worn)
    {
        var box = Div("shop__detail");
        var hull = Rules.HullsForRace(_view.Race).FirstOrDefault(s => s.ShipClass == ship.ShipClass);
        // The turntable gets the key only when ship and design are ready. Otherwise it shows the
        // hull's own look.
        var pic = hull != null ? SkinStand(hull, ship.Ready && design.Ready ? key : null)
            : Inert("shop__pic", "shop__pic--hero");
        box.Add(pic);
        box.Add(Text(ship.Label, "shop__detail-title"));
        box.Add(Text(ClassLabel(ship.ShipClass) + " — " + Strings.Skins.SameHull, "shop__role"));

        box.Add(Upper(Strings.Skins.Designs, "skin__group"));
        var designs = Div("skin__chips");
        foreach (var d0 in ship.Designs)
        {
            bool owns = Rules.OwnsSkinDesign(inv, ship, d0);
            // An owned costume shows just its label. A costume that is not ready says Soon, even
            // if owned.
            var word = !d0.Ready || !ship.Ready ? Strings.Skins.Soon
                : owns ? "" : Strings.Skins.Price(N(d0.Price));
            var c = Btn("", () => { _skinShip = ship.Id; _skinDesign = d0.Id; _skinPalette = null; Render(); }, "skin__chip");
            UiText.Set(c, string.IsNullOrEmpty(word) ? d0.Label : d0.Label + " · " + word);
            UiText.Toggle(c, "is-active", d0 == design); UiText.Toggle(c, "is-locked", !owns || !d0.Ready);
            designs.Add(c);
        }
        box.Add(designs);
        box.Add(Upper(Strings.Skins.Colours, "skin__group"));
        var chips = Div("skin__swatches");
        foreach (var p0 in design.Palettes)
        {
            bool owns = Rules.OwnsSkinPalette(inv, ship, design, p0);
            var c = new Button(() => { _skinShip = ship.Id; _skinDesign = design.Id; _skinPalette = p0.Id; Render(); });
            c.AddToClassList("skin__swatch");
            // A swatch string that does not parse leaves the default background.
            if (ColorUtility.TryParseHtmlString(p0.Swatch, out var tint)) c.style.backgroundColor = tint;
            UiText.Toggle(c, "is-active", p0 == colour); UiText.Toggle(c, "is-locked", !owns); UiText.Toggle(c, "is-soon", !p0.Ready);
            var tip = !p0.Ready ? p0.Label + " — " + Strings.Skins.Soon
                : owns ? p0.Label : p0.Label + " — " + Strings.Skins.Price(N(p0.Price));
            _tooltip.Attach(c, () => tip);
            chips.Add(c);
        }
        box.Add(chips);
        box.Add(Text(colour.Label ?? "", "shop__perks"));

        var status = Text("", "shop__status");
        var act = Btn("", null, "shop__detail-action", "vs-upper");
        bool buyable = ship.Ready && design.Ready && colour.Ready;
        bool ownsPiece = Rules.OwnsSkinDesign(inv, ship, design), ownsCost = Rules.OwnsSkinPalette(inv, ship, design, colour);
        // The checks run in order: not ready, already worn, colour owned, then buy. Only one state
        // applies.
        if (!buyable)
        {
            status.text = Strings.Skins.StatusSoon;
            UiText.Set(act, Strings.Skins.Soon); act.SetEnabled(false);
        }
        else if (key == worn)
        {
            status.text = Strings.Skins.StatusWorn;
            UiText.Set(act, Strings.Skins.Worn); act.SetEnabled(false);
        }
        else if (ownsCost)
        {
            status.text = Strings.Skins.StatusOwned;
            UiText.Set(act, Strings.Skins.Wear);
            act.clicked += () => { Ask(new DepotActionSkinWear { Key = key }); Render(); };
        }
        else
        {
            // What you still need is the thing you do not own: the colour if the costume
            // is yours, otherwise the costume.
            var buyKey = ownsPiece ? key : ship.Id + "." + design.Id;
            var cost = ownsPiece ? colour.Price : design.Price;
            bool afford = crystal >= cost;
            status.text = ownsPiece ? Strings.Skins.StatusColour(N(cost))
                : Strings.Skins.StatusCostume(N(cost));
            // When it cannot be afforded, say how far short you are.
            if (!afford) status.text += " " + Strings.Skins.Short(N(cost - crystal));
            UiText.Set(act, Strings.Skins.Buy(N(cost))); act.SetEnabled(afford);
            // The click handler is attached only when affordable. The disabled button still shows
            // the price.
            if (afford)
            {
                act.AddToClassList("is-spend");
                act.clicked += () => { Ask(new DepotActionSkinBuy { Key = buyKey }); Render(); };
            }
        }
        box.Add(status); box.Add(act);
        box.Add(Text(Strings.Skins.Wallet(N(crystal)), "shop__perks"));
        return box;
    }

    /// <summary>A hull turning in the given appearance, or in its own without a key;
    /// a still picture when no turntable can be had.</summary>
    private VisualElement SkinStand(ShipConfig hull, string key)
    {
        // The turntable runs while the screen is open and the picture is on a panel.
        var frame = Inert("shop__pic", "shop__pic--hero");
        // Ignoring picks keeps the image from taking pointer events meant for the frame.
        var spin = new Image { scaleMode = ScaleMode.ScaleToFit, pickingMode = PickingMode.Ignore };
        spin.AddToClassList("shop__pic-image");
        // The turntable keeps running only while the screen is open and the image is attached to a
        // panel.
        var tex = _thumbs?.Spin(hull, () => _open && spin.panel != null, key);
        // With no turntable texture, a still hull picture is returned instead.
        if (tex == null) return HullPic(hull, "shop__pic--hero");
        spin.image = tex;
        // Repaint each frame the turntable is on show — which is exactly its lifetime.
        spin.schedule.Execute(spin.MarkDirtyRepaint).Every(16);
        frame.AddToClassList("is-live");
        frame.Add(spin);
        return frame;
    }

    public event Action<DepotCommand> DepotRequested;
    public event Action<bool> OpenChanged;
    public event Action HelpRequested;
    public event Action PortalLeaveRequested;
    public event Action PortalBreakRequested;
    private BazaarInfoMessage _bazaar = new BazaarInfoMessage();
    private string _bazaarPage = "buy";
    private string _bazaarKind = "all";
    private string _bazaarPrice = "";
    private string _bazaarCount = "1";
    private ClanInfoMessage _clan = new ClanInfoMessage();
    private List<ClanCard> _clanList = new List<ClanCard>();
    private string _clanPage = "list";
    private string _clanQuery = "";
    private string _clanName = "";
    private string _clanTagText = "";
    private string _clanText = "";
    private string _clanNote = "";
    private string _missionPage = "board";
    private string _boardKind = "level";
    private readonly Dictionary<string, BoardMessage> _boards = new Dictionary<string, BoardMessage>();
    private readonly Dictionary<string, float> _boardAskedAt = new Dictionary<string, float>();
    private readonly Dictionary<string, Button> _railButtons = new Dictionary<string, Button>();

    private DepotView _view = new DepotView();
    private string _tab = TabProfile;
    private string _profilePage = PageHome;
    private string _hangarPage = "ships";
    private string _settingsPage = "keys";
    private string _drawnFrom = "";
    private IReadOnlyList<string> _looks = Array.Empty<string>();
    private string _look = "";
    private readonly Dictionary<string, int> _shopLevel = new Dictionary<string, int>();

    public ShopController(VisualElement root, IHullThumbnails thumbs = null)
    {
        _thumbs = thumbs;
        _shop = UiBuild.Need<VisualElement>(root, "shop");
        _tabs = UiBuild.Need<VisualElement>(root, "shop-tabs");
        _body = UiBuild.Need<ScrollView>(root, "shop-body");
        _heading = UiBuild.Need<Label>(root, "shop-heading");
        _notice = UiBuild.Need<Label>(root, "shop-notice");
        _rail = UiBuild.Need<VisualElement>(root, "shop-rail");
        _tooltip = new HudTooltip(UiBuild.Need<VisualElement>(root, "shop-tooltips"));
        UiText.ApplyStaticText(_shop);

        var help = UiBuild.Need<Button>(root, "shop-help");
        // The tab is set and drawn before HelpRequested fires.
        help.clicked += () => { _tab = "help"; Render(); HelpRequested?.Invoke(); };
        _tooltip.Attach(help, () => Strings.Depot.Help);
        var close = UiBuild.Need<Button>(root, "shop-close");
        close.clicked += Close;
        _tooltip.Attach(close, () => Strings.Depot.Close);

        BuildTabs();
        UiText.Show(_shop, false);

        // Note when a press starts on the screen, so a redraw can wait it out.
        _shop.RegisterCallback<PointerDownEvent>(
            _ => { _pointerHeld = true; _pressedAt = Time.realtimeSinceStartup; },
            TrickleDown.TrickleDown);

        // Redraw on release. A press must never rebuild the tree under the cursor — the
        // raw-UI click resolver would then match the press's buttons against the release
        // and treat it as a click on every one. Anything that arrived while the button
        // was down is drawn the moment there is nothing left pressed.
        _shop.RegisterCallback<AttachToPanelEvent>(
            evt => ListenOn(evt.destinationPanel), TrickleDown.NoTrickleDown);
        _shop.RegisterCallback<DetachFromPanelEvent>(_ => ListenOn(null), TrickleDown.NoTrickleDown);
        // If the screen is already on a panel, AttachToPanelEvent will not fire for it, so
        // listening starts here.
        if (_shop.panel != null) ListenOn(_shop.panel);
    }

    private void ListenOn(IPanel panel)
    {
        // Unregistering from the old panel first stops a panel switch from leaving a second
        // listener behind.
        _listeningPanel?.visualTree.UnregisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
        _listeningPanel = panel;
        _listeningPanel?.visualTree.RegisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
    }

    private void OnPointerUp(PointerUpEvent evt)
    {
        _pointerHeld = false;
        if (!_redrawPending) return;
        _redrawPending = false;
        // The redraw is scheduled rather than run, so the release finishes on the old tree.
        // Refresh still checks the fingerprint.
        _shop.schedule.Execute(Refresh);
    }

    /// <summary>Fresh economy state from the server. Repaints only if it is open.</summary>
    public void SetView(DepotView view)
    {
        // A null view is replaced by an empty one, so screens never read a null view.
        _view = view ?? new DepotView();
        Refresh();
    }

    /// <summary>What the sound routing screen lists and lets you test. Repaints only if
    /// it is open on that page, so Audio can wire this up without worrying when.</summary>
    public void SetSound(IDepotSound sound)
    {
        _sound = sound;
        if (_open && _tab == TabSettings && _settingsPage == "sound") Render();
    }

    /// <summary>The looks the settings screen offers, and which is showing. Repaints only
    /// if the settings are open.</summary>
    public void SetLooks(IReadOnlyList<string> looks, string current)
    {
        _looks = looks ?? Array.Empty<string>();
        _look = current ?? "";
        // With no looks to offer, the look page would be empty, so settings fall back to keys.
        if (_looks.Count == 0 && _settingsPage == "look") _settingsPage = "keys";
        if (_open && _tab == TabSettings) Render();
    }

    /// <summary>Picking a look hands nothing here — the game persists it, loads it and
    /// tells <see cref="SetLooks"/> back. Here only so the screen can ask.</summary>
    public event Action<string> LookChosen;

    public void ShowNotice(string text)
    {
        Notice(text);
    }

    public bool IsOpen => _open;

    public void Toggle()
    {
        _open = !_open;
        UiText.Show(_shop, _open);
        // Closing stops any engine preview that is still playing.
        if (_open) Render(); else _sound?.PreviewEngine(null);
        OpenChanged?.Invoke(_open);
    }

    public void Close()
    {
        // Closing twice is a no-op, so OpenChanged(false) fires once.
        if (!_open) return;
        _open = false;
        UiText.Show(_shop, false);
        _sound?.PreviewEngine(null);
        OpenChanged?.Invoke(false);
    }

    /// <summary>Asking for the tab (and page) already open closes the screen; otherwise
    /// it shows that tab, opening the screen if needed.</summary>
    public void ToggleTab(string tab, string profilePage = null)
    {
        // A null profilePage counts any page of the tab as the same tab.
        if (_open && _tab == tab && (profilePage == null || _profilePage == profilePage))
        {
            Close();
            return;
        }
        _tab = tab;
        if (profilePage != null) _profilePage = profilePage;
        if (_open) Render(); else Toggle();
    }

    /// <summary>Repaint only if something this screen shows has changed. Called when
    /// data arrives — never on a timer, so the cost of string building and another
    /// clear-and-rebuild of the body stays zero while a screen is showing still.</summary>
    public void Refresh()
    {
        if (!_open) return;
        // An unchanged fingerprint means nothing drawn has changed, so no rebuild happens.
        if (Fingerprint() == _drawnFrom) return;

        // A rebuild replaces the elements a press was made on, and the raw UI click
        // resolver then matches the press against the release's element — so it reports
        // a click on something the player never touched. Wait out the press, or the
        // field still being edited, and draw once nothing belongs to the old tree.
        if (Typing()) { _shop.schedule.Execute(Refresh).StartingIn(400); return; }
        // This is how long the current press has lasted, on the same clock as _pressedAt.
        float held = Time.realtimeSinceStartup - _pressedAt;
        if (_pointerHeld && held < PressHoldsFor)
        {
            _redrawPending = true;
            // The wait is the rest of the hold plus 20 ms. With 0.25 s left, it waits 270 ms.
            // _redrawPending also lets a release draw sooner.
            _shop.schedule.Execute(Refresh).StartingIn(
                (long)((PressHoldsFor - held) * 1000f) + 20);
            return;
        }
        Render();
    }

    /// <summary>Everything a screen paints, flattened into a string. Draws once per
    /// distinct value instead of on a clock, and the moment something changes rather
    /// than up to one period later; the reads are all field-level, so building it stays
    /// cheap.</summary>
    private string Fingerprint()
    {
        var sb = new System.Text.StringBuilder();
        // Invariant culture keeps numbers formatted the same in every locale. The '|' keeps
        // neighbouring parts from running together.
        void Add(object part) => sb.Append(System.Convert.ToString(part, System.Globalization.CultureInfo.InvariantCulture)).Append('|');
        Add(_tab); Add(_profilePage); Add(_hangarPage); Add(_settingsPage); Add(Loc.Language);
        var v = _view;
        Add(v.Wallet?.Stars); Add(v.Wallet?.Crystal);
        Add(v.Level); Add(v.Xp); Add(v.Kills); Add(v.ShipTier); Add(v.TierPoints);
        Add(v.Sheltered); Add(v.InOwnBase);
        // Rank points and flight time count only where they are drawn, so ticking values do not
        // force redraws on other pages.
        Add(_tab == TabProfile ? v.RankPoints : 0);
        Add(_tab == TabProfile && _profilePage != PageHome ? v.FlightSeconds : 0);
        if (_tab == TabProfile && _profilePage == PageHome)
        {
            var last = v.Journal is { Count: > 0 } ? v.Journal[0] : null;
            // The journal is tracked by count plus its newest entry, not by every line.
            Add((v.Journal?.Count ?? 0) + ":" + last?.At + ":" + last?.Text);
        }
        var inv = v.Inventory ?? new Inventory();
        Add(string.Join(",", inv.Ships ?? new List<string>()));
        Add(Map(inv.Ammo)); Add(inv.Rockets);
        Add(string.Join(",", inv.SideModules ?? new List<string>()));
        Add(Map(inv.Hold)); Add(Map(inv.Depot));
        Add(v.Loadout?.ShipId); Add(v.Loadout?.LaserTier);
        Add(Map(v.MainXp));
        foreach (var mp in inv.MainPieces ?? new List<MainPiece>())
            Add($"{mp.Uid}:{mp.Level}:{mp.Xp}:{mp.Fitted}:{mp.Slot}");
        Add(string.Join(",", inv.QuestsActive ?? new List<string>()));
        Add(string.Join(",", inv.QuestsDone ?? new List<string>()));
        Add(Map(inv.QuestProgress));
        // Shop levels matter only on the market tab.
        if (_tab == TabMarket) Add(string.Join(",", _shopLevel.Select(kv => $"{kv.Key}={kv.Value}")));
        Add(Map(inv.PortalPieces));
        Add(string.Join(",", (inv.PortalGates ?? new List<PortalGate>()).Select(Rules.PortalGateKey)));
        Add(inv.HelperUntil);
        Add(string.Join(",", inv.Skins ?? new List<string>()));
        Add(string.Join(",", (inv.SkinOn ?? new Dictionary<string, string>()).Select(kv => kv.Key + "=" + kv.Value)));
        Add(_skinShip); Add(_skinDesign); Add(_skinPalette);
        var run = v.PortalRun;
        Add(run == null ? "" : $"{run.Kind}:{run.Wave}:{run.Lives}:{run.Phase}");
        // The spins are tracked by count and the latest spin's text, the same text the wheel
        // shows.
        Add((v.Spins?.Count ?? 0) + ":" + (v.Spins is { Count: > 0 } s ? SpinText(s[0]) : ""));
        Add(v.SectorId); Add(v.Alive); Add(_leaveArmed); Add(_breakArmed);
        // Tab-specific state is added only on its own tab. Anything a screen draws must appear
        // here, or a change to it will not repaint.
        if (_tab == TabClan) Add(ClanFingerprint());
        if (_tab == TabBazaar) Add(BazaarFingerprint());
        Add(RetentionFingerprint());
        return sb.ToString();
    }

    /// <summary>
    /// A null map adds "". Entries follow the dictionary's own order.
    /// </summary>
    private static string Map(Dictionary<string, double> map) => map == null ? ""
        : string.Join(",", map.Select(kv => kv.Key + "=" + kv.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
}
}
