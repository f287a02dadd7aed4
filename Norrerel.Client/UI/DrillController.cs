/*
 * Drives a gunnery drill panel and a separate frame-rate readout. DrillController keeps the
 * pilot's chosen count and spawn level for each catalogue rival, turns them into start or stop
 * commands through the DrillRequested event, and draws the live tally from the server. SetDrill,
 * SetTally and SetInArena may arrive at any time; they are stored, but the panel is redrawn only
 * while it is open, and Toggle adopts the stored drill and redraws on opening. FpsLabel smooths
 * the per-frame rate and draws it with the current quality level through the immediate-mode GUI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// The gunnery drill panel: the pilot picks a mix of rivals and the level each is spawned at, asks for
    /// the drill to start or stop, and a live tally of the pilot's shooting is shown on the board.
    /// The panel is built once and only re-drawn while it is open.
    /// </summary>
    public sealed class DrillController
    {
        public event Action<DrillCommand> DrillRequested;
        public event Action<bool> OpenChanged;

        private readonly VisualElement _panel;
        private readonly VisualElement _roster;
        private readonly Label _total;
        private readonly Label _notice;
        private readonly VisualElement _board;
        private readonly Button _start;
        private readonly Button _clear;
        private readonly Toggle _respawn;
        private bool _open;
        private bool _inArena;
        private DrillSpec _drill;
        private Norrerel.Shared.DrillTally _tally;
        /// <summary>
        /// Wanted count per rival id; a rival with no entry counts as zero, and Adjust removes
        /// entries that fall to zero so Total sums only set counts.
        /// </summary>
        private readonly Dictionary<string, int> _wanted = new Dictionary<string, int>();
        /// <summary>
        /// Spawn level per rival id. Adopt does not clear it, so stepped levels survive a close and
        /// reopen unless the server's drill names a level for that rival.
        /// </summary>
        private readonly Dictionary<string, int> _levels = new Dictionary<string, int>();
        private readonly Dictionary<string, Label> _counters = new Dictionary<string, Label>();
        private readonly Dictionary<string, Label> _sheets = new Dictionary<string, Label>();
        private readonly Dictionary<string, Label> _fits = new Dictionary<string, Label>();
        private readonly Dictionary<string, Label> _levelValues = new Dictionary<string, Label>();
        private readonly Dictionary<string, Label> _boardValues = new Dictionary<string, Label>();
        private readonly HudTooltip _tooltip;
        /// <summary>
        /// The catalogue ids joined with '|' when the roster rows were last built; BuildRoster
        /// compares against it to skip rebuilding.
        /// </summary>
        private string _rosterShape = "";

        // The player's own estimated loadout. A rival's level defaults to this pilot's level when none
        // of its own is named.
        private RivalPilot _ownPilot = new RivalPilot { Level = 1, Weapon = 1, Kit = 1 };

        public DrillController(VisualElement root)
        {
            _panel = UiBuild.Need<VisualElement>(root, "drill");
            _roster = UiBuild.Need<VisualElement>(root, "drill-roster");
            _total = UiBuild.Need<Label>(root, "drill-total");
            _board = UiBuild.Need<VisualElement>(root, "drill-board");
            _notice = UiBuild.Need<Label>(root, "drill-notice");
            _start = UiBuild.Need<Button>(root, "drill-start");
            _clear = UiBuild.Need<Button>(root, "drill-clear");
            _respawn = UiBuild.Need<Toggle>(root, "drill-respawn");
            UiText.ApplyStaticText(_panel);

            // The tooltip is stored in _tooltip before any Render, because BuildRoster attaches
            // level-stepper tips through that field.
            var tooltip = new HudTooltip(UiBuild.Need<VisualElement>(root, "drill-tooltips"));
            var close = UiBuild.Need<Button>(root, "drill-close");
            close.clicked += Close;
            tooltip.Attach(close, () => Strings.Drill.Close);
            _start.clicked += Begin;
            _clear.clicked += () =>
            {
                // Stop is sent even when no drill is known; the button is only disabled by Render
                // when _drill is null.
                Raise(new DrillActionStop());
                Notice(Strings.Drill.Stopped);
            };

            // 'Mine': sets every rival's level back to the pilot's own estimated level.
            var mine = UiBuild.Need<Button>(root, "drill-mine");
            tooltip.Attach(mine, () => Strings.Drill.Pilot.MineTip);
            mine.clicked += () =>
            {
                // Overwrites every catalogue rival's level, including ones the server's drill had
                // set.
                var others = (int)_ownPilot.Level;
                foreach (var rival in Rules.DrillCatalogue) _levels[rival.Id] = others;
                Render();
            };

            _tooltip = tooltip;
            // The board cells are built once here; unlike the roster they are never rebuilt.
            BuildBoard();
            UiText.Show(_panel, false);
        }

        /// <summary>Closes the panel on the way out of the arena.</summary>
        public void SetInArena(bool inArena)
        {
            _inArena = inArena;
            // Closing through Close also raises OpenChanged(false).
            if (!inArena && _open) Close();
        }

        public void SetDrill(DrillSpec spec)
        {
            _drill = spec;
            // While closed the spec is only stored; Toggle adopts it on the next opening.
            if (!_open) return;
            Adopt(spec);
            Render();
        }

        public void SetTally(Norrerel.Shared.DrillTally tally)
        {
            _tally = tally;
            // A tally that arrives while closed is still drawn on opening, since Toggle calls
            // Render, which ends with DrawBoard.
            if (_open) DrawBoard();
        }

        /// <summary>Keep the freshest own-stats estimate.</summary>
        public void SetOwnPilot(RivalPilot pilot) => _ownPilot = pilot ?? _ownPilot;

        public bool IsOpen => _open;

        public void Toggle()
        {
            // Closing is allowed anywhere, but opening needs the arena.
            if (_open) { Close(); return; }
            if (!_inArena) return;
            Adopt(_drill);
            _open = true;
            UiText.Show(_panel, true);
            Render();
            OpenChanged?.Invoke(true);
        }

        public void Close()
        {
            // The guard keeps OpenChanged(false) from being raised twice.
            if (!_open) return;
            _open = false;
            UiText.Show(_panel, false);
            OpenChanged?.Invoke(false);
        }

        private void Raise(DrillAction action)
            => DrillRequested?.Invoke(new DrillCommand { Act = action });

        // ---------- roster ----------

        /// <summary>The server's word (a drill may already be running) becomes the panel's starting point.</summary>
        private void Adopt(DrillSpec spec)
        {
            // Counts are replaced wholesale by the spec's entries; a null spec or null entry list
            // leaves every count at zero.
            _wanted.Clear();
            if (spec?.Entries != null)
                foreach (var entry in spec.Entries) _wanted[entry.Id] = (int)entry.Count;
            _respawn.SetValueWithoutNotify(spec?.Respawn == true);
            // Catalogue rivals without a level yet get the pilot's own level; existing levels are
            // kept.
            var ownLevel = (int)_ownPilot.Level;
            foreach (var rival in Rules.DrillCatalogue)
                if (!_levels.ContainsKey(rival.Id)) _levels[rival.Id] = ownLevel;
            if (spec?.Entries != null)
                foreach (var entry in spec.Entries)
                    if ((entry.Level ?? spec.Pilot?.Level) is { } level) _levels[entry.Id] = (int)level;
        }

        /// <summary>The level the named rival will be spawned at: the stepper's value, or the own-pilot estimate.</summary>
        private int LevelOf(string id) => _levels.TryGetValue(id, out var level) ? level : (int)_ownPilot.Level;

        private int Total => _wanted.Values.Sum();

        /// <summary>
        /// Entries follow catalogue order, and ids in _wanted that are not in the catalogue are
        /// left out.
        /// </summary>
        private void Begin()
        {
            var entries = new List<DrillEntry>();
            foreach (var rival in Rules.DrillCatalogue)
            {
                var count = _wanted.TryGetValue(rival.Id, out var wanted) ? wanted : 0;
                if (count > 0) entries.Add(new DrillEntry { Id = rival.Id, Count = count, Level = LevelOf(rival.Id) });
            }
            // With nothing selected, Start acts as Stop.
            if (entries.Count == 0) { Raise(new DrillActionStop()); Notice(Strings.Drill.Stopped); return; }
            Raise(new DrillActionStart { Entries = entries, Respawn = _respawn.value, Pilot = _ownPilot });
            Notice(Strings.Drill.Started(Total));
        }

        private void Adjust(string id, int delta)
        {
            var current = _wanted.TryGetValue(id, out var wanted) ? wanted : 0;
            // Room is what the 24-rival total leaves once this rival's current count is set aside.
            // Example: total 20, this rival at 3, +1: room = 24 − 17 = 7, next = min(12, 7, 4) =
            // 4. With the total already at 24 and this rival at 5, room is 5, so +1 stays 5.
            var room = 24 - (Total - current);
            // Clamps to 0 below and to the lower of the per-rival cap of 12 and the room above.
            var next = Math.Max(0, Math.Min(Math.Min(12, room), current + delta));
            if (next == 0) _wanted.Remove(id); else _wanted[id] = next;
            Render();
        }

        /// <summary>Steps one rival's own level, kept between 1 and 30.</summary>
        private void AdjustLevel(string id, int delta)
        {
            // Example: a rival at 30 stepped +1 stays 30; at 1 stepped −1 stays 1.
            _levels[id] = Math.Max(1, Math.Min(30, LevelOf(id) + delta));
            Render();
        }

        private void BuildRoster()
        {
            var shape = string.Join("|", Rules.DrillCatalogue.Select(r => r.Id));
            // Rows are rebuilt only when the catalogue's ids or their order change, so steppers
            // survive ordinary redraws.
            if (shape == _rosterShape) return;
            _rosterShape = shape;
            // All row label maps are cleared with the rows so no label from a discarded row is
            // written again.
            _roster.Clear();
            _counters.Clear();
            _sheets.Clear();
            _fits.Clear();
            _levelValues.Clear();
            foreach (var rival in Rules.DrillCatalogue)
            {
                var id = rival.Id;
                var row = UiBuild.Div("drill__row");
                var text = UiBuild.Div("drill__text");
                text.Add(UiBuild.Text(rival.Label, "drill__name"));
                var sheet = UiBuild.Text("", "drill__sheet");
                _sheets[id] = sheet;
                text.Add(sheet);
                var fit = UiBuild.Text("", "drill__fit");
                _fits[id] = fit;
                text.Add(fit);
                row.Add(text);

                // Level stepper.
                var levelStep = UiBuild.Div("drill__stepper", "drill__stepper--level");
                _tooltip.Attach(levelStep, () => Strings.Drill.Pilot.LevelTip);
                // The id local is captured per iteration, so each button steps its own rival.
                levelStep.Add(UiBuild.Btn("−", () => AdjustLevel(id, -1), "drill__step"));
                var levelValue = UiBuild.Text("", "drill__count", "drill__level");
                _levelValues[id] = levelValue;
                levelStep.Add(levelValue);
                levelStep.Add(UiBuild.Btn("+", () => AdjustLevel(id, +1), "drill__step"));
                row.Add(levelStep);

                // Count stepper.
                var step = UiBuild.Div("drill__stepper");
                step.Add(UiBuild.Btn("−", () => Adjust(id, -1), "drill__step"));
                var count = UiBuild.Text("0", "drill__count");
                _counters[id] = count;
                step.Add(count);
                step.Add(UiBuild.Btn("+", () => Adjust(id, +1), "drill__step"));
                row.Add(step);
                _roster.Add(row);
            }
        }

        private void BuildBoard()
        {
            // The id keys here are the ones DrawBoard writes through Set; a key missing on either
            // side is silently skipped.
            foreach (var (id, label) in new[]
            {
                ("dealt", Strings.Drill.Board.Dealt), ("dps", Strings.Drill.Board.Dps), ("taken", Strings.Drill.Board.Taken), ("incoming", Strings.Drill.Board.Incoming),
                ("accuracy", Strings.Drill.Board.Accuracy), ("kills", Strings.Drill.Board.Kills), ("deaths", Strings.Drill.Board.Deaths), ("standing", Strings.Drill.Board.Standing),
                ("elapsed", Strings.Drill.Board.Elapsed),
            })
            {
                var cell = UiBuild.Div("drill__stat");
                cell.Add(UiBuild.Upper(label, "drill__key"));
                // The dash is the empty-board placeholder that DrawBoard also restores when there
                // is no tally.
                var value = UiBuild.Text("—", "drill__value");
                _boardValues[id] = value;
                cell.Add(value);
                _board.Add(cell);
            }
        }

        // ---------- drawing ----------

        private void Notice(string text) => _notice.text = text ?? "";

        private void Render()
        {
            // Runs first so the counter, sheet, fit and level maps hold the current catalogue's
            // labels before they are written.
            BuildRoster();
            foreach (var (id, label) in _counters)
            {
                var wanted = _wanted.TryGetValue(id, out var n) ? n : 0;
                label.text = wanted.ToString(CultureInfo.InvariantCulture);
                // The is-set class marks rivals with a nonzero count.
                UiText.Toggle(label, "is-set", wanted > 0);
            }
            foreach (var rival in Rules.DrillCatalogue)
                if (_sheets.TryGetValue(rival.Id, out var sheet) && Rules.HullOfRival(rival) is { } hull)
                {
                    var level = LevelOf(rival.Id);
                    // The rival's stats as flown at this level, then the estimated loadout behind them.
                    var estimate = Rules.EstimatePilot(level);
                    var flown = Rules.RivalFlownBy(rival, hull, estimate);
                    var line = Strings.Drill.Sheet(flown.MaxHealth, flown.Pilot?.MaxShield ?? 0, flown.Weapon?.Damage ?? 0);
                    // An unknown or null ship class falls back to the raw class value.
                    sheet.text = $"{(Rules.ClassLabel.TryGetValue(hull.ShipClass ?? "", out var classLabel) ? classLabel : hull.ShipClass)} · {line}";
                    if (_levelValues.TryGetValue(rival.Id, out var levelValue))
                        levelValue.text = Strings.Drill.Pilot.LevelShort(level);
                    if (_fits.TryGetValue(rival.Id, out var fit))
                        fit.text = Strings.Drill.Pilot.Estimate((int)estimate.Weapon, (int)estimate.Kit);
                }
            UiText.Set(_total, Strings.Drill.Total(Total, 24));
            // With a known drill, Start is labelled Restart and Clear is enabled.
            UiText.Set(_start, _drill != null ? Strings.Drill.Restart : Strings.Drill.Start);
            _clear.SetEnabled(_drill != null);
            // Outside the arena the arena-only notice always overwrites; inside, the hint only
            // fills an empty notice, so Started or Stopped messages stay visible.
            if (!_inArena) Notice(Strings.Drill.ArenaOnly);
            else if (string.IsNullOrEmpty(_notice.text)) Notice(Strings.Drill.Hint);
            DrawBoard();
        }

        private void DrawBoard()
        {
            // Only write a slot whose text changed.
            void Set(string id, string text)
            {
                if (_boardValues.TryGetValue(id, out var label) && label.text != text) label.text = text;
            }
            var tally = _tally;
            // A missing tally or one with a zero total resets every cell to the dash.
            if (tally == null || tally.Total == 0)
            {
                foreach (var label in _boardValues.Values) label.text = "—";
                return;
            }
            Set("dealt", StringsExtra.Count(tally.Dealt));
            Set("dps", StringsExtra.Count(Rules.DealtPerSecond(tally)));
            Set("taken", StringsExtra.Count(tally.Taken));
            Set("incoming", StringsExtra.Count(Rules.TakenPerSecond(tally)));
            // Accuracy is a fraction scaled to a whole percent, with halves rounded up, so 0.125
            // shows as 13%.
            Set("accuracy", $"{Math.Round(Rules.AccuracyOf(tally) * 100.0, MidpointRounding.AwayFromZero)}%");
            Set("kills", StringsExtra.Count(tally.Kills));
            Set("deaths", StringsExtra.Count(tally.Deaths));
            // Standing is shown as alive out of total.
            Set("standing", Strings.Drill.StandingOf((int)tally.Alive, (int)tally.Total));
            Set("elapsed", Strings.Drill.Clock(tally.Elapsed));
        }
    }

    /// <summary>
    /// The frame-rate readout: smoothed, so the number is readable rather than a flicker. Its style is
    /// created inside OnGUI, where GUI.skin is available.
    /// </summary>
    public class FpsLabel : MonoBehaviour
    {
        private float smoothed = 60f;
        private GUIStyle style;

        /// <summary>
        /// Exponential smoothing: each frame moves 5% toward the instant rate. Example: at 60 with
        /// a 20 ms frame (50 fps), the new value is 60 + 0.05 × (50 − 60) = 59.5.
        /// </summary>
        private void Update()
        {
            // unscaledDeltaTime: the readout ignores timeScale.
            smoothed = Mathf.Lerp(smoothed, 1f / Mathf.Max(Time.unscaledDeltaTime, 0.0001f), 0.05f);
        }

        private void OnGUI()
        {
            // Built once on the first OnGUI call; the font scales with screen height, so 1080 px
            // gives 1080 / 32 = 33 in integer division, while 600 px gives 18 and is raised to the
            // minimum of 22.
            style ??= new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.Max(22, Screen.height / 32),
                fontStyle = FontStyle.Bold,
            };
            // The colour is reapplied on every call, while the rest of the style is set only once.
            style.normal.textColor = Color.white;
            // The quality level's index selects its name from QualitySettings.names.
            GUI.Label(new Rect(16f, 12f, 1200f, 60f), $"{smoothed:0} FPS   ·   {QualitySettings.names[QualitySettings.GetQualityLevel()]}   ·   tıkla / dokun: gemi oraya uçar · tekerlek: yakınlaştır", style);
        }
    }
}
