// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): events and their dispatch
// (trickle-down from the root to the target, then bubble-up back to the root).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PropagationPhase { None, TrickleDown, AtTarget, BubbleUp }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public long timestamp { get; } = (long)(Time.realtimeSinceStartup * 1000f);
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        public void StopPropagation() => isPropagationStopped = true;
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        public void PreventDefault() => isDefaultPrevented = true;
        // Which ways the event travels, and whether disabled elements miss it (as Unity's input events do).
        internal virtual bool bubbles => true;
        internal virtual bool tricklesDown => true;
        internal virtual bool skipDisabled => false;
        /// <summary>
        /// Dispose does nothing and GetPooled always builds a new event here, where Unity hands out
        /// events from a pool and takes them back on Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; internal set; }
        public Vector3 position { get; internal set; }
        public Vector3 deltaPosition { get; internal set; }
        public int button { get; internal set; }
        public int pressedButtons { get; internal set; }
        public int clickCount { get; internal set; }
        public string pointerType { get; internal set; } = "mouse";
        internal override bool skipDisabled => true;

        /// <summary>
        /// clickCount is always 1 and pressedButtons stays 0 here; Unity counts successive clicks
        /// (2 for a double click) and gives a bit mask of the buttons held.
        /// </summary>
        internal static T Make(int pointerId, Vector2 position, int button)
            => new T { pointerId = pointerId, position = position, button = button, clickCount = 1 };
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }
    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { internal override bool bubbles => false; }
    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { internal override bool bubbles => false; }

    public sealed class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent>
    {
        public int pointerId { get; internal set; }
        internal override bool bubbles => false;
        internal override bool tricklesDown => false;
    }

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        public KeyCode keyCode { get; internal set; }
        public char character { get; internal set; }
        internal override bool skipDisabled => true;
    }

    public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; private set; }
        public T newValue { get; private set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
    }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
        internal override bool bubbles => false;
        internal override bool tricklesDown => false;
    }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        public IPanel originPanel { get; private set; }
        public IPanel destinationPanel { get; private set; }
        internal override bool bubbles => false;
        internal override bool tricklesDown => false;
        public static T GetPooled(IPanel originPanel, IPanel destinationPanel) => new T { originPanel = originPanel, destinationPanel = destinationPanel };
    }

    public sealed class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public sealed class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }

    public sealed class CustomStyleResolvedEvent : EventBase<CustomStyleResolvedEvent>
    {
        public ICustomStyle customStyle { get; internal set; }
        internal override bool bubbles => false;
        internal override bool tricklesDown => false;
    }

    static class EventDispatch
    {
        // Trickle-down callbacks from the root to the target, then bubble-up ones from the target to the root;
        // then the target's own default action unless prevented.
        internal static void Dispatch(VisualElement target, EventBase evt)
        {
            evt.target ??= target;
            var path = new List<VisualElement>();
            for (var e = target; e != null; e = e.hierarchyParent) path.Add(e);
            bool Skip(VisualElement e) => evt.skipDisabled && !e.enabledInHierarchy;
            for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
            {
                if (i > 0 && !evt.tricklesDown) continue;
                evt.propagationPhase = i == 0 ? PropagationPhase.AtTarget : PropagationPhase.TrickleDown;
                if (!Skip(path[i])) path[i].Invoke(evt, TrickleDown.TrickleDown);
            }
            for (int i = 0; i < path.Count && !evt.isPropagationStopped; i++)
            {
                if (i > 0 && !evt.bubbles) break;
                evt.propagationPhase = i == 0 ? PropagationPhase.AtTarget : PropagationPhase.BubbleUp;
                if (!Skip(path[i])) path[i].Invoke(evt, TrickleDown.NoTrickleDown);
            }
            evt.currentTarget = null;
            evt.propagationPhase = PropagationPhase.None;
            if (!evt.isDefaultPrevented && !Skip(target)) target.ExecuteDefaultAction(evt);
        }
    }

    // The runtime event system's part: the mouse (Input) as pointer 0 on the topmost panel under it -
    // enter/leave, move, down (which also moves the focus), up, and a click when up lands where down did;
    // the wheel scrolls the innermost scroll view under the pointer that can still move that way.
    static class PointerInput
    {
        static VisualElement hovered, pressed;
        static Vector2 last = new Vector2(float.NaN, float.NaN);
        static bool wasDown;
        static int button;

        // The button whose press or release it is (-1 for moves, enters and leaves), as Unity's pointer events carry it.
        static void Send<T>(VisualElement target, Vector2 at, int button = -1) where T : PointerEventBase<T>, new()
        {
            using (var evt = PointerEventBase<T>.Make(0, at, button)) target.SendEvent(evt);
        }

        static VisualElement Captured()
        {
            foreach (var p in Panel.all) if (p.CapturedBy(0) is VisualElement e) return e;
            return null;
        }

        /// <summary>
        /// Only the element under the pointer gets an enter or a leave here; Unity also sends them
        /// to each ancestor that the pointer enters or leaves.
        /// </summary>
        internal static void Hover(VisualElement e, Vector2 at)
        {
            if (hovered == e) return;
            if (hovered?.elementPanel != null) Send<PointerLeaveEvent>(hovered, at);
            hovered = e;
            if (e != null) Send<PointerEnterEvent>(e, at);
        }

        internal static void Down(VisualElement e, Vector2 at, int button = 0)
        {
            var focus = e != null && e.enabledInHierarchy ? e : null;
            while (focus != null && !focus.focusable) focus = focus.hierarchyParent;
            if (focus != null) focus.Focus();
            else foreach (var p in Panel.all) (p.focusController.focusedElement as VisualElement)?.Blur();
            pressed = e;
            if (e != null) Send<PointerDownEvent>(e, at, button);
        }

        internal static void Up(VisualElement e, Vector2 at, int button = 0)
        {
            var target = Captured() ?? e;
            if (target != null) Send<PointerUpEvent>(target, at, button);
            if (e != null && e == pressed && e.elementPanel != null) Send<ClickEvent>(e, at, button);
            pressed = null;
        }

        // Once a frame, from UiScheduler.Tick.
        internal static void Read()
        {
            Vector2 screen = Input.mousePosition;
            if (!wasDown) button = Input.GetMouseButton(1) ? 1 : Input.GetMouseButton(2) ? 2 : 0;
            bool down = Input.GetMouseButton(button);
            float wheel = Input.mouseScrollDelta.y;
            if (screen == last && down == wasDown && wheel == 0f) return;
            VisualElement hit = null;
            Vector2 at = default;
            for (int i = Panel.all.Count - 1; i >= 0 && hit == null; i--)
            {
                var panel = Panel.all[i];
                if (panel.settings.targetTexture != null) continue;
                at = new Vector2(screen.x, Screen.height - screen.y) / panel.ScaleFactor;
                hit = panel.Pick(at);
            }
            if (screen != last)
            {
                var target = Captured() ?? hit;
                if (target != null) Send<PointerMoveEvent>(target, at);
                Hover(hit, at);
            }
            for (var e = hit; wheel != 0f && e != null; e = e.hierarchyParent)
                if (e is ScrollView view && view.Wheel(wheel)) break;
            if (down && !wasDown) Down(hit, at, button);
            else if (!down && wasDown) Up(hit, at, button);
            last = screen;
            wasDown = down;
        }
    }
}
