/*
 * Runs a UI Toolkit heads-up display: the constructor finds each named element under the given
 * root, builds the generated parts (laser and module chips, warp grid, star-portal panel), and
 * wires button clicks to the public events. Game code then pushes state in through the Set
 * methods. Most of them compare a cached signature string or last-shown value, skip work when
 * nothing changed, and rebuild child elements only when the set of items differs. Panel folds and
 * the open state of each block are read from and saved to PlayerPrefs. Announce lines go into the
 * journal only between Reveal and Conceal.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.Audio;
using Norrerel.Client.Core;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    // This sets text and widths only.  Layout and the art are CSS.
    public sealed class HudController
    {
        /// <summary>
        /// The position readout is redrawn at most once per this many seconds of accumulated Tick
        /// time; for example, three ticks of 0.05 s reach 0.15 and redraw, then counting restarts
        /// from zero.
        /// </summary>
        const float RefreshInterval = 0.12f;
        /// <summary>
        /// Record keeps at most this many journal lines and drops the oldest beyond it.
        /// </summary>
        const int JournalLimit = 50;
        /// <summary>
        /// PlayerPrefs key for the comma-joined ids of folded panels, such as "map,quest". It is
        /// read once in the constructor and rewritten by SetFolded.
        /// </summary>
        const string FoldKey = "norrerel.hud.folded";
        /// <summary>
        /// Each event is raised from a click handler wired in the constructor or a builder, always
        /// through ?., so an event with no subscribers is simply skipped.
        /// </summary>
        public event Action FirePressed;
        public event Action<int> AbilityPressed;
        public event Action<int> LaserPressed;
        public event Action<int> ModulePressed;
        /// <summary>
        /// Every group button press arrives here as one request; Kind tells which button it was,
        /// and only invite fills Name and only kick fills Id.
        /// </summary>
        public event Action<GroupActionRequest> GroupAction;
        public event Action AllyClosePressed;
        public event Action SignOutPressed;
        public event Action MenuPressed;
        public event Action DrillPressed;
        public event Action MapSmallerPressed;
        public event Action MapBiggerPressed;
        /// <summary>
        /// Carries the sector's id, not the label shown on the warp button.
        /// </summary>
        public event Action<string> WarpPressed;
        public event Action JumpPressed;
        /// <summary>
        /// Raised after Record has inserted and trimmed, so JournalLines already holds the new line
        /// when handlers run.
        /// </summary>
        public event Action JournalLineAdded;
        public event Action PortalLeavePressed;
        public event Action PortalBreakPressed;

        readonly VisualElement _root;
        readonly VisualElement _hud;
        readonly Label _pos, _credits, _xp, _pilot, _rankLabel, _crystal, _level, _statHull, _statShield;
        readonly VisualElement _levelFill;
        readonly RankInsignia _badge;
        readonly Button _fireButton;
        readonly Label _fireLabel;

        readonly Label _sectorName;
        readonly VisualElement _portal;
        readonly Label _portalText;

        readonly VisualElement _holdPanel;
        readonly VisualElement _holdFill, _holdList;
        readonly Label _holdCount;
        readonly VisualElement _killfeed;
        readonly DamageFlash _damageFlash;
        readonly DamageFlash _lowHull;
        readonly Label _hazard, _restart;
        readonly VisualElement _respawn;
        readonly Label _respawnTitle, _respawnSub;

        readonly VisualElement _targetPanel, _targetFill, _targetShieldFill, _targetEffects, _effects;
        readonly Label _targetLabel, _targetMeta;
        readonly VisualElement _abilityBar, _laserBar, _moduleBar, _mainBar;
        readonly Label _laserNote;
        readonly VisualElement _allyPanel;
        readonly Label _allyName, _allyTag;
        readonly Button _allyGroup;
        readonly VisualElement _groupPanel;
        readonly VisualElement _groupList;
        readonly VisualElement _groupInvite, _groupHead;
        readonly Label _groupTitle, _groupInviteText;
        readonly Button _groupLeave, _groupDisband;
        readonly VisualElement _questPanel, _questList;
        readonly Label _questTitle, _questReward;
        readonly VisualElement _drillPanel;
        readonly Label _drillDealt, _drillTaken, _drillStanding, _drillClock;
        readonly Button _signOut, _drillLaunch, _depotLaunch;
        readonly VisualElement _wallet, _foldDock, _map, _minimap;
        /// <summary>
        /// Maps a fold id ("wallet", "map" or "quest") to its panel and to the dock button that
        /// brings the panel back.
        /// </summary>
        readonly Dictionary<string, (VisualElement panel, Button box)> _folds = new();
        /// <summary>
        /// Ids that are folded right now, in the order they were folded; ApplyFolds lays out the
        /// dock buttons in this order.
        /// </summary>
        readonly List<string> _folded = new();
        /// <summary>
        /// The quest panel and its fold box are offered only while this is true; SetQuests sets it
        /// before calling ApplyFolds.
        /// </summary>
        bool _hasQuests;
        /// <summary>
        /// Starts at -1 so that the first SetRank with a real rank restyles the badge.
        /// </summary>
        int _shownRank = -1;
        /// <summary>
        /// Current hull and shield are clamped to zero or above in SetVitals, so the -1 start makes
        /// the first call write both texts.
        /// </summary>
        long _shownHull = -1, _shownMaxHull = -1, _shownShield = -1, _shownMaxShield = -1;
        /// <summary>
        /// Signature of the last hold drawn, as label:count pairs joined by "|".
        /// </summary>
        string _holdShape = "";
        /// <summary>
        /// Signatures of the last drawn ability caps, own effects, target effects and laser state;
        /// a matching signature skips the rebuild or redraw.
        /// </summary>
        string _abilityShape = "", _effectShape = "", _targetEffectShape = "", _laserShape = "";

        readonly HudTooltip _tooltip;
        int _selfId = -1;
        /// <summary>
        /// Starts null, so the first SetSideModules always counts as a rebuild and sets each chip's
        /// art and lock class.
        /// </summary>
        string _moduleShape;
        float _accumulator;
        /// <summary>
        /// True between Reveal and Conceal; Announce writes to the journal only while it is set.
        /// </summary>
        bool _live;

        /// <summary>
        /// -1 when no ally is shown; otherwise the ally's id, which RenderAllyGroup checks against
        /// the group's members.
        /// </summary>
        int _allyId = -1;
        /// <summary>
        /// Last group given to SetGroup, or null outside a group; RenderAllyGroup and IsSelf read
        /// it.
        /// </summary>
        GroupView _group;
        /// <summary>
        /// Compared with each member's sector while SetGroup builds rows, to mark members who are
        /// elsewhere; changing it takes effect only at the next SetGroup.
        /// </summary>
        string _groupSector = "";
        string _allyNameText;
        /// <summary>
        /// Set by DismissAllyGroup to hide the ally's group button; SetAlly clears it again.
        /// </summary>
        bool _allyGroupOff;
        /// <summary>
        /// The local pilot's name, which IsSelf uses as a fallback when no member carries our id.
        /// </summary>
        string _pilotNameText;

        readonly List<JournalLine> _journal = new();

        /// <summary>
        /// Class name that stops a press on a head's descendant from starting a drag.
        /// </summary>
        const string NoDrag = "no-drag";

        VisualElement _warpList;

        /// <summary>
        /// The pending removal of the hit class; FlashDamage pauses it before scheduling a new one.
        /// </summary>
        IVisualElementScheduledItem _flashOff;
        /// <summary>
        /// Read every 500 ms by the pulse scheduler set up in the constructor.
        /// </summary>
        bool _lowHullOn;

        Button _warpButton;
        /// <summary>
        /// Label of the current sector, used to mark that sector's warp button with "is-here".
        /// </summary>
        string _hereLabel = "";
        /// <summary>
        /// Each warp button with its sector label, so ShowWarp can mark the current one without
        /// searching the tree.
        /// </summary>
        readonly List<(Button button, string label)> _warpMaps = new();

        VisualElement _star;
        Label _starTitle, _starWave, _starPhase;
        VisualElement _starPips;
        Button _starLeave, _starBreak;
        VisualElement _starAsk;
        /// <summary>
        /// Armed means one leave press is recorded and the next one leaves; Confirms comes from the
        /// run; Asking is true while the break question is open.
        /// </summary>
        bool _starLeaveArmed, _starLeaveConfirms, _starAsking;
        /// <summary>
        /// Timer that disarms the leave button after LeaveArmedMs.
        /// </summary>
        IVisualElementScheduledItem _starDisarm;
        string _starLeaveLabel = "", _starLeaveArmedText = "";
        /// <summary>
        /// How long, in milliseconds, an armed leave button waits for its second press before it
        /// disarms.
        /// </summary>
        const long LeaveArmedMs = 4000;

        /// <summary>
        /// Tooltip text for the sector name, rebuilt by SetSector.
        /// </summary>
        string _sectorTip = "";
        readonly List<AbilityCapView> _caps = new();
        readonly List<LaserChipView> _lasers = new();
        readonly List<ModuleChipView> _modules = new();
        /// <summary>
        /// Angles in degrees, indexed by laser tier minus one, so tiers 1 to 5 get a place. Zero
        /// points right, and angles grow counter-clockwise because the placement subtracts the sine
        /// from top.
        /// </summary>
        static readonly float[] LaserAngles = { 186, 209, 232, 252, 272 };
        public const float RingRadius = 120;
        const float RingTail = 46, CapSize = 54, LaserSize = 42;

        /// <summary>
        /// Need throws on any missing element, so a layout that lacks a required name fails here
        /// rather than at the first update.
        /// </summary>
        public HudController(VisualElement root)
        {
            _root = root;
            _hud = Need<VisualElement>("hud");
            UiText.ApplyStaticText(_hud);
            _pos = Need<Label>("stat-pos");
            _credits = Need<Label>("stat-credits");
            _xp = Need<Label>("stat-xp");
            _pilot = Need<Label>("stat-pilot");
            _rankLabel = Need<Label>("stat-rank-label");
            _crystal = Need<Label>("stat-crystal");
            _statHull = Need<Label>("stat-hull");
            _statShield = Need<Label>("stat-shield");
            _level = Need<Label>("stat-level");
            _levelFill = Need<VisualElement>("level-fill");
            _fireButton = Need<Button>("fire-button");
            _fireLabel = Need<Label>("fire-label");
            _sectorName = Need<Label>("sector-name");
            _portal = Need<VisualElement>("portal");
            _portalText = Need<Label>("portal-text");
            _holdPanel = Need<VisualElement>("hold");
            _holdCount = Need<Label>("hold-count");
            _holdFill = Need<VisualElement>("hold-fill");
            _holdList = Need<VisualElement>("hold-list");
            _killfeed = Need<VisualElement>("killfeed");
            _respawn = Need<VisualElement>("respawn");
            _respawnTitle = Need<Label>("respawn-title");
            _respawnSub = Need<Label>("respawn-sub");
            _targetPanel = Need<VisualElement>("target");
            _targetLabel = Need<Label>("target-label");
            _targetMeta = Need<Label>("target-meta");
            _targetFill = Need<VisualElement>("target-fill");
            _targetShieldFill = Need<VisualElement>("target-shield-fill");
            _targetEffects = Need<VisualElement>("target-effects");
            _effects = Need<VisualElement>("effects");
            _abilityBar = Need<VisualElement>("ability-bar");
            _laserBar = Need<VisualElement>("laserbar");
            _laserNote = Need<Label>("laserbar-note");
            _moduleBar = Need<VisualElement>("modulebar");
            _mainBar = Need<VisualElement>("mainbar");
            _allyPanel = Need<VisualElement>("ally");
            _allyName = Need<Label>("ally-name");
            _allyTag = Need<Label>("ally-tag");
            _allyGroup = Need<Button>("ally-group");
            _groupPanel = Need<VisualElement>("group");
            _groupList = Need<VisualElement>("group-list");
            _groupTitle = Need<Label>("group-title");
            _groupInvite = Need<VisualElement>("group-invite");
            _groupInviteText = Need<Label>("group-invite-text");
            _groupLeave = Need<Button>("group-leave");
            _groupDisband = Need<Button>("group-disband");
            _groupHead = Need<VisualElement>("group-head");
            // The group block starts open unless a saved state under its own PlayerPrefs key says
            // otherwise.
            FoldBlock(Need<Button>("group-toggle"), Need<VisualElement>("group-block"), "group", startOpen: true);
            _hazard = Need<Label>("hazard");
            _restart = Need<Label>("restart");
            _questPanel = Need<VisualElement>("quest");
            _questList = Need<VisualElement>("quest-list");
            _questTitle = Need<Label>("quest-title");
            _questReward = Need<Label>("quest-reward");
            // Shut until the player opens it.
            FoldBlock(Need<Button>("hold-toggle"), Need<VisualElement>("hold-detail"),
                "hold", startOpen: false);
            _drillPanel = Need<VisualElement>("drill-hud");
            _drillDealt = Need<Label>("drill-hud-dealt");
            _drillTaken = Need<Label>("drill-hud-taken");
            _drillStanding = Need<Label>("drill-hud-standing");
            _drillClock = Need<Label>("drill-hud-clock");
            _signOut = Need<Button>("sign-out");
            _drillLaunch = Need<Button>("drill-launch");
            _depotLaunch = Need<Button>("depot-launch");
            _wallet = Need<VisualElement>("wallet");
            _foldDock = Need<VisualElement>("folddock");
            _map = Need<VisualElement>("map");
            _minimap = Need<VisualElement>("minimap");
            // The tooltip is created before any Attach call below uses it.
            _tooltip = new HudTooltip(Need<VisualElement>("tooltip-layer"));

            // The badge starts at rank 0; SetRank changes it.
            _badge = new RankInsignia(0, 22f);
            Need<VisualElement>("stat-rank-badge").Add(_badge);
            Need<VisualElement>("depot-launch-mark").Add(new HudIcon(HudIconKind.Hamburger)
                { name = "depot-launch-icon" });
            Need<VisualElement>("drill-launch-mark").Add(new HudIcon(HudIconKind.Crosshair)
                { name = "drill-launch-icon" });
            Need<VisualElement>("fire-mark").Add(new HudIcon(HudIconKind.Fire) { name = "fire-icon" });
            Need<VisualElement>("firering-disc-slot").Add(new FireRingDisc { radius = RingRadius });
            // The low-hull overlay goes into the slot before the hit flash; UI Toolkit draws later
            // children over earlier ones, so hit flashes show on top of it.
            _lowHull = new DamageFlash();
            _lowHull.AddToClassList("low-hull");
            Need<VisualElement>("damage-flash-slot").Add(_lowHull);
            _damageFlash = new DamageFlash();
            Need<VisualElement>("damage-flash-slot").Add(_damageFlash);

            // Inserting at index 0 puts each cut background behind the panel's existing children.
            _wallet.Insert(0, new CutPanelBackground(CutCorner.TopLeft, 2f));
            _map.Insert(0, new CutPanelBackground(CutCorner.BottomRight, 1f));
            _questPanel.Insert(0, new CutPanelBackground(CutCorner.TopLeft, 2f));

            _fireButton.clicked += () => FirePressed?.Invoke();
            _signOut.clicked += () => SignOutPressed?.Invoke();
            _depotLaunch.clicked += () => MenuPressed?.Invoke();
            _drillLaunch.clicked += () => DrillPressed?.Invoke();
            Need<Button>("map-less").clicked += () => MapSmallerPressed?.Invoke();
            Need<Button>("map-more").clicked += () => MapBiggerPressed?.Invoke();

            // The whole capsule is the press target.
            _portal.AddManipulator(new Clickable(() => { if (UiText.IsShown(_portal)) JumpPressed?.Invoke(); }));

            // The button raises Invite with the ally's name whether its text reads create or
            // invite; with no ally shown it does nothing.
            _allyGroup.clicked += () => { if (_allyNameText != null) Raise(GroupActionKind.Invite, _allyNameText); };
            Need<Button>("ally-close").clicked += () => AllyClosePressed?.Invoke();
            Need<Button>("group-accept").clicked += () => Raise(GroupActionKind.Accept);
            Need<Button>("group-decline").clicked += () => Raise(GroupActionKind.Decline);
            _groupLeave.clicked += () => Raise(GroupActionKind.Leave);
            _groupDisband.clicked += () => Raise(GroupActionKind.Disband);

            _tooltip.Attach(_sectorName, () => _sectorTip);
            _tooltip.Attach(_depotLaunch, () => Strings.Hud.Menu);
            _tooltip.Attach(Need<Button>("map-less"), () => Strings.Hud.MapSmaller);
            _tooltip.Attach(Need<Button>("map-more"), () => Strings.Hud.MapBigger);

            // Saved as names rather than positions.
            _folded.AddRange(PlayerPrefs.GetString(FoldKey, "").Split(',').Where(id => id.Length > 0).Distinct());
            // The folded ids must be loaded before this, because each AddFold ends with
            // ApplyFolds, which reads _folded. Empty pieces from a trailing comma are dropped, and
            // Distinct removes repeats.
            AddFold("wallet", _wallet, Need<Button>("wallet-hide"), HudIconKind.Pilot);
            AddFold("map", _map, Need<Button>("map-hide"), HudIconKind.Map);
            AddFold("quest", _questPanel, Need<Button>("quest-hide"), HudIconKind.Quest);
            // Held by the head, never the body: the body is full of controls
            // and label text, and grabbing those would steal every click.
            MakeDraggable(Need<VisualElement>("wallet-head"), _wallet);
            MakeDraggable(Need<VisualElement>("quest-head"), _questPanel);
            MakeDraggable(Need<VisualElement>("map-head"), _map);
            // Built before anything can call ShowWarp or SetSector, since those walk the warp
            // buttons.
            BuildWarp();

            BuildRing();
            BuildModuleBar();
            BuildStarPortal();
            // Hidden until there is something to show.
            UiText.Show(_signOut, false);
            UiText.Show(_drillLaunch, false);
            UiText.Show(_portal, false);
            UiText.Show(_targetPanel, false);
            UiText.Show(_effects, false);
            UiText.Show(_targetEffects, false);
            UiText.Show(_allyPanel, false);
            UiText.Show(_groupPanel, false);
            UiText.Show(_drillPanel, false);
            UiText.Show(_respawn, false);
            UiText.Show(_hazard, false);
            UiText.Show(_restart, false);
            // The hazard text is set once here; SetHazardWarning only shows or hides it.
            UiText.Set(_hazard, Strings.Hud.Hazard);
            UiText.Show(_abilityBar, false);
            UiText.Show(_mainBar, false);
            UiText.Show(_laserNote, false);
            // An empty list draws the "empty" placeholder. The guard in SetHold lets this call
            // through even though the signature matches, because the list has no children yet.
            SetHold(Array.Empty<HoldLine>());
            SetEngaging(false);
            // Level 2 picks the second entry of the map-size catalog.
            SetMapSize(2);

            // Flips "is-beat" on the whole HUD every 550 ms, so CSS can pulse anything keyed to
            // it.
            _hud.schedule.Execute(() => _hud.ToggleInClassList("is-beat")).Every(550);
            // Every 500 ms, this adds "is-pulse" when low hull is on and the class is absent, and
            // removes it otherwise. While low hull is on the class alternates; once it is off, the
            // class is cleared on the next tick.
            _lowHull.schedule.Execute(() =>
                    UiText.Toggle(_lowHull, "is-pulse", _lowHullOn && !_lowHull.ClassListContains("is-pulse")))
                .Every(500);
        }

        /// <summary>
        /// Builds and raises a GroupActionRequest. Name defaults to null and Id to 0 for actions
        /// that need neither.
        /// </summary>
        void Raise(GroupActionKind kind, string name = null, int id = 0)
        {
            GroupAction?.Invoke(new GroupActionRequest { Kind = kind, Name = name, Id = id });
        }

        /// <summary>
        /// Looks up an element by name and type under the root and throws an
        /// InvalidOperationException that names the missing id.
        /// </summary>
        T Need<T>(string name) where T : VisualElement
        {
            var element = _root.Q<T>(name);
            if (element == null) throw new InvalidOperationException($"Missing HUD element #{name}");
            return element;
        }

        /// <summary>
        /// Adds "is-ready" for the stylesheet and starts journaling announcements.
        /// </summary>
        public void Reveal()
        {
            _hud.AddToClassList("is-ready");
            _live = true;
        }

        /// <summary>
        /// Also turns off the low-hull overlay and the hazard label, so they are not left on while
        /// the HUD is hidden.
        /// </summary>
        public void Conceal()
        {
            _hud.RemoveFromClassList("is-ready");
            _live = false;
            SetLowHull(false);
            SetHazardWarning(false);
        }

        public void SetBare(bool bare)
        {
            UiText.Toggle(_hud, "is-bare", bare);
        }

        /// <summary>
        /// Reads the current class rather than a field, so it stays in step with SetBare calls from
        /// anywhere.
        /// </summary>
        public void ToggleBare()
        {
            SetBare(!_hud.ClassListContains("is-bare"));
        }

        public bool IsBare => _hud.ClassListContains("is-bare");

        public void SetSignOutVisible(bool visible) { UiText.Show(_signOut, visible); }

        public void SetDrillLauncherVisible(bool visible) { UiText.Show(_drillLaunch, visible); }

        public void SetMenuOpen(bool open) { UiText.Toggle(_depotLaunch, "is-open", open); }

        public void SetDrillOpen(bool open) { UiText.Toggle(_drillLaunch, "is-open", open); }

        public VisualElement MinimapSurface => _minimap;

        public VisualElement MainStripSurface => _mainBar;

        /// <summary>
        /// The name is kept for IsSelf, which falls back to matching members by pilot name.
        /// </summary>
        public void SetPilot(string name)
        {
            _pilotNameText = name;
            UiText.Set(_pilot, name);
        }

        public void SetRank(int rank)
        {
            // Unchanged ranks are not restyled.
            if (rank == _shownRank) return;
            _shownRank = rank;
            _badge.rank = rank;
            UiText.Set(_rankLabel, UiCatalog.RankLabel(rank));
        }

        /// <summary>
        /// The level fraction is rounded to hundredths before it fills the bar. For example, 0.456
        /// becomes 45.6, rounds to 46 and gives 0.46; Math.Round sends exact halves to the even
        /// neighbour.
        /// </summary>
        public void SetWallet(long stars, long crystal, long xp, int level, float levelFraction)
        {
            UiText.Set(_credits, Strings.Count(stars));
            UiText.Set(_crystal, Strings.Count(crystal));
            UiText.Set(_xp, Strings.Count(xp));
            UiText.Set(_level, level.ToString(CultureInfo.InvariantCulture));
            UiText.SetFill(_levelFill, (float)Math.Round(levelFraction * 100f) / 100f);
        }

        /// <summary>
        /// Current values are rounded up and clamped at zero, and maxima are rounded to nearest.
        /// For example, hull 12.1 of 99.6 shows "13 / 100", and hull -3 shows 0. Each line is
        /// rewritten only when its pair changes.
        /// </summary>
        public void SetVitals(double hull, double maxHull, double shield, double maxShield)
        {
            long hullValue = (long)Math.Max(0, Math.Ceiling(hull));
            long maxHullValue = (long)Math.Round(maxHull);
            long shieldValue = (long)Math.Max(0, Math.Ceiling(shield));
            long maxShieldValue = (long)Math.Round(maxShield);
            if (hullValue != _shownHull || maxHullValue != _shownMaxHull)
            {
                _shownHull = hullValue;
                _shownMaxHull = maxHullValue;
                UiText.Set(_statHull, Strings.Thousands(hullValue) + " / " + Strings.Thousands(maxHullValue));
            }
            if (shieldValue != _shownShield || maxShieldValue != _shownMaxShield)
            {
                _shownShield = shieldValue;
                _shownMaxShield = maxShieldValue;
                UiText.Set(_statShield, Strings.Thousands(shieldValue) + " / " + Strings.Thousands(maxShieldValue));
            }
        }

        public void SetQuests(IReadOnlyList<(string quest, IReadOnlyList<(string label, int current, int target)> goals)> quests)
        {
            // This must be set before ApplyFolds, which shows the quest panel and its fold box
            // only when there are quests.
            _hasQuests = quests.Count > 0;
            ApplyFolds();
            _questList.Clear();
            // With no quests the list is left empty and the title keeps its old text, but
            // ApplyFolds has already hidden the panel.
            if (quests.Count == 0) return;
            UiText.Set(_questTitle, Strings.Hud.Quest.Panel(quests.Count));
            UiText.Show(_questReward, false);
            // Each quest gets a name row followed by its goal rows, all added flat into the same
            // list.
            foreach (var q in quests)
            {
                var head = new Label { pickingMode = PickingMode.Ignore };
                head.AddToClassList("quest__name");
                head.AddToClassList("quest__quest");
                UiText.Set(head, q.quest);
                _questList.Add(head);
                AddQuestGoals(q.goals);
            }
        }

        /// <summary>
        /// Adds one row per goal, in order, each with a name label and a count label.
        /// </summary>
        void AddQuestGoals(IReadOnlyList<(string label, int current, int target)> goals)
        {
            foreach (var g in goals)
            {
                var row = new VisualElement { pickingMode = PickingMode.Ignore };
                row.AddToClassList("quest__row");
                // A goal counts as done once current reaches or passes target, so both 5/5 and 6/5
                // get "is-done".
                if (g.current >= g.target) row.AddToClassList("is-done");
                Label name = new() { pickingMode = PickingMode.Ignore };
                name.AddToClassList("quest__name");
                Label value = new() { pickingMode = PickingMode.Ignore };
                value.AddToClassList("val");
                row.Add(name);
                row.Add(value);
                UiText.Set(name, g.label);
                UiText.Set(value, Strings.Hud.Quest.Count(g.current, g.target));
                _questList.Add(row);
            }
        }

        /// <summary>
        /// Redraws the cargo list and fill bar from label and count lines.
        /// </summary>
        public void SetHold(IReadOnlyList<HoldLine> lines)
        {
            string shape = string.Join("|", lines.Select(l => $"{l.Label}:{l.Count}"));
            // This skips only when the signature matches and rows already exist, so an empty first
            // draw still adds the placeholder.
            if (shape == _holdShape && _holdList.childCount > 0) return;
            _holdShape = shape;

            // Negative counts add nothing to the total, and their rows are skipped below.
            int units = lines.Sum(l => Math.Max(0, l.Count));
            // The total is shown against a fixed 3000, which also scales the bar; for example,
            // 1500 units fills it to 0.5, and 3000 or more caps the fill at 1 and adds "is-full".
            UiText.Set(_holdCount, Strings.Hud.Hold.Count(Strings.Thousands(units), Strings.Thousands(3000d)));
            UiText.SetFill(_holdFill, Math.Min(1f, units / 3000f));
            UiText.Toggle(_holdPanel, "is-full", units >= 3000);
            _holdList.Clear();
            foreach (var line in lines)
            {
                // Lines with zero or negative count get no row.
                if (line.Count <= 0) continue;
                var row = new VisualElement { pickingMode = PickingMode.Ignore };
                row.AddToClassList("hold__row");
                var swatch = new VisualElement { pickingMode = PickingMode.Ignore };
                swatch.AddToClassList("hold__swatch");
                swatch.style.backgroundColor = line.Colour;
                Label name = new() { pickingMode = PickingMode.Ignore };
                name.AddToClassList("hold__name");
                Label value = new() { pickingMode = PickingMode.Ignore };
                value.AddToClassList("val");
                row.Add(swatch);
                row.Add(name);
                row.Add(value);
                _holdList.Add(row);
                UiText.Set(name, line.Label);
                UiText.Set(value, Strings.Thousands(line.Count));
            }
            // When no line had a positive count, a single placeholder label stands in for the
            // rows.
            if (_holdList.childCount == 0)
            {
                var empty = new Label { pickingMode = PickingMode.Ignore };
                empty.AddToClassList("hold__empty");
                _holdList.Add(empty);
                UiText.Set(empty, Strings.Hud.Hold.Empty);
            }
        }

        /// <summary>
        /// Sweep tints for ability caps: the first while cooling down, the second while casting,
        /// both at 0.4 alpha.
        /// </summary>
        static readonly Color SweepCool = new(150f / 255f, 205f / 255f, 1f, 0.4f);
        static readonly Color SweepCast = new(1f, 176f / 255f, 60f / 255f, 0.4f);

        // A toggle with its body, the open state kept across sessions.
        void FoldBlock(Button toggle, VisualElement block, string name, bool startOpen)
        {
            // Each block has its own PlayerPrefs key, stored as 1 for open and 0 for shut.
            string key = "norrerel.hud.block." + name;
            bool open = PlayerPrefs.GetInt(key, startOpen ? 1 : 0) == 1;

            // Shows or hides the block and sets the toggle text to a dash when open and a plus
            // when shut.
            void Apply()
            {
                UiText.Show(block, open);
                toggle.text = open ? "–" : "+";
            }

            // Flips the captured open flag, saves it at once, then redraws; the local function and
            // this handler share the same captured variable.
            toggle.clicked += () =>
            {
                open = !open;
                PlayerPrefs.SetInt(key, open ? 1 : 0);
                PlayerPrefs.Save();
                Apply();
            };
            Apply();
        }

        // Moves the panel by its head, kept inside the canvas; presses on
        // buttons or no-drag elements are ignored.
        void MakeDraggable(VisualElement head, VisualElement panel)
        {
            // One finger per drag; -1 means no drag is held.
            int pointer = -1;
            // offset is the translate applied to the panel so far, start is the pointer position
            // at press, and from is the offset at press.
            Vector2 offset = Vector2.zero, start = Vector2.zero, from = Vector2.zero;
            bool moving = false;
            // The head must receive pointer events itself, even if its stylesheet would make it
            // ignore them.
            head.pickingMode = PickingMode.Position;

            head.RegisterCallback<PointerDownEvent>(e =>
            {
                // Only the primary button starts a drag.
                if (e.button != 0) return;
                // Walks from the pressed element up to the head, and gives up on the drag if any
                // element on that path is a Button or carries the no-drag class.
                for (var cur = e.target as VisualElement; cur != null && cur != head; cur = cur.parent)
                    if (cur is Button || cur.ClassListContains(NoDrag)) return;
                pointer = e.pointerId;
                start = e.position;
                from = offset;
                moving = false;
                // Capturing keeps move and up events coming to the head when the pointer leaves
                // it.
                head.CapturePointer(pointer);
            });
            head.RegisterCallback<PointerMoveEvent>(e =>
            {
                // Moves from other pointers, or when no drag is held (pointer -1 matches no real
                // id), are ignored.
                if (e.pointerId != pointer) return;
                Vector2 delta = (Vector2)e.position - start;
                // The panel does not move until the pointer has travelled 4 px (16 squared); after
                // that, every move applies.
                if (!moving && delta.sqrMagnitude < 16f) return;
                moving = true;

                Rect box = panel.worldBound;
                Rect canvas = _root.worldBound;
                // natural is where the panel would sit with no translate, found by taking the
                // current offset off its on-screen position.
                Vector2 natural = box.position - offset;
                Vector2 want = from + delta;
                // Limits the offset so the panel stays inside the root. For example, with a canvas
                // from 0 to 1000 and a panel 200 wide whose natural x is 900, x is held between
                // -900 and -100. If the panel is wider than the canvas, Max makes both bounds the
                // left edge.
                want.x = Mathf.Clamp(want.x, canvas.xMin - natural.x, Mathf.Max(canvas.xMin - natural.x, canvas.xMax - box.width - natural.x));
                want.y = Mathf.Clamp(want.y, canvas.yMin - natural.y, Mathf.Max(canvas.yMin - natural.y, canvas.yMax - box.height - natural.y));
                offset = want;
                panel.style.translate = new Translate(offset.x, offset.y);
            });
            // Ends the drag only for the pointer that owns it, and releases capture first if it is
            // still held.
            void Release(int id)
            {
                if (id != pointer) return;
                if (head.HasPointerCapture(pointer)) head.ReleasePointer(pointer);
                pointer = -1;
            }
            head.RegisterCallback<PointerUpEvent>(e => Release(e.pointerId));
            // Losing capture any other way also ends the drag, so pointer does not stay stuck on
            // an old id.
            head.RegisterCallback<PointerCaptureOutEvent>(e => Release(e.pointerId));
        }

        /// <summary>
        /// Creates the dock button that restores a folded panel, wires its hide button and the
        /// restore button, and applies the current fold state straight away.
        /// </summary>
        void AddFold(string id, VisualElement panel, Button hide, HudIconKind icon)
        {
            var box = new Button { name = id + "-fold-box" };
            box.AddToClassList("fold__box");
            box.Add(new HudIcon(icon));
            _foldDock.Add(box);
            _folds[id] = (panel, box);
            _tooltip.Attach(hide, () => Strings.Hud.Fold.Hide);
            // The restore tooltip looks up the panel's display name by id when shown, so each id
            // passed here needs an entry in Strings.Hud.Fold.Names.
            _tooltip.Attach(box, () => Strings.Hud.Fold.Show(Strings.Hud.Fold.Names[id]));
            hide.clicked += () => SetFolded(id, true);
            box.clicked += () => SetFolded(id, false);
            ApplyFolds();
        }

        /// <summary>
        /// Removing first and then re-adding moves a re-folded id to the end, so the list never
        /// holds duplicates and keeps fold order.
        /// </summary>
        void SetFolded(string id, bool folded)
        {
            _folded.Remove(id);
            if (folded) _folded.Add(id);
            PlayerPrefs.SetString(FoldKey, string.Join(",", _folded));
            PlayerPrefs.Save();
            ApplyFolds();
        }

        /// <summary>
        /// A panel shows when it is usable and not folded, and its dock button shows when it is
        /// usable and folded. The quest panel counts as usable only while there are quests.
        /// </summary>
        void ApplyFolds()
        {
            bool any = false;
            foreach (var (key, (panel, box)) in _folds)
            {
                bool folded = _folded.Contains(key);
                bool usable = key != "quest" || _hasQuests;
                UiText.Show(panel, usable && !folded);
                UiText.Show(box, usable && folded);
                any |= usable && folded;
            }
            // BringToFront moves each folded box to the end of the dock in fold order, so the most
            // recently folded panel's button comes last. Saved ids with no matching fold are
            // skipped.
            foreach (var key in _folded)
                if (_folds.TryGetValue(key, out var entry)) entry.box.BringToFront();
            // The dock is hidden when no usable panel is folded.
            UiText.Show(_foldDock, any);
        }

        /// <summary>
        /// Closes the warp list, whose call to ShowWarp also moves the "is-here" mark to the new
        /// sector.
        /// </summary>
        public void SetSector(string label, int tier, IReadOnlyList<int> levels)
        {
            UiText.Set(_sectorName, label);
            _hereLabel = label;
            ShowWarp(false);
            _sectorTip = Strings.Hud.SectorLine(tier, levels);
        }

        void BuildWarp()
        {
            // Sorts sectors into the four grid rows by label prefix; any label without one of the
            // three prefixes goes in the last row.
            int RowOf(string label) =>
                label.StartsWith("A-", StringComparison.Ordinal) ? 0
                : label.StartsWith("E-", StringComparison.Ordinal) ? 1
                : label.StartsWith("V-", StringComparison.Ordinal) ? 2 : 3;
            _warpButton = Need<Button>("map-warp");
            _warpButton.Add(new HudIcon(HudIconKind.Galaxy) { pickingMode = PickingMode.Ignore });
            _warpList = Need<VisualElement>("warp-list");
            var headRow = new VisualElement();
            headRow.AddToClassList("warp__head");
            var heading = new Label(Strings.Hud.Warp);
            heading.AddToClassList("warp__title");
            headRow.Add(heading);
            var close = new Button(() => ShowWarp(false)) { text = "×" };
            close.AddToClassList("warp__close");
            headRow.Add(close);
            _warpList.Add(headRow);
            var grid = new VisualElement();
            grid.AddToClassList("warp__grid");
            _warpList.Add(grid);
            var rows = new VisualElement[4];
            for (int r = 0; r < 4; r++)
            {
                rows[r] = new VisualElement();
                rows[r].AddToClassList("warp__row");
                grid.Add(rows[r]);
            }
            // Ordinal label order, so the same sector lands in the same place.
            foreach (var sector in Rules.ChartedSectors.Where(sector => !Rules.IsStarPortal(sector)).OrderBy(sector => sector.Label, StringComparer.Ordinal))
            {
                // Copied into a local so that each button's handler keeps its own sector id.
                string id = sector.Id;
                var row = rows[RowOf(sector.Label)];
                var map = new Button(
                        () =>
                        {
                            ShowWarp(false);
                            WarpPressed?.Invoke(id);
                        })
                    { text = sector.Label };
                map.AddToClassList("warp__map");
                row.Add(map);
                _warpMaps.Add((map, sector.Label));
            }
            // The galaxy button toggles the list, using the list's visibility as the state.
            _warpButton.clicked += () => ShowWarp(!UiText.IsShown(_warpList));
            _tooltip.Attach(_warpButton, () => Strings.Hud.WarpTip);
            // The warp button and list start hidden; only SetAdmin(true) shows the button.
            UiText.Show(_warpButton, false);
            UiText.Show(_warpList, false);
        }

        public void SetAdmin(bool admin)
        {
            UiText.Show(_warpButton, admin);
            // Losing admin also closes a list that is open.
            if (!admin) ShowWarp(false);
        }

        void ShowWarp(bool open)
        {
            // Returns early if the warp list has not been built yet.
            if (_warpList == null) return;
            UiText.Show(_warpList, open);
            UiText.Toggle(_warpButton, "is-open", open);
            foreach (var (button, label) in _warpMaps)
                UiText.Toggle(button, "is-here", label == _hereLabel);
        }

        /// <summary>
        /// The level is clamped to the catalog and turned into an index; for example, level 0 or 1
        /// picks the first size, and a level past the end picks the last. Height is the width times
        /// tall, rounded.
        /// </summary>
        public void SetMapSize(int level, float tall = 1f)
        {
            int at = Mathf.Clamp(level, 1, UiCatalog.MapSides.Count) - 1;
            float wide = UiCatalog.MapSides[at];
            float height = Mathf.Round(wide * tall);
            _minimap.style.width = wide;
            _minimap.style.height = height;
            // The head follows the map's width.
            _map.Q(null, "map__head").style.width = wide;
            // The drill panel's bottom offset follows the map height, staying 66 px beyond it.
            _drillPanel.style.bottom = height + 66f;
        }

        public void Tick(float dt, float x, float z)
        {
            _accumulator += dt;
            if (_accumulator < RefreshInterval) return;
            // Leftover time past the interval is dropped rather than carried into the next period.
            _accumulator = 0f;
            UiText.Set(_pos, $"{Strings.Fixed(x, 0)} : {Strings.Fixed(z, 0)}");
        }

        // The fire ring reads as the engaging indicator.
        public void SetEngaging(bool engaging)
        {
            UiText.Set(_fireLabel, engaging ? Strings.Hud.GunsOn : Strings.Hud.FireIdle);
            UiText.Toggle(_fireButton, "is-hot", engaging);
            // The halo is looked up again on each call, since no field holds it.
            UiText.Toggle(Need<VisualElement>("fire-halo"), "is-hot", engaging);
        }

        void BuildRing()
        {
            // Sets fixed pixel sizes for the ring and fixed positions for the fire button and
            // halo.
            Need<VisualElement>("firering").style.width = 166;
            Need<VisualElement>("firering").style.height = 240;
            VisualElement fb = _fireButton;
            fb.style.left = 81;
            fb.style.top = 81;
            VisualElement halo = Need<VisualElement>("fire-halo");
            halo.style.left = 77;
            halo.style.top = 77;
            foreach (var grade in UiCatalog.LaserGrades)
            {
                var chip = new LaserChipView(grade);
                // With radius 120 and a 42 px chip, subtracting 21 centres the chip on the circle.
                // For example, tier 1 at 186° gives left ≈ 120 − 119.3 − 21 ≈ −20.3 and top ≈ 120
                // + 12.5 − 21 ≈ 111.5.
                float a = LaserAngles[grade.Tier - 1] * Mathf.Deg2Rad;
                chip.Root.style.left = RingRadius + Mathf.Cos(a) * RingRadius - 21;
                chip.Root.style.top = RingRadius - Mathf.Sin(a) * RingRadius - 21;
                int tier = grade.Tier;
                // The tier is copied into a local so each chip raises its own tier.
                chip.Root.clicked += () => LaserPressed?.Invoke(tier);
                _tooltip.Attach(chip.Root, () => chip.Tip);
                // Inserting at the current chip count puts the chips in grade order ahead of any
                // children the layout already gave the bar.
                _laserBar.Insert(_lasers.Count, chip.Root);
                _lasers.Add(chip);
            }
        }

        static string LaserKeyLabel(int tier)
        {
            return tier.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Spreads the caps 28° apart, centred on 128°; for example, three caps land at 100°, 128°
        /// and 156°, and four at 86°, 114°, 142° and 170°.
        /// </summary>
        static float RimAngle(int slot, int count)
        {
            return 128f + (slot - (count - 1) / 2f) * 28f;
        }

        public void SetAbilities(IReadOnlyList<AbilitySlot> slots, int level)
        {
            UiText.Show(_abilityBar, slots.Count > 0);
            // Clearing the signature means the next non-empty list rebuilds the caps.
            if (slots.Count == 0) { _abilityShape = ""; return; }
            // The signature uses only ability ids, so cooldown changes redraw the sweeps without
            // rebuilding the caps.
            var shape = string.Join("|", slots.Select(s => s.Id));
            if (shape != _abilityShape)
            {
                _abilityShape = shape;
                // Tooltips are detached from the old caps before the bar is cleared.
                foreach (var cap in _caps) _tooltip.Detach(cap.Root);
                _abilityBar.Clear();
                _caps.Clear();
                for (int i = 0; i < slots.Count; i++)
                {
                    var cap = new AbilityCapView(slots[i], i);
                    float a = RimAngle(i, slots.Count) * Mathf.Deg2Rad;
                    cap.Root.style.left = RingRadius + Mathf.Cos(a) * RingRadius - CapSize / 2;
                    cap.Root.style.top = RingRadius - Mathf.Sin(a) * RingRadius - CapSize / 2;
                    int slot = i;
                    // The slot index is copied into a local so each click reports its own slot.
                    cap.Root.RegisterCallback<ClickEvent>(_ => AbilityPressed?.Invoke(slot));
                    _tooltip.Attach(cap.Root, () => cap.Tip);
                    _abilityBar.Add(cap.Root);
                    _caps.Add(cap);
                }
            }
            for (int i = 0; i < slots.Count && i < _caps.Count; i++)
            {
                var slot = slots[i];
                var cap = _caps[i];
                bool casting = slot.Cast > 0f;
                // While casting, the sweep shows cast progress; while cooling, it shows the share
                // of cooldown that has passed; otherwise it is empty. For example, Cooldown 3 of
                // 10 gives 0.7, and Cast 1 of 4 gives 0.75. A zero total counts as complete.
                float coolShare = slot.CooldownTotal > 0f ? 1f - slot.Cooldown / slot.CooldownTotal : 1f;
                float share = casting
                    ? slot.CastTotal > 0f ? 1f - slot.Cast / slot.CastTotal : 1f
                    : slot.Cooldown > 0f ? coolShare : 0f;
                // A cap below its unlock level is greyed out.
                int opensAt = UiCatalog.AbilityUnlockLevel(i);
                // Locked when the player's level is below the slot's unlock level; the cap reads
                // this flag when building its tooltip.
                bool locked = level < opensAt;
                UiText.Toggle(cap.Root, "is-locked", locked);
                cap.Locked = locked;
                // "is-cold" marks a cap that is cooling down but not casting.
                UiText.Toggle(cap.Root, "is-cold", slot.Cooldown > 0f && !casting);
                UiText.Toggle(cap.Root, "is-casting", casting);
                cap.Sweep.Set(share, casting ? SweepCast : SweepCool);
            }
        }

        // One chip per laser grade; `rounds` is parallel to the grades.
        public void SetLasers(
            IReadOnlyList<int> rounds,
            int selected,
            int firing,
            float salvoWait = 0f,
            bool salvoArmed = false)
        {
            // The wait is rounded up to twentieths of a second.
            int salvoSecond = Mathf.CeilToInt(salvoWait * 20f);
            // The signature covers rounds, selected and firing tiers, the rounded wait and the
            // armed flag; when all match, no chip is redrawn.
            var shape = $"{string.Join(",", rounds)}|{selected}|{firing}|{salvoSecond}|{salvoArmed}";
            if (shape == _laserShape) return;
            _laserShape = shape;
            for (int i = 0; i < _lasers.Count; i++)
            {
                // A chip whose tier has no entry in rounds is drawn with zero held.
                int held = i < rounds.Count ? rounds[i] : 0;
                _lasers[i].Draw(held, selected, firing, salvoSecond / 20f, salvoArmed);
            }
            // Firing tier 0 means no laser is firing; the dry-ammo note shows only then.
            UiText.Show(_laserNote, firing == 0);
            if (firing == 0) UiText.Set(_laserNote, Strings.Events.LaserDry);
        }

        void BuildModuleBar()
        {
            // Five chips are built in index order, keyed by the side-module key each index maps
            // to; _modules keeps that order for SetSideModules.
            for (int i = 0; i < 5; i++)
            {
                var chip = new ModuleChipView(Rules.SideModuleKeyAt(i).ToString(CultureInfo.InvariantCulture));
                int index = i;
                chip.Root.clicked += () => ModulePressed?.Invoke(index);
                _tooltip.Attach(chip.Root, () => chip.Tip);
                _modules.Add(chip);
            }
            // Reading order, not wire order.
            foreach (int key in new[] { 0, 9, 8, 7, 6 })
            {
                // Each key in the list appends the chip or chips whose key matches, so the order
                // on screen follows the key list, not the index.
                for (int i = 0; i < _modules.Count; i++)
                {
                    if (Rules.SideModuleKeyAt(i) == key) _moduleBar.Add(_modules[i].Root);
                }
            }
        }

        public void SetSideModules(IReadOnlyList<SideModuleSlot> slots)
        {
            // The signature is each slot's short name and owned flag; a change makes every chip
            // rebuild its art and lock class.
            string shape = string.Join("|", slots.Select(s => $"{s.Short}:{s.Owned}"));
            bool rebuilt = shape != _moduleShape;
            _moduleShape = shape;
            for (int i = 0; i < _modules.Count; i++)
            {
                var chip = _modules[i];
                // Chips past the end of the slot list are hidden.
                if (i >= slots.Count) { UiText.Show(chip.Root, false); continue; }
                UiText.Show(chip.Root, true);
                chip.Draw(slots[i], rebuilt, SideIdFor(i, slots[i]));
            }
        }

        // The mark when the slot maps back to a module, "mote" otherwise.
        static string SideMarkFor(int index, SideModuleSlot slot)
        {
            string id = SideIdFor(index, slot);
            return id != null && Marks.Side.TryGetValue(id, out var mark) ? mark : "mote";
        }

        /// <summary>
        /// Prefers the module at the same index when the short names match; otherwise it takes the
        /// first module with that short name, and returns null when none matches.
        /// </summary>
        static string SideIdFor(int index, SideModuleSlot slot)
        {
            var modules = Rules.SideModules;
            string id = index < modules.Count && modules[index].Short == slot.Short ? modules[index].Id : null;
            if (id == null)
                foreach (var module in modules)
                    if (module.Short == slot.Short) { id = module.Id; break; }
            return id;
        }

        public void SetPortalPrompt(PortalPrompt prompt)
        {
            // A null prompt hides the capsule and leaves its last text in place.
            UiText.Show(_portal, prompt != null);
            if (prompt == null) return;
            UiText.Toggle(_portal, "is-locked", prompt.Blocked != PortalBlock.None);
            UiText.Toggle(_portal, "is-focusing", prompt.Focusing.HasValue);
            // Lit only when ready, unblocked and not focusing.
            UiText.Toggle(_portal, "is-go",
                prompt.Ready && prompt.Blocked == PortalBlock.None
                             && prompt.Focusing == null);
            string destination = prompt.Destination;
            // A block is stated before the ready prompt.
            string text = prompt.Focusing.HasValue
                ? Strings.Portal.Focusing(destination, prompt.Focusing.Value)
                : prompt.Blocked == PortalBlock.Race
                    ? Strings.Portal.RaceLocked(destination)
                    : prompt.Blocked == PortalBlock.Level
                        ? Strings.Portal.LevelRequired(destination, (int)prompt.BlockValue)
                        : prompt.Blocked == PortalBlock.Group
                            ? Strings.Portal.GroupRequired(destination, (int)prompt.BlockValue)
                            : prompt.Blocked == PortalBlock.Combat
                                ? Strings.Portal.CombatLocked(destination, prompt.BlockValue)
                                : prompt.Ready
                                    ? Strings.Portal.PressToJump(destination)
                                    : prompt.Note ?? Strings.Portal.Ahead(destination, prompt.Tier);
            UiText.Set(_portalText, text);
        }

        public void SetTarget(TargetReadout target)
        {
            UiText.Show(_targetPanel, target != null);
            if (target == null) return;
            // The stance is translated when known, and shown raw otherwise; a null stance is
            // looked up as an empty string.
            string readout = Strings.Stances.TryGetValue(target.Stance ?? "", out string said) ? said : target.Stance;
            // When the target reports health, that line is shown, with a shield part first if its
            // max shield is above zero; otherwise the stance text stands in.
            string health = target.Health is { } left
                ? (target.MaxShield is > 0 ? Strings.Target.ShieldLeft(target.Shield) + " · " : "") + Strings.Target.HealthLeft(left, target.Fraction)
                : readout;
            UiText.Set(_targetLabel, target.Label);
            // Out of range adds a suffix and marks the panel cold.
            UiText.Set(_targetMeta, target.InRange ? health : health + " · " + Strings.Target.OutOfRange);
            // Hull fill is only clamped below at zero, while the shield fill is clamped to 0–1.
            UiText.SetFill(_targetFill, Math.Max(0f, target.Fraction));
            UiText.SetFill(_targetShieldFill, Mathf.Clamp01(target.ShieldFraction));
            UiText.Toggle(_targetPanel, "is-cold", !target.InRange);
            _targetEffectShape = DrawEffects(_targetEffects, _targetEffectShape, target.Effects);
        }

        public void SetEffects(IReadOnlyList<EffectChip> rows)
        {
            _effectShape = DrawEffects(_effects, _effectShape, rows);
        }

        /// <summary>
        /// Draws effect chips into a container and returns the new signature, which the caller
        /// stores for the next call.
        /// </summary>
        static string DrawEffects(VisualElement into, string lastShape, IReadOnlyList<EffectChip> rows)
        {
            // Null is treated as no effects.
            rows ??= Array.Empty<EffectChip>();
            UiText.Show(into, rows.Count > 0);
            // An empty list hides the container and returns "", so the next non-empty list
            // rebuilds.
            if (rows.Count == 0) return "";
            // Rebuilt only when the set changes; otherwise only the times tick.
            string shape = string.Join("|", rows.Select(r => $"{r.Id}:{r.Stacks}"));
            if (shape != lastShape)
            {
                into.Clear();
                foreach (var row in rows)
                {
                    var chip = EffectChipElement(row);
                    into.Add(chip);
                    UiText.Set(chip.Q<Label>(null, "effect__name"), chip.Q<Label>(null, "effect__name").text);
                }
                return shape;
            }
            // With an unchanged set, only the remaining-time labels are rewritten, matched to
            // chips by position.
            for (int i = 0; i < rows.Count && i < into.childCount; i++)
            {
                if (into[i].Q<Label>(null, "effect__time") is Label time)
                    UiText.Set(time, $"{Strings.Fixed(rows[i].SecondsLeft, 1)}s");
            }
            return shape;
        }

        /// <summary>
        /// Builds one chip: a mark, a name, a stack count when above one, and a time label rounded
        /// to one decimal.
        /// </summary>
        static VisualElement EffectChipElement(EffectChip row)
        {
            var chip = new VisualElement { pickingMode = PickingMode.Ignore };
            chip.AddToClassList("effect");
            UiText.Toggle(chip, "is-boon", row.Boon);
            var def = Rules.EffectById(row.Id);
            var sign = new MarkIcon(Marks.ForEffect(row.Id, def?.Kind)) { strokeWidth = 3f };
            sign.AddToClassList("effect__mark");
            chip.Add(sign);
            var name = new Label { pickingMode = PickingMode.Ignore };
            name.AddToClassList("effect__name");
            // The name comes from the effects table first, then the row's fallback label, then the
            // raw id.
            name.text = Strings.Effects.TryGetValue(row.Id, out var said) ? said : row.FallbackLabel ?? row.Id;
            chip.Add(name);
            if (row.Stacks > 1)
            {
                var count = new Label($"×{row.Stacks}") { pickingMode = PickingMode.Ignore };
                count.AddToClassList("effect__stacks");
                chip.Add(count);
            }
            var time = new Label(Strings.Fixed(row.SecondsLeft, 1) + "s") { pickingMode = PickingMode.Ignore };
            time.AddToClassList("effect__time");
            chip.Add(time);
            return chip;
        }

        public void SetAlly(int? id, string name, string shipClass = null)
        {
            // The tag is updated only when an ally is given; it shows the class label, or the
            // supporting text for an unknown class.
            if (id is not null) UiText.Set(_allyTag,
                Strings.Classes.TryGetValue(shipClass ?? "", out var c) ? c.Label : Strings.Hud.Supporting);
            // The group button comes back for each new ally.
            _allyGroupOff = false;
            // With no ally, the id becomes -1 and the name null, which hides the group button in
            // RenderAllyGroup.
            _allyId = id ?? -1;
            _allyNameText = id is null ? null : name;
            UiText.Show(_allyPanel, id is not null);
            if (id is not null) UiText.Set(_allyName, name);
            RenderAllyGroup();
        }

        public void SetGroupSector(string sectorId) { _groupSector = sectorId ?? ""; }

        public void SetGroup(GroupView group, int self, GroupInvite invite = null)
        {
            // Group and self id are stored before RenderAllyGroup, which reads both.
            _group = group;
            _selfId = self;
            RenderAllyGroup();

            // The panel shows for a group, an invite, or both; the header, leave and disband parts
            // need a group, and disband also needs us to be leader.
            UiText.Show(_groupPanel, group is not null || invite is not null);
            UiText.Show(_groupInvite, invite is not null);
            if (invite is not null) UiText.Set(_groupInviteText, Strings.Hud.Group.Invited(invite.FromName));
            UiText.Show(_groupHead, group is not null);
            UiText.Show(_groupLeave, group is not null);
            UiText.Show(_groupDisband, group is not null && group.Leader == self);

            // Rows are rebuilt from scratch on each call, in three steps: other members, then away
            // names, then a placeholder if there were no rows.
            _groupList.Clear();
            if (group is null) return;
            // lead means the local player leads, which puts a kick button on each row.
            bool lead = group.Leader == self;
            UiText.Set(_groupTitle, lead ? $"{Strings.Hud.Group.Title} · {Strings.Hud.Group.YouLead}" : Strings.Hud.Group.Title);

            void AddRow(int id, string name, bool leader, float hull, float shield, string shipClass, string sectorId, string sectorLabel)
            {
                var row = new VisualElement { pickingMode = PickingMode.Ignore };
                row.AddToClassList("group__row");
                // "is-first" goes on whichever row is added first, member or away.
                UiText.Toggle(row, "is-first", _groupList.childCount == 0);
                // A member at zero hull or below is marked down.
                UiText.Toggle(row, "is-down", hull <= 0);

                var ship = new Label(Strings.Hud.Group.ClassShort.TryGetValue(shipClass ?? "", out var v) ? v : "?")
                    { pickingMode = PickingMode.Ignore };
                ship.AddToClassList("group__class");
                row.Add(ship);

                var body = new VisualElement { pickingMode = PickingMode.Ignore };
                body.AddToClassList("group__body");
                row.Add(body);

                var head = new VisualElement { pickingMode = PickingMode.Ignore };
                head.AddToClassList("group__head");
                body.Add(head);

                var nameLabel = new Label(name) { pickingMode = PickingMode.Ignore };
                nameLabel.AddToClassList("group__name");
                head.Add(nameLabel);

                if (leader)
                {
                    var badge = new Label(Strings.Hud.Group.Leader) { pickingMode = PickingMode.Ignore };
                    badge.AddToClassList("group__tag");
                    head.Add(badge);
                }
                if (lead)
                {
                    // The kick sends the member's id; the name is not included.
                    var kick = new Button(() => Raise(GroupActionKind.Kick, id: id)) { text = "×" };
                    kick.AddToClassList("group__kick");
                    _tooltip.Attach(kick, () => Strings.Hud.Group.Kick);
                    head.Add(kick);
                }
                string classText = Strings.Hud.Group.ClassName(shipClass);
                // A member is elsewhere when their sector differs from the one given to
                // SetGroupSector. For example, with class text "Scout" and label "A-1", the line
                // reads "Scout · A-1".
                bool elsewhere = sectorId != _groupSector;
                if (elsewhere && !string.IsNullOrEmpty(sectorLabel))
                    classText = string.IsNullOrEmpty(classText) ? sectorLabel : classText + " · " + sectorLabel;
                if (!string.IsNullOrEmpty(classText))
                {
                    var where = new Label(classText) { pickingMode = PickingMode.Ignore };
                    where.AddToClassList("group__where");
                    UiText.Toggle(where, "is-away", elsewhere);
                    body.Add(where);
                }

                var bars = new VisualElement { pickingMode = PickingMode.Ignore };
                bars.AddToClassList("group__bars");
                bars.Add(Bar("group__bar--hull", Strings.Hud.Group.Hull, hull));
                bars.Add(Bar("group__bar--shield", Strings.Hud.Group.Shield, shield));
                body.Add(bars);
                _groupList.Add(row);
            }

            // The local player gets no row of their own; see IsSelf.
            foreach (var m in group.Members) if (!IsSelf(m))
                    AddRow(m.Id, m.Name, m.Id == group.Leader, m.Hull, m.Shield, m.ShipClass, m.SectorId, m.SectorLabel);
            // Away entries are bare names, drawn as down and offline with no bars or kick button.
            foreach (string away in group.Away)
            {
                var row = new VisualElement { pickingMode = PickingMode.Ignore };
                row.AddToClassList("group__row");
                row.AddToClassList("is-down");
                UiText.Toggle(row, "is-first", _groupList.childCount == 0);
                var mark = new Label("–") { pickingMode = PickingMode.Ignore };
                mark.AddToClassList("group__class");
                row.Add(mark);
                var body = new VisualElement { pickingMode = PickingMode.Ignore };
                body.AddToClassList("group__body");
                row.Add(body);
                var nameLabel = new Label(away) { pickingMode = PickingMode.Ignore };
                nameLabel.AddToClassList("group__name");
                body.Add(nameLabel);
                var offline = new Label(Strings.Hud.Group.Offline) { pickingMode = PickingMode.Ignore };
                offline.AddToClassList("group__where");
                offline.AddToClassList("is-away");
                body.Add(offline);
                _groupList.Add(row);
            }
            if (_groupList.childCount == 0)
            {
                var alone = new Label(Strings.Hud.Group.Alone) { pickingMode = PickingMode.Ignore };
                alone.AddToClassList("group__empty");
                _groupList.Add(alone);
            }

            // Builds a labelled bar whose fill is set from the share given.
            VisualElement Bar(string kind, string label, float share)
            {
                var row = new VisualElement { pickingMode = PickingMode.Ignore };
                row.AddToClassList("group__barline");
                var caption = new Label(label) { pickingMode = PickingMode.Ignore };
                caption.AddToClassList("group__barname");
                row.Add(caption);
                var bar = new VisualElement { pickingMode = PickingMode.Ignore };
                bar.AddToClassList("group__bar");
                bar.AddToClassList(kind);
                var fill = new VisualElement { pickingMode = PickingMode.Ignore };
                fill.AddToClassList("group__bar-fill");
                bar.Add(fill);
                UiText.SetFill(fill, share);
                row.Add(bar);
                return row;
            }
        }

        // Matched by id, and by our pilot name only when no member carries our id.
        bool IsSelf(GroupMemberView member)
        {
            // An id match is enough.
            if (member.Id == _selfId) return true;
            // The name fallback applies only when no member carries our id, for example while our
            // id is still -1, so a pilot who shares our name is not hidden once our id is known.
            if (_group == null || _group.Members.Any(m => m.Id == _selfId)) return false;
            return SameName(member.Name, _pilotNameText);
        }

        // Equal after trimming, ignoring case.
        static bool SameName(string a, string b) =>
            !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b)
                                     && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        void RenderAllyGroup()
        {
            string verb = null;
            // No label is shown without an ally, or after DismissAllyGroup.
            if (_allyNameText != null && !_allyGroupOff)
            {
                // Outside a group the button offers to create one. Inside, it offers an invite
                // only when we lead, the group is below the catalog maximum, and the ally is not
                // already a member by id or name.
                if (_group == null) verb = Strings.Hud.Group.Create;
                else if (_group.Leader == _selfId && _group.Members.Count < UiCatalog.GroupMax && !IsMember(_allyId, _allyNameText))
                    verb = Strings.Hud.Group.Invite;
            }
            UiText.Show(_allyGroup, verb != null);
            if (verb != null) UiText.Set(_allyGroup, verb);
        }

        public void DismissAllyGroup() { _allyGroupOff = true; RenderAllyGroup(); }

        /// <summary>
        /// Membership matches by id or by trimmed, case-insensitive name.
        /// </summary>
        bool IsMember(int id, string name) =>
            _group != null && _group.Members.Any(m => m.Id == id || SameName(m.Name, name));

        // Title and wave, the lives pips, the phase, and the leave actions.
        void BuildStarPortal()
        {
            // The panel is built in code and added to the HUD root, hidden until SetStarPortal
            // gets a run.
            _star = new VisualElement { name = "star-portal", pickingMode = PickingMode.Ignore };
            _star.AddToClassList("panel");
            _star.AddToClassList("panel--starportal");

            var head = new VisualElement { pickingMode = PickingMode.Ignore };
            head.AddToClassList("starportal__head");
            _starTitle = new Label { pickingMode = PickingMode.Ignore };
            _starTitle.AddToClassList("starportal__title");
            _starWave = new Label { pickingMode = PickingMode.Ignore };
            _starWave.AddToClassList("starportal__wave");
            head.Add(_starTitle);
            head.Add(_starWave);
            _star.Add(head);

            var lives = new VisualElement { pickingMode = PickingMode.Ignore };
            lives.AddToClassList("starportal__lives");
            var word = new Label { pickingMode = PickingMode.Ignore };
            word.AddToClassList("starportal__lives-label");
            UiText.Set(word, Strings.StarPortal.HudLives);
            lives.Add(word);
            _starPips = new VisualElement { pickingMode = PickingMode.Ignore };
            _starPips.AddToClassList("starportal__pips");
            lives.Add(_starPips);
            _star.Add(lives);

            _starPhase = new Label { pickingMode = PickingMode.Ignore };
            _starPhase.AddToClassList("starportal__phase");
            _star.Add(_starPhase);

            // The two leave actions side by side, break first.
            var actions = new VisualElement();
            actions.AddToClassList("starportal__actions");
            _starBreak = new Button { text = Strings.StarPortal.Break };
            _starBreak.AddToClassList("starportal__leave");
            _starBreak.AddToClassList("starportal__break");
            // Break opens the yes/no question instead of raising an event.
            _starBreak.clicked += () => AskStarBreak(true);
            actions.Add(_starBreak);
            _starLeave = new Button();
            _starLeave.AddToClassList("starportal__leave");
            _starLeave.clicked += PressStarLeave;
            actions.Add(_starLeave);
            _star.Add(actions);

            // Breaking asks first, with a yes and a no.
            _starAsk = new VisualElement();
            _starAsk.AddToClassList("starportal__ask");
            var question = new Label { pickingMode = PickingMode.Ignore };
            question.AddToClassList("starportal__ask-text");
            UiText.Set(question, Strings.StarPortal.BreakAsk);
            _starAsk.Add(question);
            var choices = new VisualElement();
            choices.AddToClassList("starportal__actions");
            var yes = new Button { text = Strings.StarPortal.BreakYes };
            yes.AddToClassList("starportal__leave");
            yes.AddToClassList("starportal__yes");
            // Yes closes the question before raising the break event.
            yes.clicked += () => { AskStarBreak(false); PortalBreakPressed?.Invoke(); };
            choices.Add(yes);
            var no = new Button { text = Strings.StarPortal.BreakNo };
            no.AddToClassList("starportal__leave");
            no.clicked += () => AskStarBreak(false);
            choices.Add(no);
            _starAsk.Add(choices);
            _star.Add(_starAsk);
            UiText.Show(_starAsk, false);

            _hud.Add(_star);
            UiText.Show(_star, false);
        }

        // Unarmed or without confirmation it leaves; otherwise the first
        // press arms it, and it disarms itself after a while.
        void PressStarLeave()
        {
            // Without confirmation, or on the second press while armed, this disarms the button
            // and leaves.
            if (!_starLeaveConfirms || _starLeaveArmed)
            {
                DisarmStarLeave();
                PortalLeavePressed?.Invoke();
                return;
            }
            _starLeaveArmed = true;
            UiText.Toggle(_starLeave, "is-armed", true);
            UiText.Set(_starLeave, _starLeaveArmedText);
            // Any earlier disarm timer is paused so the new LeaveArmedMs window starts fresh.
            _starDisarm?.Pause();
            _starDisarm = _starLeave.schedule.Execute(DisarmStarLeave).StartingIn(LeaveArmedMs);
        }

        void AskStarBreak(bool open)
        {
            _starAsking = open;
            // Opening the question disarms a pending leave, so the two actions cannot both be
            // half-done.
            if (open && _starLeaveArmed) DisarmStarLeave();
            UiText.Show(_starAsk, open);
        }

        void DisarmStarLeave()
        {
            // Disarming puts back the current leave label, which may have changed while the button
            // was armed.
            _starDisarm?.Pause();
            _starLeaveArmed = false;
            UiText.Toggle(_starLeave, "is-armed", false);
            UiText.Set(_starLeave, _starLeaveLabel);
        }

        public void SetStarPortal(StarPortalHud run)
        {
            UiText.Show(_star, run != null);
            // Leaving the run clears the armed and asking states.
            if (run == null)
            {
                if (_starLeaveArmed) DisarmStarLeave();
                if (_starAsking) AskStarBreak(false);
                return;
            }
            UiText.Set(_starTitle, run.Title);
            UiText.Set(_starWave, run.Wave);
            UiText.Set(_starPhase, run.Phase);
            // Exactly one tone class is set when the run's tone is one of these four, and none
            // otherwise.
            foreach (string tone in new[] { "pause", "fight", "done", "failed" })
                UiText.Toggle(_star, $"is-{tone}", run.Tone == tone);

            // At least one pip is always shown. Pips are added or removed to match the count, and
            // the first Lives of them are filled; for example, 2 of 3 gives two full and one
            // empty.
            int total = Math.Max(1, run.MaxLives);
            while (_starPips.childCount < total)
            {
                var pip = new VisualElement { pickingMode = PickingMode.Ignore };
                pip.AddToClassList("starportal__pip");
                _starPips.Add(pip);
            }
            while (_starPips.childCount > total) _starPips.RemoveAt(_starPips.childCount - 1);
            for (int i = 0; i < total; i++)
                UiText.Toggle(_starPips[i], "is-full", i < run.Lives);

            _starLeaveConfirms = run.LeaveConfirms;
            // The armed text is only read on the next arming press.
            _starLeaveArmedText = run.LeaveArmed;
            // A hidden break closes an open question.
            if (run.BreakHidden && _starAsking) AskStarBreak(false);
            // While the break question is open, both leave buttons are hidden.
            UiText.Show(_starLeave, !run.LeaveHidden && !_starAsking);
            UiText.Show(_starBreak, !run.BreakHidden && !_starAsking);
            // A changed label is written at once unless the button is armed; if armed,
            // DisarmStarLeave writes it later.
            if (_starLeaveLabel != run.Leave)
            {
                _starLeaveLabel = run.Leave;
                if (!_starLeaveArmed) UiText.Set(_starLeave, _starLeaveLabel);
            }
            // Nothing left to confirm disarms it.
            if (!run.LeaveConfirms && _starLeaveArmed) DisarmStarLeave();
        }

        public void SetDrill(DrillTally tally)
        {
            // Shown only while there is a tally with ships in it.
            bool booty = tally != null && tally.Total > 0;
            // A null tally or one with zero ships hides the panel.
            UiText.Show(_drillPanel, booty);
            if (!booty) return;
            UiText.Set(_drillDealt, Strings.Thousands(tally.Dealt));
            UiText.Set(_drillTaken, Strings.Thousands(tally.Taken));
            UiText.Set(_drillStanding, Strings.Drill.StandingOf(tally.Alive, tally.Total));
            UiText.Set(_drillClock, Strings.Drill.Clock(tally.Elapsed));
        }

        // The feed line, also kept in the journal while the HUD is live.
        public void Announce(string text, bool remember = true)
        {
            // Each call adds its own label, so several lines can be on screen at once.
            var entry = new Label { pickingMode = PickingMode.Ignore };
            entry.AddToClassList("killfeed__entry");
            _killfeed.Add(entry);
            UiText.Set(entry, text);
            // Two steps, so the class lands after the entry is laid out.
            entry.schedule.Execute(() => entry.AddToClassList("is-in")).StartingIn(20);
            // The entry starts fading at 2.1 s and is removed from the tree at 3 s.
            entry.schedule.Execute(() => entry.AddToClassList("is-out")).StartingIn(2100);
            entry.schedule.Execute(() => entry.RemoveFromHierarchy()).StartingIn(3000);

            // Passing remember as false shows the line without logging it.
            if (remember && _live) Record(text);
        }

        /// <summary>
        /// Adds the newest line at the front with the local time, then trims to JournalLimit, so
        /// the list runs newest first.
        /// </summary>
        void Record(string text)
        {
            string when = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            _journal.Insert(0, new JournalLine(when, text));
            if (_journal.Count > JournalLimit)
                _journal.RemoveRange(JournalLimit, _journal.Count - JournalLimit);
            JournalLineAdded?.Invoke();
        }

        public IReadOnlyList<JournalLine> JournalLines => _journal;

        public void SetRespawn(float? secondsLeft)
        {
            UiText.Show(_respawn, secondsLeft.HasValue);
            if (!secondsLeft.HasValue) return;
            UiText.Set(_respawnTitle, Strings.Hud.DestroyedTitle);
            // Seconds are rounded up, so 2.1 shows as 3 and 0.2 as 1.
            UiText.Set(_respawnSub, Strings.Hud.RebuildingIn(((long)Math.Ceiling(secondsLeft.Value)).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Each hit restarts the 60 ms timer, so rapid hits keep the flash on until 60 ms after the
        /// last one.
        /// </summary>
        public void FlashDamage()
        {
            _damageFlash.AddToClassList("is-hit");
            _flashOff?.Pause();
            _flashOff = _damageFlash.schedule.Execute(() => _damageFlash.RemoveFromClassList("is-hit")).StartingIn(60);
        }

        public void SetLowHull(bool low)
        {
            // Repeated calls with the same value do nothing.
            if (low == _lowHullOn) return;
            _lowHullOn = low;
            UiText.Toggle(_lowHull, "is-on", low);
            // Turning off clears the pulse at once instead of waiting for the next scheduler tick.
            if (!low) UiText.Toggle(_lowHull, "is-pulse", false);
        }

        public void SetHazardWarning(bool outside) { UiText.Show(_hazard, outside); }

        /// <summary>
        /// Sign-out and restart countdowns share one label, so the latest call sets its text, and a
        /// null from either hides it.
        /// </summary>
        public void SetSignOutCountdown(int? seconds)
        {
            UiText.Show(_restart, seconds.HasValue);
            if (seconds.HasValue) UiText.Set(_restart, Strings.Hud.SignOutCount(seconds.Value));
        }

        public void SetRestartCountdown(int? seconds)
        {
            UiText.Show(_restart, seconds.HasValue);
            if (seconds.HasValue) UiText.Set(_restart, Strings.Hud.Restart(seconds.Value));
        }

        /// <summary>
        /// One ability cap: its sweep, key label, lock label and tooltip text. SetAbilities
        /// positions it and updates its flags.
        /// </summary>
        sealed class AbilityCapView
        {
            public readonly VisualElement Root;
            public readonly CapSweep Sweep;
            readonly string _tip;
            readonly int _opensAt;
            /// <summary>
            /// Set by SetAbilities every update; the tip reads it.
            /// </summary>
            public bool Locked;

            // A locked cap's tip carries the lock's reason.
            public string Tip => Locked
                ? string.Join(" — ", new[] { _tip, Strings.Events.AbilityLocked(_opensAt) }
                    .Where(t => !string.IsNullOrEmpty(t)))
                : _tip;

            public AbilityCapView(AbilitySlot slot, int index)
            {
                Root = new VisualElement();
                Root.AddToClassList("ability");
                Sweep = new CapSweep();
                Root.Add(Sweep);
                // The first catalog keys label the caps; past the end of that list, a slot shows
                // its one-based number.
                var key = new Label(index < UiCatalog.AbilityKeys.Count
                    ? UiCatalog.AbilityKeys[index]
                    : (index + 1).ToString(CultureInfo.InvariantCulture)) { pickingMode = PickingMode.Ignore };
                key.AddToClassList("ability__key");
                Root.Add(key);
                // The level the cap opens at.
                _opensAt = UiCatalog.AbilityUnlockLevel(index);
                var lock_ = new Label(Strings.Depot.Grid.LevelMark(_opensAt)) { pickingMode = PickingMode.Ignore };
                lock_.AddToClassList("ability__lock");
                Root.Add(lock_);

                var name = Strings.AbilityName(slot.Id, slot.FallbackLabel);
                _tip = Strings.AbilityTips.TryGetValue(slot.Id, out var what)
                    ? $"{name} — {what}"
                    : name;
            }
        }

        /// <summary>
        /// One laser chip per grade. Its look and tooltip are recomputed on each Draw from held
        /// rounds, the selected and firing tiers, and salvo state.
        /// </summary>
        sealed class LaserChipView
        {
            public readonly Button Root;
            readonly LaserGrade _grade;
            readonly Label _rounds;
            readonly VisualElement _fill;
            /// <summary>
            /// Rebuilt on every Draw and read lazily by the tooltip.
            /// </summary>
            public string Tip;

            public LaserChipView(LaserGrade grade)
            {
                _grade = grade;
                Root = new Button();
                Root.AddToClassList("chip");
                Root.AddToClassList("chip--laser");
                VisualElement glyph = new VisualElement { pickingMode = PickingMode.Ignore };
                glyph.AddToClassList("chip__glyph");
                _fill = new VisualElement { pickingMode = PickingMode.Ignore };
                _fill.AddToClassList("laser__fill");
                glyph.Add(_fill);
                var art = new VisualElement { pickingMode = PickingMode.Ignore };
                art.AddToClassList("item-art");
                art.AddToClassList($"item-art--laser-lv-{grade.Tier}");
                glyph.Add(art);
                Root.Add(glyph);
                _rounds = new Label { pickingMode = PickingMode.Ignore, text = "" };
                _rounds.AddToClassList("laser__rounds");
                Root.Add(_rounds);
                var key = new Label(LaserKeyLabel(grade.Tier)) { pickingMode = PickingMode.Ignore };
                key.AddToClassList("chip__key");
                Root.Add(key);
            }

            /// <summary>
            /// Lit chips use the grade colour at full alpha, and others at 102/255 alpha. The
            /// background gets a faint grade tint only when lit with rounds left; otherwise it is a
            /// fixed dark colour.
            /// </summary>
            void Paint(bool lit, bool empty)
            {
                // The grade's colour for the border, faded while idle.
                var colour = _grade.Colour;
                var idle = lit ? colour : new Color(colour.r, colour.g, colour.b, 102f / 255f);
                Root.style.borderTopColor = idle;
                Root.style.borderBottomColor = idle;
                Root.style.borderLeftColor = idle;
                Root.style.borderRightColor = idle;
                Root.style.backgroundColor = lit && !empty
                    ? new Color(colour.r, colour.g, colour.b, 0.16f)
                    : new Color(15f / 255f, 31f / 255f, 48f / 255f, 1f);
            }

            public void Draw(int held, int selected, int firing, float salvoWait = 0f, bool salvoArmed = false)
            {
                // The salvo fill shows only for grades with a cooldown, while a wait remains and
                // rounds are held.
                bool ticking = _grade.Cooldown is not null && salvoWait > 0f && held > 0;
                // A cooldown grade is also lit while a salvo is armed, even if it is not the
                // selected tier.
                bool lit = _grade.Tier == selected || (_grade.Cooldown is not null && salvoArmed);
                // "is-firing" marks a tier that is firing in place of the selected one.
                bool firingNow = _grade.Tier == firing && firing != selected;
                bool empty = held <= 0;
                UiText.Toggle(Root, "is-selected", lit);
                UiText.Toggle(Root, "is-firing", firingNow);
                UiText.Toggle(Root, "is-empty", empty);
                Paint(lit || firingNow, empty);
                _rounds.text = CompactCount(held);
                _fill.style.display = ticking ? DisplayStyle.Flex : DisplayStyle.None;
                // The fill rises as the wait runs down; for example, a 10 s cooldown with 2.5 s
                // left is 75%.
                if (ticking)
                    _fill.style.height = Length.Percent(
                        Mathf.Clamp01(1f - salvoWait / (float)_grade.Cooldown.Value) * 100f);
                // Tip lines are the damage or drain line, the held count, then the price or a
                // not-sold line, with salvo, fallback and key lines added after.
                var lines = new List<string>
                {
                    _grade.Drain
                        ? Loc.F("hud.laserTip.drain", "{{label}} · kalkan çeker %{{percent}}: cana ve kalkana hasar vermez, hedefin kalkanını senin kalkanına aktarır",
                            ("label", _grade.Label), ("percent", Strings.Fixed(_grade.Multiplier * 100f, 0)))
                        : Loc.F("hud.laserTip.damage", "{{label}} · hasar %{{percent}}", ("label", _grade.Label),
                            ("percent", Strings.Fixed(_grade.Multiplier * 100f, 0))),
                    Loc.F("hud.laserTip.held", "Elde: {{held}} mermi · her atış 1 mermi", ("held", Strings.Thousands(held))),
                    _grade.Price is { } price
                        ? Loc.F("hud.laserTip.price", "Market: {{price}} ★ / adet", ("price", price))
                        : Loc.T("hud.laserTip.notSold", "Satılmaz: özel görevlerden kazanılır"),
                };
                if (_grade.Cooldown is { } cool)
                    lines.Add(Loc.F("hud.laserTip.salvo", "Basınca bir salvo atar, sonra seçili lazere döner; en az {{seconds}} saniye arayla", ("seconds", Strings.Fixed(cool, 0))));
                if (firingNow)
                    lines.Add(Loc.T("hud.laserTip.fallback", "Seçilen bittiği için bu ateşleniyor"));
                lines.Add(Loc.F("hud.laserTip.key", "Tuş: {{key}}", ("key", LaserKeyLabel(_grade.Tier))));
                Tip = string.Join("\n", lines);
            }

            // Counts from a thousand up are shortened to "k".
            static string CompactCount(int value)
            {
                // Below a thousand, the count is shown as is, with negatives shown as 0.
                if (value < 1000) return Math.Max(0, value).ToString(CultureInfo.InvariantCulture);
                // Truncates to one decimal of thousands, with a comma as the separator; for
                // example, 1299 gives "1,2k" and 123456 gives "123k" once the value reaches 100.
                double rounded = Math.Floor(value / 100d) / 10d;
                string text = rounded >= 100d
                    ? Math.Round(rounded).ToString("0", CultureInfo.InvariantCulture)
                    : rounded.ToString("0.#", CultureInfo.InvariantCulture).Replace('.', ',');
                return text + "k";
            }
        }

        /// <summary>
        /// One side-module chip with a cooldown fill, art, time label and key label; SetSideModules
        /// drives it.
        /// </summary>
        sealed class ModuleChipView
        {
            public readonly Button Root;
            readonly VisualElement _fill;
            readonly VisualElement _art;
            string _artClass;
            readonly Label _time;
            public string Tip = "";

            public ModuleChipView(string key)
            {
                Root = new Button();
                Root.AddToClassList("chip");
                Root.AddToClassList("chip--side");
                _fill = new VisualElement { pickingMode = PickingMode.Ignore };
                _fill.AddToClassList("chip__fill");
                Root.Add(_fill);
                _art = new VisualElement { pickingMode = PickingMode.Ignore };
                _art.AddToClassList("item-art");
                _art.AddToClassList("chip__art--side");
                Root.Add(_art);
                _time = new Label { pickingMode = PickingMode.Ignore };
                _time.AddToClassList("chip__time");
                Root.Add(_time);
                var shortLabel = new Label(key) { pickingMode = PickingMode.Ignore };
                shortLabel.AddToClassList("chip__key");
                Root.Add(shortLabel);
            }

            public void Draw(SideModuleSlot slot, bool rebuilt, string id)
            {
                // The art class and lock state change only on a rebuild.
                if (rebuilt)
                {
                    if (_artClass is not null) _art.RemoveFromClassList(_artClass);
                    // A null id falls back to a fixed art class; the old class is removed first so
                    // only one art class stays applied.
                    _artClass = $"item-art--{id ?? "md-esd"}";
                    _art.AddToClassList(_artClass);
                    UiText.Toggle(Root, "is-locked", !slot.Owned);
                }
                Tip = slot.Tip;
                // Cooling means owned with some wait left; owned and not cooling is "is-ready".
                bool cooling = slot.Owned && slot.WaitShare > 0f;
                UiText.Toggle(Root, "is-ready", slot.Owned && !cooling);
                UiText.Toggle(Root, "is-cold", cooling);
                float share = slot.Owned ? Mathf.Clamp01(slot.WaitShare) : 0f;
                // The fill scales vertically by the wait share; for example, 0.25 shows a
                // quarter-height fill. Unowned slots show none.
                _fill.style.scale = new Scale(new Vector3(1f, share, 1f));
                // Write only on change.
                if (_time.text != slot.TimeText) _time.text = slot.TimeText ?? "";
            }
        }
    }
}
