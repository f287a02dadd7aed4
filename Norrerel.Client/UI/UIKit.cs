/*
 * Builds UI Toolkit elements in code. Each helper creates an element, adds the non-empty USS class
 * names passed to it, and returns it for the caller to attach. Decorative pieces ignore picking,
 * so clicks pass through to whatever lies beneath. Upper, Btn and Write set text through
 * UiText.Set, while Text assigns the label's text directly.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Shared;
using Norrerel.Client.Core;
using Norrerel.Client.Audio;

namespace Norrerel.Client.UI
{
    public static class UiBuild
    {
        // UI Toolkit element builders: a VisualElement carrying the given USS class names.
        public static VisualElement Div(params string[] classes)
        {
            var element = new VisualElement();
            // Null or empty entries are skipped, so callers can pass optional class names without
            // checking them.
            foreach (var name in classes) if (!string.IsNullOrEmpty(name)) element.AddToClassList(name);
            return element;
        }
        public static VisualElement Inert(params string[] classes) { var e = Div(classes); e.pickingMode = PickingMode.Ignore; return e; }
        public static Label Text(string text, params string[] classes)
        {
            // Labels ignore pointer picking, so a label never takes a click meant for the element
            // behind it.
            var label = new Label { pickingMode = PickingMode.Ignore };
            foreach (var name in classes) if (!string.IsNullOrEmpty(name)) label.AddToClassList(name);
            label.text = text ?? "";
            return label;
        }
        // An upper-case styled label whose text is set through UiText
        public static Label Upper(string text, params string[] classes)
        {
            var label = Text("", classes);
            // The label starts empty and gets its text through UiText.Set only after vs-upper is
            // added.
            label.AddToClassList("vs-upper");
            UiText.Set(label, text);
            return label;
        }
        public static Button Btn(string text, Action onClick, params string[] classes)
        {
            var button = new Button();
            foreach (var name in classes) if (!string.IsNullOrEmpty(name)) button.AddToClassList(name);
            UiText.Set(button, text);
            // A null handler leaves the button with no click action.
            if (onClick != null) button.clicked += onClick;
            return button;
        }
        // Pass every text element's current text through UiText.Set()
        public static void Write(VisualElement root)
        {
            // Re-sets every TextElement under root with its own current text, so whatever
            // UiText.Set does also reaches text placed without it.
            root.Query<TextElement>().ForEach(element => UiText.Set(element, element.text));
        }
        public static VisualElement Bar(float share, string trackClass, string fillClass, Color? fill = null)
        {
            var track = Inert(trackClass);
            var span = Inert(fillClass);
            if (fill.HasValue) span.style.backgroundColor = fill.Value;
            track.Add(span);
            // share goes to UiText.SetFill on the inner span. An optional fill colour overrides
            // the span's background.
            UiText.SetFill(span, share);
            return track;
        }
        public static VisualElement Swatch(string hex)
        {
            var swatch = Inert("materials__swatch");
            swatch.style.backgroundColor = StringsExtra.Colour(hex);
            return swatch;
        }
        public static void Show(VisualElement element, bool visible) { UiText.Show(element, visible); }
        // The asset instantiated as a full-size, click-through container appended to parent
        public static TemplateContainer Overlay(VisualTreeAsset asset, VisualElement parent)
        {
            var overlay = asset.Instantiate();
            overlay.pickingMode = PickingMode.Ignore;
            overlay.style.position = Position.Absolute;
            // Zero offsets on all four sides of an absolute element stretch it over the whole
            // parent.
            overlay.style.left = 0; overlay.style.top = 0; overlay.style.right = 0; overlay.style.bottom = 0;
            parent.Add(overlay);
            return overlay;
        }
        public static T Need<T>(this VisualElement root, string name) where T : VisualElement
        {
            var found = root.Q<T>(name);
            // A missing named element fails at once with its name, instead of the caller receiving
            // null.
            if (found == null) throw new InvalidOperationException("Missing UI element #" + name);
            return found;
        }
    }
}
