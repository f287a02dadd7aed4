// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the host's hands and eyes on the active UIDocuments -
// click an element as a user would, type into a text field, press a key on the focused element, and read the
// screens as text. Not a Unity API; the host program (example/Player) calls it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    public static class UiHost
    {
        static readonly Regex RichTag = new Regex("</?[a-z-]+(=[^<>]*)?>");

        // Active documents on a panel, bottom to top.
        static IEnumerable<UIDocument> Documents => UIDocument.active
            .Where(d => d.rootVisualElement?.panel != null)
            .OrderBy(d => d.panelSettings.sortingOrder).ThenBy(d => d.sortingOrder);

        // The shown element with this name (else the first element showing this text at any depth, an enabled one before
        // a disabled one, then a button or its label before other text), looked for from the topmost document down.
        static VisualElement Find(string name) => Documents.Reverse()
            .SelectMany(d => d.rootVisualElement.Query<VisualElement>(name).ToList())
            .FirstOrDefault(e => e.displayedInHierarchy) ?? Documents.Reverse()
            .SelectMany(d => d.rootVisualElement.Query<TextElement>().ToList())
            .Where(e => e.displayedInHierarchy && (e.enableRichText ? RichTag.Replace(e.text, "") : e.text) == name)
            .OrderBy(e => !e.enabledInHierarchy).ThenBy(e => !(e is Button || e.parent is Button)).FirstOrDefault();

        // The first shown element of that type that matches, from the topmost document down.
        static T Shown<T>(System.Func<T, bool> match) where T : VisualElement => Documents.Reverse()
            .SelectMany(d => d.rootVisualElement.Query<T>().ToList()).FirstOrDefault(e => e.displayedInHierarchy && match(e));

        /// <summary>Clicks the shown element of that name (or text) at its centre: pointer enter, down, up, then click.
        /// False when no such element is shown or it is disabled (a disabled element ignores the press).</summary>
        public static bool ClickByName(string name)
        {
            var e = Find(name);
            if (e == null || !e.enabledInHierarchy) return false;
            var panel = e.elementPanel;
            panel.Layout();
            Vector2 at = e.worldBound.center;
            PointerInput.Hover(e, at);
            PointerInput.Down(e, at);
            PointerInput.Up(e, at);
            return true;
        }

        /// <summary>Focuses the shown TextField of that name (else the one showing that placeholder) and replaces its text, as typing would
        /// (cut to maxLength; listeners get a ChangeEvent). False when there is no such enabled field.</summary>
        public static bool Type(string name, string text)
        {
            var field = Find(name) as TextField ?? Shown<TextField>(f => f.textEdition.placeholder == name);
            if (field == null || !field.enabledInHierarchy) return false;
            field.Focus();
            field.value = field.maxLength >= 0 && text.Length > field.maxLength ? text.Substring(0, field.maxLength) : text;
            return true;
        }

        /// <summary>Sets the shown Slider of that name (else the one showing that value) as dragging it would
        /// (listeners get a ChangeEvent). False when there is no such enabled slider.</summary>
        public static bool Slide(string name, float value)
        {
            var slider = Find(name) as Slider ?? Shown<Slider>(s => s.value.ToString(System.Globalization.CultureInfo.InvariantCulture) == name);
            if (slider == null || !slider.enabledInHierarchy) return false;
            slider.Focus();
            slider.value = value;
            return true;
        }

        /// <summary>Sends a KeyDownEvent to the focused element, or to the topmost panel's root when none has focus.
        /// (Input.GetKeyDown, and the keys held with it, are fed separately, through the engine host.)</summary>
        public static void Key(KeyCode key)
        {
            var panels = Panel.all.AsEnumerable().Reverse().ToList();
            if (panels.Count == 0) return;
            var target = panels.Select(p => p.focusController.focusedElement as VisualElement).FirstOrDefault(f => f != null) ?? panels[0].visualTree;
            using (var evt = new KeyDownEvent { keyCode = key, character = (int)key < 128 ? (char)key : '\0' }) target.SendEvent(evt);
        }

        /// <summary>What the active documents show, one line per shown element that has a name, text or placeholder (rich-text tags left out):
        /// type#name "text or value" in tree order, indented by depth; display:none and hidden elements
        /// and all under them are left out.</summary>
        public static string Dump()
        {
            var text = new StringBuilder();
            foreach (var d in Documents)
            {
                text.Append('[').Append(d.gameObject.name).Append("]\n");
                foreach (var kid in d.rootVisualElement.kids) Write(text, kid, 1);
            }
            return text.ToString();
        }

        static void Write(StringBuilder text, VisualElement e, int depth)
        {
            if (e.resolvedStyle.display == DisplayStyle.None || e.computed.visibility.keyword == StyleKeyword.Undefined && e.computed.visibility.value == Visibility.Hidden) return;
            string shown = e switch
            {
                TextField f => f.value.Length == 0 ? "" : f.isPasswordField ? new string(f.maskChar, f.value.Length) : f.value,
                Toggle t => (t.value ? "[x] " : "[ ] ") + (t.text ?? t.label),
                Slider s => s.value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                TextElement t => t.enableRichText ? RichTag.Replace(t.text, "") : t.text,
                _ => "",
            };
            if (!string.IsNullOrEmpty(e.name) || shown.Length > 0 || e is TextField h && !string.IsNullOrEmpty(h.textEdition.placeholder))
            {
                text.Append(' ', depth * 2).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name)) text.Append('#').Append(e.name);
                if (shown.Length > 0) text.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
                if (e is TextField tf && tf.value.Length == 0 && !string.IsNullOrEmpty(tf.textEdition.placeholder)) text.Append(" (").Append(tf.textEdition.placeholder).Append(')');
                if (!e.enabledSelf) text.Append(" [disabled]");
                text.Append('\n');
                depth++;
            }
            foreach (var kid in e.kids) Write(text, kid, depth);
        }
    }
}
