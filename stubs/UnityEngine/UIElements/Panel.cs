// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): panels, panel settings, focus, the element scheduler
// and a small flexbox layout pass, all run from the frame loop through UiScheduler.Tick.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        public long start;
        public long now;
        public long deltaTime;
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        IVisualElementScheduledItem ForDuration(long durationMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    // One scheduled callback: runs once after its delay, or repeatedly with Every, while its element is on a panel.
    sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action<TimerState> action;
        long delay, interval, duration = -1, startTime, lastRun = -1;
        bool repeats;
        Func<bool> until;
        public VisualElement element { get; }
        public bool isActive { get; private set; }

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            this.action = action;
            Resume();
        }

        public void Resume()
        {
            if (isActive) return;
            isActive = true;
            (element.scheduled ??= new List<ScheduledItem>()).Add(this);
            if (element.elementPanel != null) Attached();
        }

        public void Pause()
        {
            if (!isActive) return;
            isActive = false;
            element.scheduled.Remove(this);
            UiScheduler.items.Remove(this);
        }

        // The element came onto a panel: the delay counts from now. Off a panel the item waits, out of the scheduler.
        internal void Attached()
        {
            startTime = UiScheduler.now;
            lastRun = -1;
            UiScheduler.items.Add(this);
        }

        public void ExecuteLater(long delayMs) { Pause(); delay = delayMs; Resume(); }
        public IVisualElementScheduledItem StartingIn(long delayMs) { delay = delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { interval = intervalMs; repeats = true; return this; }
        public IVisualElementScheduledItem Until(Func<bool> stopCondition) { until = stopCondition; repeats = true; return this; }
        public IVisualElementScheduledItem ForDuration(long durationMs) { duration = durationMs; repeats = true; return this; }

        internal void Step(long now)
        {
            if (until != null && until() || duration >= 0 && now - startTime > delay + duration) { Pause(); return; }
            long due = lastRun < 0 ? startTime + delay : lastRun + interval;
            if (now < due) return;
            var state = new TimerState { start = startTime, now = now, deltaTime = lastRun < 0 ? now - startTime : now - lastRun };
            lastRun = now;
            if (!repeats) Pause();
            try { action(state); }
            catch (Exception x) { Debug.LogException(x); }
        }
    }

    /// <summary>The UI update the frame loop calls once per frame: mouse input, scheduled items, custom styles, layout, repaint.</summary>
    public static class UiScheduler
    {
        internal static readonly List<ScheduledItem> items = new List<ScheduledItem>();
        internal static long now;

        /// <param name="time">Real time since start-up, in seconds (Time.realtimeSinceStartup).</param>
        public static void Tick(float time)
        {
            now = (long)(time * 1000.0);
            PointerInput.Read();
            foreach (var item in items.ToArray()) if (item.isActive) item.Step(now);
            foreach (var panel in Panel.all.ToArray()) panel.Update();
        }
    }

    public class FocusController
    {
        public Focusable focusedElement { get; internal set; }
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        VisualElement Pick(Vector2 point);
    }

    // One panel per PanelSettings: the documents using it share its visual tree, ordered by sortingOrder.
    sealed class Panel : IPanel
    {
        internal static readonly List<Panel> all = new List<Panel>();
        // Panels update once per frame, after LateUpdate, as Unity's do.
        static Panel() { EngineHost.FrameEnd += () => UiScheduler.Tick(Time.realtimeSinceStartup); }
        internal readonly PanelSettings settings;
        readonly Dictionary<int, VisualElement> captures = new Dictionary<int, VisualElement>();
        public VisualElement visualTree { get; }
        public FocusController focusController { get; } = new FocusController();

        Panel(PanelSettings settings)
        {
            this.settings = settings;
            visualTree = new VisualElement { name = settings.name + " root", pickingMode = PickingMode.Ignore };
            visualTree.SetPanel(this);
        }

        internal static Panel For(PanelSettings settings)
        {
            foreach (var p in all) if (p.settings == settings) return p;
            var panel = new Panel(settings);
            all.Add(panel);
            all.Sort((a, b) => a.settings.sortingOrder.CompareTo(b.settings.sortingOrder));
            return panel;
        }

        // Panel pixels per screen pixel, as PanelSettings' scale mode resolves it.
        internal float ScaleFactor
        {
            get
            {
                float factor = 1f;
                // Only ScaleWithScreenSize changes the factor here, so ConstantPhysicalSize gets
                // just settings.scale, while Unity also applies the screen DPI over a reference
                // DPI in that mode.
                if (settings.scaleMode == PanelScaleMode.ScaleWithScreenSize)
                {
                    Vector2 screen = ScreenSize, reference = new Vector2(settings.referenceResolution.x, settings.referenceResolution.y);
                    float w = Mathf.Log(screen.x / reference.x, 2f), h = Mathf.Log(screen.y / reference.y, 2f);
                    factor = Mathf.Pow(2f, Mathf.Lerp(w, h, settings.match));
                }
                return factor * settings.scale;
            }
        }

        Vector2 ScreenSize => settings.targetTexture != null
            ? new Vector2(settings.targetTexture.width, settings.targetTexture.height)
            : new Vector2(Screen.width, Screen.height);

        internal Vector2 Size => ScreenSize / ScaleFactor;

        public VisualElement Pick(Vector2 point) => Pick(visualTree, point);

        /// <summary>
        /// No element's overflow is checked here, so a child outside a clipping parent (a row
        /// scrolled out of a ScrollView, say) can still be picked; Unity's picking skips points
        /// outside an element that clips its children.
        /// </summary>
        static VisualElement Pick(VisualElement e, Vector2 point)
        {
            if (e.resolvedStyle.display == DisplayStyle.None) return null;
            for (int i = e.kids.Count - 1; i >= 0; i--)
            {
                var hit = Pick(e.kids[i], point);
                if (hit != null) return hit;
            }
            return e.pickingMode == PickingMode.Position && e.visible && e.ContainsPoint(e.WorldToLocal(point)) ? e : null;
        }

        /// <summary>
        /// The new holder gets no PointerCaptureEvent here, though Unity sends one; only the old
        /// holder hears of the change, through the PointerCaptureOutEvent that Release sends.
        /// </summary>
        internal void Capture(int pointerId, VisualElement element)
        {
            if (captures.TryGetValue(pointerId, out var old) && old != element) Release(pointerId);
            captures[pointerId] = element;
        }

        internal VisualElement CapturedBy(int pointerId) => captures.TryGetValue(pointerId, out var e) ? e : null;

        internal void Release(int pointerId)
        {
            if (!captures.TryGetValue(pointerId, out var e)) return;
            captures.Remove(pointerId);
            using (var evt = new PointerCaptureOutEvent { pointerId = pointerId }) e.SendEvent(evt);
        }

        // An element leaving the panel loses focus and its pointer captures.
        internal void Forget(VisualElement element)
        {
            if (focusController.focusedElement == element) focusController.focusedElement = null;
            foreach (var pair in new List<KeyValuePair<int, VisualElement>>(captures)) if (pair.Value == element) captures.Remove(pair.Key);
        }

        internal void Update()
        {
            var resolved = new List<VisualElement>();
            Walk(visualTree, e => { if (e.ruled != null) e.Merge(); if (e.styleDirty) { e.styleDirty = false; if (e.computed.custom != null) resolved.Add(e); } });
            foreach (var e in resolved)
                using (var evt = new CustomStyleResolvedEvent { customStyle = e.customStyle }) e.SendEvent(evt);
            Layout();
            Walk(visualTree, e =>
            {
                if (!e.repaintDirty || e.resolvedStyle.display == DisplayStyle.None) return;
                e.repaintDirty = false;
                if (e.generateVisualContent == null) return;
                try { e.generateVisualContent(new MeshGenerationContext(e)); }
                catch (Exception x) { Debug.LogException(x); }
            });
        }

        static void Walk(VisualElement e, Action<VisualElement> visit)
        {
            visit(e);
            if (e.resolvedStyle.display == DisplayStyle.None) return;
            foreach (var kid in e.kids.ToArray()) Walk(kid, visit);
        }

        // --- layout: intrinsic sizes bottom-up, then boxes top-down (a small part of flexbox) ---
        readonly Dictionary<VisualElement, Vector2> measured = new Dictionary<VisualElement, Vector2>();
        readonly List<(VisualElement e, Rect old)> moved = new List<(VisualElement, Rect)>();

        /// <summary>
        /// No flex-shrink, flex-wrap or min and max sizes apply here, and RowReverse and
        /// ColumnReverse are laid out in forward order, so items that overflow keep their measured
        /// size, unlike Unity's flexbox layout.
        /// </summary>
        internal void Layout()
        {
            measured.Clear();
            moved.Clear();
            Measure(visualTree);
            Place(visualTree, new Rect(Vector2.zero, Size));
            foreach (var (e, old) in moved)
                using (var evt = new GeometryChangedEvent { oldRect = old, newRect = e.layout }) e.SendEvent(evt);
        }

        static bool InFlow(VisualElement e) => e.resolvedStyle.display != DisplayStyle.None && e.resolvedStyle.position == Position.Relative;
        static bool IsRow(VisualElement e) => e.resolvedStyle.flexDirection == FlexDirection.Row || e.resolvedStyle.flexDirection == FlexDirection.RowReverse;
        static bool Set(StyleLength v) => v.keyword == StyleKeyword.Undefined;
        static float Px(StyleLength v) => Set(v) && v.value.unit == LengthUnit.Pixel ? v.value.value : float.NaN;
        static float Edge(VisualElement e, bool row) =>
            row ? e.resolvedStyle.paddingLeft + e.resolvedStyle.paddingRight + e.resolvedStyle.borderLeftWidth + e.resolvedStyle.borderRightWidth
                : e.resolvedStyle.paddingTop + e.resolvedStyle.paddingBottom + e.resolvedStyle.borderTopWidth + e.resolvedStyle.borderBottomWidth;
        static Vector2 Margins(VisualElement e) =>
            new Vector2(e.resolvedStyle.marginLeft + e.resolvedStyle.marginRight, e.resolvedStyle.marginTop + e.resolvedStyle.marginBottom);

        Vector2 Measure(VisualElement e)
        {
            bool row = IsRow(e);
            Vector2 content = e.MeasureContent(), kids = Vector2.zero;
            foreach (var kid in e.kids)
            {
                Vector2 k = Measure(kid) + Margins(kid);
                if (!InFlow(kid)) continue;
                if (row) kids = new Vector2(kids.x + k.x, Mathf.Max(kids.y, k.y));
                else kids = new Vector2(Mathf.Max(kids.x, k.x), kids.y + k.y);
            }
            float w = Px(e.computed.width), h = Px(e.computed.height);
            var size = new Vector2(float.IsNaN(w) ? Mathf.Max(content.x, kids.x) + Edge(e, true) : w,
                                   float.IsNaN(h) ? Mathf.Max(content.y, kids.y) + Edge(e, false) : h);
            return measured[e] = size;
        }

        void Place(VisualElement e, Rect box)
        {
            // The views here carry no style sheet to bound a scroll view: it ends at its panel's bottom edge at the
            // latest, and its content scrolls within it.
            if (e is ScrollView && e.hierarchyParent != null)
                box.height = Mathf.Min(box.height, Mathf.Max(0f, Size.y - e.hierarchyParent.worldBound.yMin - box.y));
            if (!Same(e.localLayout, box))
            {
                moved.Add((e, e.localLayout));
                e.localLayout = box;
                e.repaintDirty = true;
            }
            var r = e.resolvedStyle;
            bool row = IsRow(e);
            Vector2 origin = new Vector2(r.paddingLeft + r.borderLeftWidth, r.paddingTop + r.borderTopWidth);
            Vector2 inner = new Vector2(box.width - Edge(e, true), box.height - Edge(e, false));
            var flow = e.kids.FindAll(InFlow);

            // Sizes along the main axis and across it; free main space goes to flex-grow.
            var sizes = new List<Vector2>();
            float used = 0f, grow = 0f;
            foreach (var kid in flow)
            {
                var s = kid.computed;
                Vector2 m = measured[kid], margin = Margins(kid);
                float w = Set(s.width) ? s.width.value.Of(inner.x) : row ? m.x : Stretches(e, kid) ? inner.x - margin.x : m.x;
                float h = Set(s.height) ? s.height.value.Of(inner.y) : !row ? m.y : Stretches(e, kid) ? inner.y - margin.y : m.y;
                sizes.Add(new Vector2(w, h));
                used += row ? w + margin.x : h + margin.y;
                grow += kid.resolvedStyle.flexGrow;
            }
            float free = (row ? inner.x : inner.y) - used, lead = 0f, gap = 0f;
            if (grow <= 0f && free > 0f)
                switch (e.computed.justifyContent.keyword == StyleKeyword.Undefined ? e.computed.justifyContent.value : Justify.FlexStart)
                {
                    case Justify.Center: lead = free / 2f; break;
                    case Justify.FlexEnd: lead = free; break;
                    case Justify.SpaceBetween: gap = flow.Count > 1 ? free / (flow.Count - 1) : 0f; break;
                    case Justify.SpaceAround: gap = free / Mathf.Max(1, flow.Count); lead = gap / 2f; break;
                    case Justify.SpaceEvenly: gap = lead = free / (flow.Count + 1); break;
                }
            float at = lead;
            for (int i = 0; i < flow.Count; i++)
            {
                var kid = flow[i];
                var kr = kid.resolvedStyle;
                Vector2 size = sizes[i];
                if (grow > 0f && free > 0f)
                {
                    float extra = free * kr.flexGrow / grow;
                    if (row) size.x += extra; else size.y += extra;
                }
                float crossFree = row ? inner.y - size.y - kr.marginTop - kr.marginBottom : inner.x - size.x - kr.marginLeft - kr.marginRight;
                float cross = AlignOf(e, kid) switch { Align.Center => crossFree / 2f, Align.FlexEnd => crossFree, _ => 0f };
                Vector2 pos = row ? new Vector2(at + kr.marginLeft, cross + kr.marginTop) : new Vector2(cross + kr.marginLeft, at + kr.marginTop);
                pos += origin + new Vector2(Set(kid.computed.left) ? kid.computed.left.value.Of(inner.x) : 0f, Set(kid.computed.top) ? kid.computed.top.value.Of(inner.y) : 0f);
                at += (row ? size.x + kr.marginLeft + kr.marginRight : size.y + kr.marginTop + kr.marginBottom) + gap;
                Place(kid, new Rect(pos, size));
            }

            // Absolute children: placed by left/top/right/bottom inside the border.
            Vector2 frame = new Vector2(box.width - r.borderLeftWidth - r.borderRightWidth, box.height - r.borderTopWidth - r.borderBottomWidth);
            foreach (var kid in e.kids)
            {
                if (kid.resolvedStyle.display == DisplayStyle.None) { if (!Same(kid.localLayout, default)) { moved.Add((kid, kid.localLayout)); kid.localLayout = default; } continue; }
                if (InFlow(kid)) continue;
                var s = kid.computed;
                Vector2 m = measured[kid];
                float Axis(StyleLength size, StyleLength start, StyleLength end, float whole, float natural)
                    => Set(size) ? size.value.Of(whole) : Set(start) && Set(end) ? whole - start.value.Of(whole) - end.value.Of(whole) : natural;
                float w = Axis(s.width, s.left, s.right, frame.x, m.x), h = Axis(s.height, s.top, s.bottom, frame.y, m.y);
                float x = Set(s.left) ? s.left.value.Of(frame.x) : Set(s.right) ? frame.x - s.right.value.Of(frame.x) - w : 0f;
                float y = Set(s.top) ? s.top.value.Of(frame.y) : Set(s.bottom) ? frame.y - s.bottom.value.Of(frame.y) - h : 0f;
                Place(kid, new Rect(new Vector2(r.borderLeftWidth + x, r.borderTopWidth + y), new Vector2(w, h)));
            }
        }

        static Align AlignOf(VisualElement parent, VisualElement kid) =>
            kid.computed.alignSelf.keyword == StyleKeyword.Undefined && kid.computed.alignSelf.value != Align.Auto ? kid.computed.alignSelf.value
            : parent.computed.alignItems.keyword == StyleKeyword.Undefined ? parent.computed.alignItems.value : Align.Stretch;

        static bool Stretches(VisualElement parent, VisualElement kid) => AlignOf(parent, kid) == Align.Stretch;

        static bool Same(Rect a, Rect b) => a.x.Equals(b.x) && a.y.Equals(b.y) && a.width.Equals(b.width) && a.height.Equals(b.height);
    }

    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }

    public class PanelSettings : ScriptableObject
    {
        public RenderTexture targetTexture { get; set; }
        public PanelScaleMode scaleMode { get; set; } = PanelScaleMode.ConstantPhysicalSize;
        public float scale { get; set; } = 1f;
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
        public float match { get; set; }
        public float sortingOrder { get; set; }
        public bool clearColor { get; set; }
        public Color colorClearValue { get; set; } = Color.clear;
    }

    public static class RuntimePanelUtils
    {
        /// <summary>A screen position (y down, from the top left) in the panel's units.</summary>
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition / ((Panel)panel).ScaleFactor;

        public static Vector2 CameraTransformWorldToPanel(IPanel panel, Vector3 worldPosition, Camera camera)
        {
            Vector3 screen = camera.WorldToScreenPoint(worldPosition);
            return ScreenToPanel(panel, new Vector2(screen.x, Screen.height - screen.y));
        }
    }
}
