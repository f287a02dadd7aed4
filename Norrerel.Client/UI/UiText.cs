using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    // Every text and visibility write of the screens: text is written only when it
    // changed, upper-cased by Turkish rules on a `vs-upper` element (USS has no
    // text-transform), and a view's static texts are dotted Strings paths
    // (`hud.fold.hide`) resolved on load and again after a language change.
    public static class UiText
    {
        static readonly List<VisualElement> Roots = new List<VisualElement>();
        /// <summary>
        /// Remembers each element's original path, since its text is overwritten with the
        /// translation. Entries do not keep elements alive.
        /// </summary>
        static readonly ConditionalWeakTable<TextElement, string> Keys = new ConditionalWeakTable<TextElement, string>();

        public static void Set(TextElement element, string text)
        {
            text ??= "";
            if (element.ClassListContains("vs-upper")) text = Strings.Upper(text);
            // Equal text is not reassigned.
            if (element.text != text) element.text = text;
        }

        public static void Show(VisualElement element, bool visible)
        {
            element.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// Reads only the inline style. An element hidden by USS alone reports as shown.
        /// </summary>
        public static bool IsShown(VisualElement element) => element.style.display.value != DisplayStyle.None;

        public static void Toggle(VisualElement element, string className, bool on)
        {
            element.EnableInClassList(className, on);
        }

        // A bar's fill: its width as the share of the track.
        public static void SetFill(VisualElement fill, float share)
        {
            fill.style.width = Length.Percent(Mathf.Clamp01(share) * 100f);
        }

        // Each text under the root that names a Strings path is given that text.
        public static void ApplyStaticText(this VisualElement root)
        {
            if (!Roots.Contains(root)) Roots.Add(root);
            root.Query<TextElement>().ForEach(element =>
            {
                // On first load the text is the path written in UXML. On a repeat call it is
                // already translated and usually does not resolve.
                var key = element.text;
                var text = Strings.Lookup(key);
                // Texts that are not paths are neither changed nor recorded.
                if (text == null) return;
                Keys.AddOrUpdate(element, key);
                Set(element, text);
            });
        }

        // After a language change: every static text again, in the new language.
        public static void ReapplyStaticText()
        {
            // Walks every root ever passed to ApplyStaticText.
            foreach (var root in Roots)
                root.Query<TextElement>().ForEach(element =>
                {
                    // A path that no longer resolves shows the path itself.
                    if (Keys.TryGetValue(element, out var key)) Set(element, Strings.Lookup(key) ?? key);
                });
        }
    }
}
