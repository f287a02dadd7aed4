using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// Lets the player fold any HUD panel it no longer needs into a small box in the
    /// dock. A hide button on a panel folds it away; its box in the dock puts it
    /// back. Which panels are folded is saved, so the choice survives between sessions.
    /// </summary>
    public sealed class PanelFold
    {
        /// <summary>The saved list: one panel id per entry, comma separated.</summary>
        public const string StorageKey = "norrerel.hud.folded";

        private readonly VisualElement _dock;
        private readonly HudTooltip _tooltip;
        private readonly HashSet<string> _folded;
        private readonly List<string> _order = new List<string>();
        private readonly Dictionary<string, VisualElement> _panels = new Dictionary<string, VisualElement>();

        // The small box a fold puts in the dock to bring a panel back.
        private readonly Dictionary<string, Button> _boxes = new Dictionary<string, Button>();

        public PanelFold(VisualElement dock, HudTooltip tooltip)
        {
            _dock = dock;
            _tooltip = tooltip;
            // Read once here, so IsFolded also reports saved folds for ids not yet registered.
            _folded = Read();
        }

        /// <summary>
        /// Adds a panel's own hide button and a box for bringing it back. Call once per
        /// panel, after it is built.
        /// </summary>
        public void Register(string id, VisualElement panel)
        {
            // A second Register for the same id keeps the first panel and adds no second button or
            // box.
            if (_panels.ContainsKey(id))
            {
                return;
            }

            _order.Add(id);
            _panels[id] = panel;
            // Falls back to the raw id when no display name is known.
            var name = Strings.Hud.Fold.Names.TryGetValue(id, out var known) ? known : id;

            var close = new Button { text = "–" };
            close.AddToClassList("fold__hide");
            close.clicked += () => { _folded.Add(id); Write(); Apply(); };
            _tooltip?.Attach(close, () => Strings.Hud.Fold.Hide);
            panel.Add(close);

            var box = new Button();
            box.AddToClassList("fold__box");
            var mark = new MarkIcon("fold:" + id);
            mark.AddToClassList("fold__mark");
            box.Add(mark);
            box.clicked += () => { _folded.Remove(id); Write(); Apply(); };
            _tooltip?.Attach(box, () => Strings.Hud.Fold.Show(name));
            _dock.Add(box);
            _boxes[id] = box;

            // Runs at once so a panel saved as folded starts hidden.
            Apply();
        }

        public bool IsFolded(string id) => _folded.Contains(id);

        private void Apply()
        {
            var any = false;
            // Walks only registered ids; saved ids with no panel are never looked up in the
            // dictionaries.
            foreach (var id in _order)
            {
                var folded = _folded.Contains(id);
                UiText.Show(_panels[id], !folded);
                UiText.Show(_boxes[id], folded);
                any |= folded;
            }

            // The dock is shown once anything is folded, but nothing here hides it again.
            if (any)
            {
                UiText.Show(_dock, true);
            }
        }

        /// <summary>
        /// Accepts both a bare comma list and a bracketed list of quoted ids, so ["a", "b"] and a,b
        /// both read as {a, b}. Empty parts are dropped, so a trailing comma adds no id.
        /// </summary>
        private static HashSet<string> Read() =>
            new HashSet<string>(
                PlayerPrefs.GetString(StorageKey, "")
                    .Trim('[', ']')
                    .Split(',')
                    .Select(part => part.Trim().Trim('"'))
                    .Where(part => part.Length > 0));

        private void Write()
        {
            // Folds that this instance did not register stay as they were, so
            // changing one does not quietly put the others away.
            var all = Read();
            foreach (var id in _order)
            {
                if (_folded.Contains(id))
                {
                    all.Add(id);
                }
                else
                {
                    all.Remove(id);
                }
            }

            PlayerPrefs.SetString(StorageKey, string.Join(",", all));
            PlayerPrefs.Save();
        }
    }
}
