// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the controls (text, label, button, toggle, text field,
// slider, scroll view (moved by the wheel), image, template container), value-changed notification and the
// Clickable manipulator.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.UnregisterCallback(callback);
            return true;
        }
    }

    public class TextElement : VisualElement
    {
        string _text = "";
        public virtual string text { get => _text; set { _text = value ?? ""; MarkDirtyRepaint(); } }
        public bool enableRichText { get; set; } = true;

        // A rough text box: average glyph advance and line height from the font size.
        internal override Vector2 MeasureContent()
        {
            var lines = (ShownText ?? "").Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.Length);
            float size = resolvedStyle.fontSize;
            float spacing = computed.letterSpacing.keyword == StyleKeyword.Undefined ? computed.letterSpacing.value.value : 0f;
            return new Vector2(longest * (size * 0.6f + spacing), lines.Length * Mathf.Ceil(size * 1.2f));
        }

        internal virtual string ShownText => text;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    /// <summary>Presses on the target: a primary-button press released over the target is a click.</summary>
    public class Clickable : Manipulator
    {
        public event Action clicked;
        public event Action<EventBase> clickedWithEventInfo;
        bool active;
        int pointer;

        public Clickable(Action handler) { clicked = handler; }
        public Clickable(Action<EventBase> handler) { clickedWithEventInfo = handler; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnDown);
            target.RegisterCallback<PointerUpEvent>(OnUp);
            target.RegisterCallback<PointerCaptureOutEvent>(OnCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnDown);
            target.UnregisterCallback<PointerUpEvent>(OnUp);
            target.UnregisterCallback<PointerCaptureOutEvent>(OnCaptureOut);
        }

        void OnDown(PointerDownEvent e)
        {
            if (e.button != 0 || active) return;
            active = true;
            pointer = e.pointerId;
            target.CapturePointer(pointer);
        }

        void OnUp(PointerUpEvent e)
        {
            if (!active || e.pointerId != pointer) return;
            active = false;
            target.ReleasePointer(pointer);
            if (!target.ContainsPoint(target.WorldToLocal((Vector2)e.position))) return;
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(e);
        }

        void OnCaptureOut(PointerCaptureOutEvent e) => active = false;
    }

    public class Button : TextElement
    {
        Clickable _clickable;
        public Button() : this(null) { }
        public Button(Action clickEvent)
        {
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => _clickable;
            set { RemoveManipulator(_clickable); _clickable = value; AddManipulator(value); }
        }

        public event Action clicked
        {
            add { if (_clickable == null) clickable = new Clickable(value); else _clickable.clicked += value; }
            remove { if (_clickable != null) _clickable.clicked -= value; }
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        protected TValueType rawValue;
        /// <summary>
        /// Only a string here: setting it adds no element, while Unity's fields show the label as a
        /// Label child beside the input.
        /// </summary>
        public string label { get; set; }

        // A change made while on a panel tells the field's listeners, as Unity's fields do.
        public virtual TValueType value
        {
            get => rawValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(rawValue, value)) return;
                var previous = rawValue;
                SetValueWithoutNotify(value);
                if (panel == null || EqualityComparer<TValueType>.Default.Equals(previous, rawValue)) return;
                using (var evt = ChangeEvent<TValueType>.GetPooled(previous, rawValue)) { evt.target = this; SendEvent(evt); }
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { rawValue = newValue; MarkDirtyRepaint(); }

        // One line of text high, as a single-line control.
        internal override Vector2 MeasureContent() => new Vector2(0f, Mathf.Ceil(resolvedStyle.fontSize * 1.2f));
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }
        public Toggle(string label)
        {
            this.label = label;
            focusable = true;
            AddManipulator(new Clickable(() => value = !value));
        }
        /// <summary>
        /// A plain property here that nothing displays; in Unity the text shows as a label after
        /// the checkmark.
        /// </summary>
        public string text { get; set; }
    }

    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public interface ITextEdition
    {
        string placeholder { get; set; }
        bool hidePlaceholderOnFocus { get; set; }
        int maxLength { get; set; }
        bool isDelayed { get; set; }
        bool isPassword { get; set; }
    }

    /// <summary>
    /// The field handles no key or text input events here, so its value changes only through code;
    /// in Unity, typing into a focused field edits it.
    /// </summary>
    public class TextField : BaseField<string>, ITextEdition
    {
        public TextField() : this(null) { }
        public TextField(string label)
        {
            this.label = label;
            focusable = true;
            rawValue = "";
        }

        public string text { get => value; set => this.value = value; }
        public override void SetValueWithoutNotify(string newValue) => base.SetValueWithoutNotify(newValue ?? "");
        public bool isPasswordField { get; set; }
        public char maskChar { get; set; } = '*';
        public int maxLength { get; set; } = -1;
        public bool isDelayed { get; set; }
        public bool multiline { get; set; }
        public bool isReadOnly { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public ITextEdition textEdition => this;
        string ITextEdition.placeholder { get; set; }
        bool ITextEdition.hidePlaceholderOnFocus { get; set; }
        bool ITextEdition.isPassword { get => isPasswordField; set => isPasswordField = value; }
    }

    public enum SliderDirection { Horizontal, Vertical }

    public class Slider : BaseField<float>
    {
        public Slider() : this(0f, 10f) { }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : this(null, start, end, direction, pageSize) { }
        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
        {
            this.label = label;
            lowValue = start;
            highValue = end;
            this.direction = direction;
            this.pageSize = pageSize;
            focusable = true;
        }
        /// <summary>
        /// Changing lowValue or highValue does not re-clamp the current value here, unlike Unity's
        /// slider, and no dragger moves the value from pointer input.
        /// </summary>
        public float lowValue { get; set; }
        public float highValue { get; set; }
        public SliderDirection direction { get; set; }
        public float pageSize { get; set; }
        public override void SetValueWithoutNotify(float newValue) =>
            base.SetValueWithoutNotify(Mathf.Clamp(newValue, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue)));
    }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }

    public class ScrollView : VisualElement
    {
        /// <summary>
        /// The content container sits straight under the ScrollView and no Scroller elements exist,
        /// so the two scroller visibility settings change nothing here; Unity nests the content in
        /// a viewport beside vertical and horizontal scrollers.
        /// </summary>
        readonly VisualElement content = new VisualElement { name = "unity-content-container" };
        public ScrollView() : this(ScrollViewMode.Vertical) { }
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            kids.Add(content);
            content.hierarchyParent = this;
        }
        public override VisualElement contentContainer => content;
        public ScrollViewMode mode { get; set; }

        // The content moved up and left by the offset, kept within the content's overflow.
        public Vector2 scrollOffset
        {
            get => offset;
            set
            {
                float Clamp(float v, float over) => float.IsNaN(over) ? v : Mathf.Clamp(v, 0f, Mathf.Max(0f, over));
                offset = new Vector2(Clamp(value.x, content.layout.width - layout.width), Clamp(value.y, content.layout.height - layout.height));
                content.style.translate = new Translate(-offset.x, -offset.y);
            }
        }
        Vector2 offset;

        // The wheel's share (Unity's default mouseWheelScrollSize): 18 pixels a notch, a notch toward the user (a negative
        // Input.mouseScrollDelta.y) moving the content up. False when the content cannot move further that way.
        internal bool Wheel(float notches)
        {
            float was = offset.y;
            scrollOffset = new Vector2(offset.x, offset.y - notches * 18f);
            return offset.y != was;
        }

        // Scrolls the least distance that shows the child whole.
        public void ScrollTo(VisualElement child)
        {
            // Only the vertical offset moves here; Unity's ScrollTo also scrolls horizontally to
            // bring the child into view.
            float top = child.worldBound.yMin - content.worldBound.yMin, bottom = top + child.worldBound.height;
            if (top < offset.y) scrollOffset = new Vector2(offset.x, top);
            else if (bottom > offset.y + layout.height) scrollOffset = new Vector2(offset.x, bottom - layout.height);
        }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
        public Color tintColor { get; set; } = Color.white;
        public Rect uv { get; set; } = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// Only a texture gives a size here, so an Image with just a sprite measures zero, where
        /// Unity sizes it by the sprite.
        /// </summary>
        internal override Vector2 MeasureContent() => image != null ? new Vector2(image.width, image.height) : Vector2.zero;
    }

    public class TemplateContainer : VisualElement
    {
        public TemplateContainer() { }
        public TemplateContainer(string templateId) { this.templateId = templateId; }
        public string templateId { get; }
    }
}
