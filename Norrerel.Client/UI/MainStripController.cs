/*
 * Draws a strip of module chips followed by harmful-effect chips under the given bar element. Draw
 * is called with ids, rows paired to ids by index, and effect rows. It rebuilds the chip elements
 * only when the list of module ids or harmful effect ids changes. Otherwise it updates fill, time,
 * count and tip on the existing boxes. The shared _boxes list holds module chips first, then
 * effect chips, in the same order as cells and banes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;
using static Norrerel.Client.UI.UiText;
using static Norrerel.Client.UI.StringsExtra;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// The three ready states. Open: a fill that drains with the time left, plus the clock beside it
    /// (or a bare full fill for a counter-driven module). Cold: a sweep that climbs as the cooldown
    /// runs out, plus the seconds count. Ready: a blank steady fill. Harmful effects follow the
    /// modules, each with its own draining fill, clock and stack count.
    /// </summary>
    public sealed class MainStripController
    {
        /// <summary>
        /// Ids in this set get no chip at all, though their row index is still used up.
        /// </summary>
        static readonly HashSet<string> OffStrip = new HashSet<string> { "mm-laser", "mm-rocket" };
        /// <summary>
        /// Used when rows is shorter than ids or holds null at that index; with Open and Cooldown
        /// at zero, the chip shows as ready unless its module is "always".
        /// </summary>
        static readonly MainView Blank = new MainView { Open = 0, Cooldown = 0, Level = 1 };
        readonly VisualElement _root;
        readonly ChipTip _tip = new ChipTip();
        readonly List<StripBox> _boxes = new List<StripBox>();
        /// <summary>
        /// Key of the last built layout; it is null at first, so the first Draw always builds.
        /// </summary>
        string _shape;

        public MainStripController(VisualElement mainbar)
        {
            _root = mainbar;
            _root.Add(_tip.Root);
            // The strip stays hidden until a Draw has at least one chip to show.
            Show(_root, false);
        }

        public void Draw(IReadOnlyList<string> ids, IReadOnlyList<MainView> rows, IReadOnlyList<EffectView> effects)
        {
            // Null lists count as empty, so a call with all nulls hides the strip.
            ids ??= System.Array.Empty<string>();
            rows ??= System.Array.Empty<MainView>();
            effects ??= System.Array.Empty<EffectView>();
            // Only effects that IsBoon rejects get a chip.
            var banes = effects.Where(row => !MainModuleText.IsBoon(row)).ToList();

            var cells = new List<(MainModuleDef M, MainView R)>();
            for (var i = 0; i < ids.Count; i++)
            {
                var id = ids[i];
                if (OffStrip.Contains(id)) continue;
                // Rows are matched by the index in ids, not in cells, so a skipped off-strip id
                // does not shift later rows.
                cells.Add((Rules.MainModuleById(id), i < rows.Count && rows[i] != null ? rows[i] : Blank));
            }

            // For example, modules mm-a and an unknown id with one bane "x" give "mm-a|?//x".
            // Timer values are not part of the key, so ticking time never rebuilds the elements.
            var shape = string.Join("|", cells.Select(m => m.M?.Id ?? "?")) + "//" + string.Join("|", banes.Select(r => r.D));
            if (shape != _shape)
            {
                _shape = shape;
                _tip.Hide();
                foreach (var box in _boxes) box.Root.RemoveFromHierarchy();
                _boxes.Clear();
                foreach (var cell in cells)
                {
                    // Modules whose trigger is "always" get the steady tone; all others get the
                    // window tone.
                    var trigger = cell.M?.Trigger == "always" ? "chip--steady" : "chip--window";
                    var box = new StripBox(Marks.ForMain(cell.M), trigger);
                    _boxes.Add(box);
                }
                foreach (var bane in banes)
                {
                    var def = Rules.EffectById(bane.D);
                    // The localized name wins, then the catalogue label, then the raw effect id.
                    var label = Strings.Effects.TryGetValue(bane.D, out var name) ? name : def?.Label ?? bane.D;
                    var box = new StripBox(MainModuleText.EffectMark(bane), "chip--bane");
                    box.Tip = $"{label}\n{StringsExtra.Strip.BaneNote}";
                    _boxes.Add(box);
                }
                foreach (var box in _boxes)
                {
                    // Each tip callback captures its own box, so it reads that box's Tip as later
                    // updates change it.
                    var held = box;
                    _root.Add(box.Root);
                    _tip.Attach(box.Root, () => held.Tip);
                }
                // Boxes added after the tip would otherwise draw over it.
                _tip.Root.BringToFront();
            }

            Show(_root, cells.Count > 0 || banes.Count > 0);

            // Both bounds are checked, so a box count that does not match the cells can never
            // index past either list.
            for (var i = 0; i < cells.Count && i < _boxes.Count; i++)
            {
                var box = _boxes[i];
                var (m, r) = cells[i];
                var always = m?.Trigger == "always";
                var open = !always && r.Open > 0;
                var cold = !always && !open && r.Cooldown > 0;
                // The states are exclusive: open beats cold, and an "always" module is none of the
                // three.
                var ready = !always && !open && !cold;
                // A counter-driven module (shots, or no positive duration) shows a full fill and
                // no clock while open.
                var counting = m != null && (m.Shots.HasValue || m.Seconds <= 0);
                Toggle(box.Root, "is-open", always || open);
                Toggle(box.Root, "is-cold", cold);
                Toggle(box.Root, "is-ready", ready);

                float share; string time;
                if (always)
                {
                    share = 1f;
                    time = "";
                }
                else if (open)
                {
                    var span = m != null ? Rules.MainSeconds(m, r.Level) : r.Open;
                    // With a span of 10 and Open 4, the fill is 0.4, and it drains as Open falls.
                    share = counting || span <= 0 ? 1f : Mathf.Clamp01((float)(r.Open / span));
                    time = counting ? "" : MainModuleText.ClockText(r.Open);
                }
                else if (cold)
                {
                    var span = m != null ? m.Cooldown : r.Cooldown;
                    // With a cooldown of 20 and 5 left, the fill is 1 − 0.25 = 0.75, climbing
                    // toward full; a zero span leaves it empty.
                    share = span > 0 ? 1f - Mathf.Clamp01((float)(r.Cooldown / span)) : 0f;
                    time = MainModuleText.ClockText(r.Cooldown);
                }
                else
                {
                    share = 1f;
                    time = "";
                }
                box.SetFill(share);
                box.SetTime(time);
                // Shots take priority over charges; with neither, the count is blank.
                box.SetCount(r.Shots.HasValue ? Js(r.Shots.Value) : r.Charges.HasValue ? Js(r.Charges.Value) : "");
                if (m != null) box.Tip = MainModuleText.Tip(m, r, false);
            }

            for (var i = 0; i < banes.Count; i++)
            {
                // Effect boxes sit after every module box.
                var j = cells.Count + i;
                if (j >= _boxes.Count) break;
                var box = _boxes[j];
                var row = banes[i];
                // Without a catalogue duration, the remaining time is the span, so the fill shows
                // full.
                var span = Rules.EffectById(row.D)?.Duration ?? row.T;
                box.SetFill(span > 0 ? Mathf.Clamp01((float)(row.T / span)) : 0f);
                box.SetTime(MainModuleText.ClockText(row.T));
                // A single stack shows no count.
                box.SetCount(row.N > 1 ? Js(row.N) : "");
            }

            // Runs after every Tip string is set, so an open tip shows current text.
            _tip.Refresh();
        }

        sealed class StripBox
        {
            public readonly VisualElement Root;
            readonly VisualElement _fill;
            readonly Label _time, _count;
            public string Tip = "";

            public StripBox(string mark, string tone)
            {
                Root = new VisualElement();
                Root.AddToClassList("chip");
                Root.AddToClassList("chip--strip");
                Root.AddToClassList(tone);
                Root.Add(new MarkIcon(mark));
                _time = new Label { pickingMode = PickingMode.Ignore };
                _time.AddToClassList("chip__time");
                Root.Add(_time);
                _count = new Label { pickingMode = PickingMode.Ignore };
                _count.AddToClassList("chip__count");
                Root.Add(_count);
                var track = new VisualElement { pickingMode = PickingMode.Ignore };
                track.AddToClassList("strip__track");
                _fill = new VisualElement { pickingMode = PickingMode.Ignore };
                _fill.AddToClassList("strip__fill");
                track.Add(_fill);
                Root.Add(track);
            }

            /// <summary>
            /// Clamped again here, so any caller's share maps into 0–100 percent.
            /// </summary>
            public void SetFill(float share) => _fill.style.width = Length.Percent(Mathf.Clamp01(share) * 100f);
            /// <summary>
            /// Text is assigned only when it differs from what the label already shows.
            /// </summary>
            public void SetTime(string text) { if (_time.text != text) _time.text = text; }
            public void SetCount(string text) { if (_count.text != text) _count.text = text; }
        }
    }
}
