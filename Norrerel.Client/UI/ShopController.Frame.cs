/*
 * Builds the depot screen's left rail of tabs with its ship-hold footer, and redraws the content
 * area whenever anything changes. Render is the single redraw. It clears the press and pending
 * flags, records a fingerprint, marks the active rail button and empties the body. It then
 * dispatches on _tab and the per-tab page fields to a page renderer, and finally pads every card
 * grid with blank spacers. Buttons built here (page strip, Row actions, language, mute) call
 * Render after their action, so every change shows through a full rebuild rather than an in-place
 * edit. RenderFoot writes into labels that BuildTabs creates, so BuildTabs has to have run before
 * the first Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.Audio;
using Norrerel.Client.Core;
using Norrerel.Shared;
using ClientLocale = Norrerel.Client.Core.Loc;

namespace Norrerel.Client.UI;

public sealed partial class ShopController
{
    /// <summary>
    /// Makes one button per Rail entry, using the group as the key into RailIcons and the rail
    /// label table; groups listed in Soon still get a working button, only styled and given a
    /// tooltip.
    /// </summary>
    private void BuildTabs()
    {
        var tabs = UiBuild.Div("shop__group");
        foreach (var group in Rail)
        {
            var tabButton = new Button();
            tabButton.AddToClassList("shop__tab");
            tabButton.Add(UiBuild.Inert("shop__tab-icon", "shop__tab-icon--" + RailIcons[group]));
            var name = UiBuild.Text(Strings.Depot.Menu.Rail[group], "shop__tab-label");
            tabButton.Add(name);

            if (Soon.Contains(group))
            {
                // Rail is the whole game at a glance: a button that says
                // nothing about a part still on the way reads as its refusal.
                tabButton.AddToClassList("is-soon");
                // The tooltip is handed a function rather than a fixed string, so the text is
                // produced by that call and not captured once here.
                _tooltip.Attach(tabButton, () => Strings.Depot.Menu.Soon);
            }

            // Each iteration's group is its own variable, so every button sets the tab it was
            // built for before redrawing.
            tabButton.clicked += () =>
            {
                _sound?.PreviewEngine(null); // leaving Settings hears nothing back
                _tab = group;
                Render();
            };
            tabs.Add(tabButton);
            // Kept by group so Render can move the is-active class and read the heading label for
            // the current tab.
            _railButtons[group] = tabButton;
        }
        // The tab group goes into _tabs while the hold footer goes into _rail, two separate
        // containers.
        _tabs.Add(tabs);
        var foot = UiBuild.Inert("shop__foot");
        foot.Add(UiBuild.Upper(Strings.Depot.Menu.ShipHold, "shop__foot-label"));
        var value = UiBuild.Inert("shop__foot-value");
        // Both labels start empty; RenderFoot fills them on every Render.
        _holdHave = UiBuild.Text("", "shop__foot-have");
        _holdCap = UiBuild.Text("", "shop__foot-cap");
        value.Add(_holdHave);
        value.Add(_holdCap);
        foot.Add(value);
        _rail.Add(foot);
    }

    /// <summary>
    /// Shows the total of everything in the ship's hold against the fixed capacity; a missing
    /// inventory or hold counts as empty, so the footer reads 0. For example, 120 of one material
    /// plus 30 of another shows 150 next to "/ " and the capacity.
    /// </summary>
    private void RenderFoot()
    {
        var loot = Rules.MaterialTotal(_view.Inventory?.Hold ?? new());
        UiText.Set(_holdHave!, N(loot));
        UiText.Set(_holdCap!, $"/ {N(UiCatalog.HoldCapacity)}");
    }

    // The page strip under a tab that holds more than one screen.
    private void Pages(string[] pages, string current, IReadOnlyDictionary<string, string> labels, Action<string> choose)
    {
        // Render calls this before the page renderer, so the strip lands at the top of the freshly
        // cleared body; labels must hold an entry for every page passed in.
        var strip = UiBuild.Div("shop__pages");
        foreach (var page in pages)
        {
            // Stops any engine preview, stores the chosen page through the caller's setter, then
            // rebuilds so the new page and its is-active mark appear.
            var tabButton = UiBuild.Btn("", () => { _sound?.PreviewEngine(null); choose(page); Render(); }, "shop__page");
            UiText.Set(tabButton, labels[page]);
            UiText.Toggle(tabButton, "is-active", page == current);
            strip.Add(tabButton);
        }
        _body.Add(strip);
    }

    private void Notice(string text)
    {
        // A null text is shown as empty, and the is-empty class follows whether there is anything
        // to show.
        _notice.text = text ?? "";
        UiText.Toggle(_notice, "is-empty", string.IsNullOrEmpty(text));
    }

    /// <summary>
    /// Every branch ends here: the whole body is thrown away and rebuilt from the current fields,
    /// so renderers need not undo anything they drew before.
    /// </summary>
    private void Render()
    {
        // Whatever was pressed is gone with the redraw, so nothing is held.
        _pointerHeld = false;
        // This is the pending redraw, so the flag is cleared here.
        _redrawPending = false;
        // The fingerprint is taken before any drawing, so it describes the state this draw reads.
        _drawnFrom = Fingerprint();
        foreach (var entry in _railButtons)
        {
            var active = entry.Key == _tab;
            UiText.Toggle(entry.Value, "is-active", active);
            // The heading follows the active tab; the help tab overwrites it further down because
            // its case runs after this loop.
            if (active) UiText.Set(_heading, Strings.Depot.Menu.Rail[entry.Key]);
        }

        _body.Clear();
        // Clears any earlier notice, so a notice set by a page renderer (such as the sound hint)
        // lasts only until the next redraw.
        Notice("");
        RenderFoot();

        // An unrecognised page value falls back per tab: profile shows the soon placeholder,
        // hangar the hangar page, missions the mission list and settings the sound page.
        switch (_tab)
        {
            case TabProfile:
                Pages(ProfilePages, _profilePage, Strings.Depot.Menu.Profile, page => _profilePage = page);
                if (_profilePage == PageHome) RenderProfileHome();
                else if (_profilePage == PageRank) RenderRank();
                else if (_profilePage == PageDetail) RenderPilot();
                else if (_profilePage == "ranking") RenderBoards();
                else if (_profilePage == "titles") RenderTitles();
                else RenderSoon();
                break;
            case TabHangar:
                Pages(HangarPages, _hangarPage, Strings.Depot.Menu.Hangar, page => _hangarPage = page);
                if (_hangarPage == "ships") RenderShips();
                else if (_hangarPage == "skins") RenderSkins();
                else RenderHangar();
                break;
            case TabMarket:
                RenderMarket();
                break;
            case "missions":
                Pages(MissionPages, _missionPage, Strings.Retention.MissionPages, page => _missionPage = page);
                if (_missionPage == "daily") RenderDaily();
                else RenderMissions();
                break;
            case "merge":
                RenderMerge();
                break;
            case "portal":
                RenderPortal();
                break;
            case TabBazaar:
                RenderBazaar();
                break;
            case TabClan:
                RenderClan();
                break;
            case "help":
                UiText.Set(_heading, Strings.Depot.Atlas.Title);
                RenderHelp();
                break;
            case TabSettings:
                // The look page is offered only while some look is unlocked; the same check guards
                // "look" below, so a page left at "look" with no looks falls back to sound.
                Pages(_looks.Count > 0 ? SettingsPagesWithLook : SettingsPages, _settingsPage, Strings.Depot.Menu.Settings, page => _settingsPage = page);
                if (_settingsPage == "keys") RenderSettings();
                else if (_settingsPage == "look" && _looks.Count > 0) RenderLook();
                else if (_settingsPage == "language") RenderLanguage();
                else RenderSound();
                break;
            default:
                RenderSoon();
                break;
        }

        // Every grid is padded with the same faded blanks. The fill is not
        // drawn here: each blank carries the spacer class the stylesheet paints.
        _body.Query(className: "mk-grid").ForEach(PadGrid);
    }

    /// <summary>
    /// Blanks copy the first card's classes minus its is- states, add the spacer class and ignore
    /// the pointer. For example, a first card with mk-card, mk-card--ship and is-owned yields
    /// blanks with mk-card, mk-card--ship and mk-card--spacer; an empty grid gets none.
    /// </summary>
    private static void PadGrid(VisualElement grid)
    {
        if (grid.childCount == 0) return;
        // The card's own face but none of its states.
        var face = grid[0].GetClasses().Where(c => !c.StartsWith("is-")).ToList();
        // Always six blanks, whatever the card count.
        for (var added = 0; added < 6; added++)
        {
            var blank = new VisualElement { pickingMode = PickingMode.Ignore };
            foreach (var name in face) blank.AddToClassList(name);
            blank.AddToClassList("mk-card--spacer");
            grid.Add(blank);
        }
    }

    /// <summary>
    /// Turns the action into command text and raises DepotRequested; with no subscriber nothing is
    /// sent.
    /// </summary>
    private void Ask(DepotAction action)
    {
        DepotRequested?.Invoke(DepotText.Command(action));
    }

    /// <summary>
    /// Returns the label so a caller can change it after it is placed.
    /// </summary>
    private Label Heading(string text)
    {
        var label = UiBuild.Upper(text, "shop__heading");
        _body.Add(label);
        return label;
    }

    /// <summary>
    /// A tone becomes an is-&lt;tone&gt; class, so "owned" gives is-owned. Each action button runs
    /// its handler, if any, and then redraws; a RowAction with Enabled false is drawn disabled.
    /// </summary>
    private void Row(string title, string detail, IEnumerable<RowAction> actions, string? tone = null)
    {
        var row = UiBuild.Div("shop__row");
        if (tone is not null) row.AddToClassList("is-" + tone);
        var text = UiBuild.Div("shop__text");
        text.Add(UiBuild.Text(title, "shop__text-title"));
        text.Add(UiBuild.Text(detail, "shop__text-detail"));
        row.Add(text);

        var acts = UiBuild.Div("shop__actions");
        foreach (var action in actions)
        {
            var button = UiBuild.Btn("", () => { action.OnClick?.Invoke(); Render(); }, "shop__action", "vs-upper");
            UiText.Set(button, action.Label);
            button.SetEnabled(action.Enabled);
            acts.Add(button);
        }
        row.Add(acts);
        _body.Add(row);
    }

    /// <summary>
    /// A null journal is treated as empty and shows the empty message; the first line gets is-first
    /// so it can be styled apart.
    /// </summary>
    private VisualElement JournalList()
    {
        var list = UiBuild.Div("journal__list", "shop__journal");
        var lines = _view.Journal ?? Array.Empty<JournalLine>();
        if (lines.Count == 0) list.Add(UiBuild.Text(Strings.Journal.Empty, "journal__empty"));
        for (var i = 0; i < lines.Count; i++)
        {
            var row = UiBuild.Div("journal__row");
            if (i == 0) row.AddToClassList("is-first");
            row.Add(UiBuild.Text(lines[i].At, "journal__time"));
            var text = UiBuild.Text(lines[i].Text, "journal__text");
            row.Add(text);
            list.Add(row);
        }
        return list;
    }

    /// <summary>
    /// All counts on this screen go through one formatter.
    /// </summary>
    private static string N(double value) => StringsExtra.Count(value);

    /// <summary>
    /// Lists each shortcut as its key caps and what it does, followed by a note.
    /// </summary>
    private void RenderSettings()
    {
        Heading(Strings.Depot.Settings.Shortcuts);
        var rows = UiBuild.Div("shop__keys");
        foreach (var row in Strings.Depot.Settings.Keys)
        {
            var line = UiBuild.Div("shop__key");
            var caps = UiBuild.Div("shop__keycaps");
            foreach (var cap in row.Keys) caps.Add(UiBuild.Text(cap, "shop__kbd"));
            line.Add(caps);
            line.Add(UiBuild.Text(row.What, "shop__keywhat"));
            rows.Add(line);
        }
        _body.Add(rows);
        _body.Add(UiBuild.Text(Strings.Depot.Settings.Note, "shop__note"));
    }

    // The unlocked looks, the normal one first. Choosing one swaps it on the spot.
    private void RenderLook()
    {
        Heading(Strings.Depot.Look.Heading);
        // An empty _look stands for the normal look; its Choose button is disabled while it is
        // already in use.
        var normal = string.IsNullOrEmpty(_look);
        Row(Strings.Depot.Look.Normal, Strings.Depot.Look.NormalNote,
            new[] { new RowAction(normal ? Strings.Depot.Sound.Chosen : Strings.Depot.Sound.Choose, !normal, () => ChooseLook("")) },
            normal ? "owned" : null);
        foreach (var look in _looks)
        {
            // A look with no text entry shows its own id as the label, with no note.
            var (label, note) = Strings.Depot.Look.Looks.TryGetValue(look, out var text) ? text : (look, "");
            var chosen = look == _look;
            Row(label, note,
                new[] { new RowAction(chosen ? Strings.Depot.Sound.Chosen : Strings.Depot.Sound.Choose, !chosen, () => ChooseLook(look)) },
                chosen ? "owned" : null);
        }
        _body.Add(UiBuild.Text(Strings.Depot.Look.Hint, "shop__note"));
    }

    /// <summary>
    /// Null is stored as empty, meaning the normal look, and the event fires even when the look is
    /// unchanged; the redraw comes from the Row button that called this.
    /// </summary>
    private void ChooseLook(string look)
    {
        _look = look ?? "";
        LookChosen?.Invoke(_look);
    }

    // The language setting: one plain button per language; choosing one
    // redraws the whole screen.
    private void RenderLanguage()
    {
        // Builds its row by hand rather than through Row: the buttons carry their label directly
        // and mark the current language with is-active instead of being disabled.
        var row = UiBuild.Div("shop__row");
        var text = UiBuild.Div("shop__text");
        text.Add(UiBuild.Text(Strings.Depot.Language.Title, "shop__text-title"));
        text.Add(UiBuild.Text(Strings.Depot.Language.Note, "shop__text-detail"));
        row.Add(text);
        var actions = UiBuild.Div("shop__actions");
        foreach (var (language, label) in ClientLocale.Languages)
        {
            // Sets the language and then redraws, so every string on the screen is read again.
            var button = UiBuild.Btn(label, () => { ClientLocale.Set(language); Render(); }, "shop__action");
            UiText.Toggle(button, "is-active", language == ClientLocale.Language);
            actions.Add(button);
        }
        row.Add(actions);
        _body.Add(row);
    }

    private void RenderSound()
    {
        var sound = _sound;
        // Without a sound service the sound page shows the soon placeholder.
        if (sound is null) { RenderSoon(); return; }

        var row = UiBuild.Div("shop__row");
        var text = UiBuild.Div("shop__text");
        text.Add(UiBuild.Text(Strings.Depot.Sound.Volume, "shop__text-title"));
        text.Add(UiBuild.Text(Strings.Depot.Sound.VolumeNote, "shop__text-detail"));
        row.Add(text);
        var actions = UiBuild.Div("shop__actions");
        // Volume is kept as 0 to 1 and shown as 0 to 100, rounded, so 0.374 shows as 37; the
        // change callback divides by 100 again.
        var slider = new Slider(0, 100, SliderDirection.Horizontal, 0f) { value = Mathf.Round(sound.Volume * 100f) };
        slider.AddToClassList("shop__range");
        // Dragging only sets the volume and does not call Render, so the slider is not rebuilt
        // while it is moved.
        slider.RegisterValueChangedCallback(evt => sound.SetVolume(evt.newValue / 100f));
        actions.Add(slider);
        // Toggles mute and redraws so the button text flips between Mute and Unmute.
        var mute = UiBuild.Btn("", () => { sound.SetMuted(!sound.IsMuted); Render(); }, "shop__action", "vs-upper");
        UiText.Set(mute, sound.IsMuted ? Strings.Depot.Sound.Unmute : Strings.Depot.Sound.Mute);
        actions.Add(mute);
        row.Add(actions);
        _body.Add(row);

        Heading(Strings.Depot.Sound.Engines);
        foreach (var engine in sound.EngineOptions ?? Array.Empty<SoundChoice>())
        {
            var chosen = engine.Id == sound.EngineName;
            // While an engine is previewing, its button reads Stop and passes null to end the
            // preview; otherwise it starts that engine.
            var playing = engine.Id == sound.PreviewingEngine;
            Row(engine.Label, engine.Note + " · " + (engine.Sampled ? Strings.Depot.Sound.Sampled : Strings.Depot.Sound.Synth),
                new[]
                {
                    new RowAction(playing ? Strings.Depot.Sound.Stop : Strings.Depot.Sound.Listen, true,
                        () => sound.PreviewEngine(playing ? null : engine.Id)),
                    new RowAction(chosen ? Strings.Depot.Sound.Chosen : Strings.Depot.Sound.Choose, !chosen,
                        () => sound.ChooseEngine(engine.Id)),
                }, chosen ? "owned" : null);
        }

        Heading(Strings.Depot.Sound.Weapons);
        foreach (var weapon in sound.WeaponOptions ?? Array.Empty<SoundChoice>())
        {
            var chosen = weapon.Id == sound.WeaponName;
            Row(weapon.Label, weapon.Note + " · " + (weapon.Sampled ? Strings.Depot.Sound.Sampled : Strings.Depot.Sound.Synth),
                new[]
                {
                    new RowAction(Strings.Depot.Sound.Fire, true, () => sound.PreviewWeapon(weapon.Id)),
                    new RowAction(chosen ? Strings.Depot.Sound.Chosen : Strings.Depot.Sound.Choose, !chosen,
                        () => sound.ChooseWeapon(weapon.Id)),
                }, chosen ? "owned" : null);
        }
        // Set after Render's own Notice(""), so the hint stays up for this draw.
        Notice(Strings.Depot.Sound.Hint);
    }

    /// <summary>
    /// Fills the profile home page with four blocks in order: pilot card, purse, materials and
    /// journal.
    /// </summary>
    private void RenderProfileHome()
    {
        var v = _view;
        var body = UiBuild.Div(TabProfile);

        // The pilot: rank mark, callsign, corp and worn title.
        var progress = Rules.ProgressFor(v.Xp);
        // The rank number is used both for the insignia and as an index into Rules.Ranks through
        // RankLabel.
        var medal = (int)Rules.PilotRank(v.RankPoints);
        var pilot = UiBuild.Div("profile__who");
        var mark = new RankInsignia(medal, 36f);
        mark.AddToClassList("profile__mark");
        pilot.Add(mark);
        var identity = UiBuild.Div("profile__id");
        identity.Add(UiBuild.Text(Strings.Depot.Menu.Rank(RankLabel(medal)), "profile__rank-label"));
        identity.Add(UiBuild.Text(v.PilotName, "profile__callsign"));
        // The corp and the worn title share one line.
        var meta = UiBuild.Div("profile__meta");
        var corpLine = _clan?.Mine is not null ? $"[{_clan.Mine.Tag}] {_clan.Mine.Name}" : Strings.Depot.Menu.NoClan;
        meta.Add(UiBuild.Text(corpLine, "profile__quiet"));
        meta.Add(UiBuild.Inert("profile__dot"));
        meta.Add(UiBuild.Text(Rules.WornTitle(_view.Inventory ?? new Inventory()) ?? Strings.Depot.Menu.NoTitle, "profile__quiet"));
        identity.Add(meta);
        pilot.Add(identity);

        // The level as a ring, with the XP bar beneath it.
        var level = UiBuild.Div("profile__level");
        var levelRow = UiBuild.Div("profile__level-row");
        levelRow.Add(UiBuild.Upper(Strings.Depot.Menu.Level, "profile__level-label"));
        // What the level adds up to and what it still wants, both on hover
        // and on a click of the ?.
        var ringHelp = progress.Span == 0 ? Strings.Depot.Menu.LevelCapped
            : Strings.Depot.Menu.LevelHelp(N(progress.Into), N(progress.Span), N(progress.Span - progress.Into));
        // The same text shows as a notice on click and as a tooltip on hover.
        var ringHint = UiBuild.Btn("?", () => Notice(ringHelp), "profile__help");
        _tooltip.Attach(ringHint, () => ringHelp);
        levelRow.Add(ringHint);
        level.Add(levelRow);
        var glow = UiBuild.Inert("profile__ring-glow");
        var ring = UiBuild.Inert("profile__ring");
        ring.Add(UiBuild.Text(StringsExtra.Js(progress.Level), "profile__level-value"));
        glow.Add(ring);
        level.Add(glow);
        level.Add(UiBuild.Bar((float)progress.Fraction, "profile__xpbar", "profile__xpfill"));
        pilot.Add(level);

        // The purse. Honour is not earned yet, so its cell says so.
        var purse = UiBuild.Div("profile__purse");
        purse.Add(Cell(Strings.Depot.Menu.Xp, N(v.Xp), null, first: true));
        purse.Add(Cell(Strings.Depot.Menu.Honour, Strings.Depot.Menu.NotYet, "none", first: false));
        purse.Add(Cell(Strings.Depot.Menu.Stars, N(v.Wallet.Stars), "stars", first: false, icon: "profile__cell-coin"));
        purse.Add(Cell(Strings.Depot.Menu.Crystal, N(v.Wallet.Crystal), "crystal", first: false, icon: "profile__cell-gem"));

        // Materials: the depot count, with what the ship still holds noted
        // under the name.
        var materials = UiBuild.Div("profile__materials");
        materials.Add(UiBuild.Upper(Strings.Depot.Menu.Materials, "profile__mathead-label"));
        var matGrid = UiBuild.Div("profile__matgrid");
        foreach (var kind in ProfileMaterials)
        {
            // Missing entries count as zero; a chip with nothing in the depot or the hold is
            // marked is-empty, and the on-ship note appears only when the hold has some.
            var depot = Get(v.Inventory?.Depot, kind);
            var hold = Get(v.Inventory?.Hold, kind);
            var chip = UiBuild.Div("profile__mat");
            if (depot + hold == 0) chip.AddToClassList("is-empty");
            chip.Add(MaterialMark(kind, "profile__mat-icon"));
            var materialName = UiBuild.Div("profile__mat-name");
            // A material unknown to Rules shows its id as the label.
            materialName.Add(UiBuild.Text(Rules.Materials.TryGetValue(kind, out var mat) ? mat.Label : kind, "profile__mat-label"));
            if (hold > 0) materialName.Add(UiBuild.Text(Strings.Depot.Menu.OnShip(N(hold)), "profile__mat-ship"));
            chip.Add(materialName);
            chip.Add(UiBuild.Text(N(depot), "profile__mat-count"));
            matGrid.Add(chip);
        }
        materials.Add(matGrid);

        // The journal, with its hint in the heading.
        var log = UiBuild.Div("profile__log");
        var loghead = UiBuild.Div("profile__loghead");
        loghead.Add(UiBuild.Upper(Strings.Depot.Menu.Log, "profile__loghead-title"));
        loghead.Add(UiBuild.Text(Strings.Journal.Hint, "profile__loghead-hint"));
        log.Add(loghead);
        var lines = v.Journal;
        // A null or empty journal gets this block with an icon instead of JournalList's plain
        // empty line.
        if ((lines?.Count ?? 0) == 0)
        {
            var empty = UiBuild.Inert("profile__log-empty");
            empty.Add(UiBuild.Inert("profile__log-icon"));
            empty.Add(UiBuild.Text(Strings.Journal.Empty, "profile__log-none"));
            log.Add(empty);
        }
        else log.Add(JournalList());

        body.Add(pilot);
        body.Add(purse);
        body.Add(materials);
        body.Add(log);
        _body.Add(body);
    }

    /// <summary>
    /// Every cell but the first gets the ruled class; the coin and gem icon names are swapped for
    /// item-art elements, and any other icon name is used as a class on its own.
    /// </summary>
    private static VisualElement Cell(string label, string value, string? tone, bool first, string? icon = null)
    {
        var cell = UiBuild.Div("profile__cell");
        if (tone is not null) cell.AddToClassList("is-" + tone);
        if (!first) cell.AddToClassList("profile__cell--ruled");
        cell.Add(UiBuild.Upper(label, "profile__cell-label"));
        var inline = UiBuild.Inert("profile__cell-line");
        if (icon == "profile__cell-coin")
            inline.Add(UiBuild.Inert("item-art", "item-art--credits", icon));
        else if (icon == "profile__cell-gem")
            inline.Add(UiBuild.Inert("item-art", "item-art--crystal", icon));
        else if (icon is not null) inline.Add(UiBuild.Inert(icon));
        inline.Add(UiBuild.Text(value, "profile__cell-value"));
        cell.Add(inline);
        return cell;
    }

    /// <summary>
    /// Uses a drawn icon for ids in MaterialIcons, then a colour swatch for ids known to Rules, and
    /// otherwise an empty swatch element.
    /// </summary>
    private static VisualElement MaterialMark(string id, string? extraClass = null)
    {
        if (MaterialIcons.Contains(id))
            return UiBuild.Inert("materials__icon", $"materials__icon--{id}", extraClass);
        if (!Rules.Materials.TryGetValue(id, out var material)) return UiBuild.Inert("materials__swatch");
        return UiBuild.Swatch(material.Colour);
    }

    /// <summary>
    /// A null map or a missing key gives zero.
    /// </summary>
    private static double Get(Dictionary<string, double> map, string key) =>
        map is not null && map.TryGetValue(key, out var value) ? value : 0;

    /// <summary>
    /// Out-of-range rank numbers give an empty label rather than an index error.
    /// </summary>
    private static string RankLabel(int rank) =>
        rank >= 0 && rank < Rules.Ranks.Count ? Rules.Ranks[rank].Label : "";
}
