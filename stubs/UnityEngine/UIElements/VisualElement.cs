// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the VisualElement tree, its classes, inline style and style sheets,
// layout rectangles (from the stand-in's layout pass), callbacks, focus, pointer capture and scheduling.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        readonly List<(Type type, Delegate callback, TrickleDown phase)> callbacks = new List<(Type, Delegate, TrickleDown)>();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            foreach (var c in callbacks) if (c.type == typeof(TEventType) && c.phase == useTrickleDown && Equals(c.callback, callback)) return;
            callbacks.Add((typeof(TEventType), callback, useTrickleDown));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            callbacks.RemoveAll(c => c.type == typeof(TEventType) && c.phase == useTrickleDown && Equals(c.callback, callback));
        }

        // Runs this handler's callbacks for the event in one phase; a callback that throws is logged, as Unity does.
        internal void Invoke(EventBase evt, TrickleDown phase)
        {
            evt.currentTarget = this;
            foreach (var c in callbacks.ToArray())
            {
                if (c.type != evt.GetType() || c.phase != phase) continue;
                if (evt.isImmediatePropagationStopped) return;
                try { c.callback.DynamicInvoke(evt); }
                catch (System.Reflection.TargetInvocationException x) { Debug.LogException(x.InnerException); }
            }
        }

        public abstract void SendEvent(EventBase e);
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public bool delegatesFocus { get; set; }
        public abstract void Focus();
        public abstract void Blur();
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        VisualElement _target;
        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();
        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null) UnregisterCallbacksFromTarget();
                _target = value;
                if (_target != null) RegisterCallbacksOnTarget();
            }
        }
    }

    public class VisualElement : Focusable, IVisualElementScheduler
    {
        internal readonly List<VisualElement> kids = new List<VisualElement>();
        internal VisualElement hierarchyParent;
        VisualElement logicalParent;
        readonly List<string> classes = new List<string>();
        internal readonly InlineStyle inline = new InlineStyle();
        ResolvedStyle resolved;
        internal Panel elementPanel;
        bool enabled = true;
        internal bool repaintDirty = true, styleDirty = true;
        internal Rect localLayout = new Rect(0f, 0f, float.NaN, float.NaN);
        internal List<ScheduledItem> scheduled;

        public string name { get; set; }
        public string tooltip { get; set; }
        public object userData { get; set; }
        public PickingMode pickingMode { get; set; }
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        // --- tree ---
        public VisualElement parent => logicalParent;
        public virtual VisualElement contentContainer => this;
        public VisualElement this[int index] => contentContainer.kids[index];
        public int childCount => contentContainer.kids.Count;
        public IEnumerable<VisualElement> Children() => contentContainer.kids;
        public int IndexOf(VisualElement element) => contentContainer.kids.IndexOf(element);

        public void Add(VisualElement child) => Insert(childCount, child);

        public void Insert(int index, VisualElement child)
        {
            var into = contentContainer;
            if (child.hierarchyParent == into && into.kids.IndexOf(child) < index) index--;
            child.RemoveFromHierarchy();
            into.kids.Insert(index, child);
            child.hierarchyParent = into;
            child.logicalParent = this;
            child.SetPanel(into.elementPanel);
            child.RestyleTree();
        }

        public void Remove(VisualElement element)
        {
            if (element.hierarchyParent != contentContainer) throw new ArgumentException("This VisualElement is not my child");
            element.RemoveFromHierarchy();
        }

        public void RemoveAt(int index) => contentContainer.kids[index].RemoveFromHierarchy();

        public void Clear()
        {
            while (contentContainer.kids.Count > 0) contentContainer.kids[contentContainer.kids.Count - 1].RemoveFromHierarchy();
        }

        public void RemoveFromHierarchy()
        {
            if (hierarchyParent == null) return;
            hierarchyParent.kids.Remove(this);
            hierarchyParent = logicalParent = null;
            SetPanel(null);
        }

        public void BringToFront()
        {
            if (hierarchyParent == null) return;
            hierarchyParent.kids.Remove(this);
            hierarchyParent.kids.Add(this);
        }

        public void SendToBack()
        {
            if (hierarchyParent == null) return;
            hierarchyParent.kids.Remove(this);
            hierarchyParent.kids.Insert(0, this);
        }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (var e = hierarchyParent; e != null; e = e.hierarchyParent) if (e is T t) return t;
            return null;
        }

        // Attaching to or leaving a panel, for this element and all below it.
        internal void SetPanel(Panel to)
        {
            if (elementPanel == to) return;
            var from = elementPanel;
            if (from != null)
            {
                using (var e = DetachFromPanelEvent.GetPooled(from, to)) { e.target = this; Invoke(e, TrickleDown.TrickleDown); Invoke(e, TrickleDown.NoTrickleDown); }
                from.Forget(this);
            }
            elementPanel = to;
            styleDirty = repaintDirty = true;
            if (scheduled != null)
                foreach (var item in scheduled)
                    if (to == null) UiScheduler.items.Remove(item);
                    else if (from == null) item.Attached();
            if (to != null)
                using (var e = AttachToPanelEvent.GetPooled(from, to)) { e.target = this; Invoke(e, TrickleDown.TrickleDown); Invoke(e, TrickleDown.NoTrickleDown); }
            foreach (var kid in kids.ToArray()) kid.SetPanel(to);
        }

        // --- classes ---
        public void AddToClassList(string className) { if (!classes.Contains(className)) { classes.Add(className); Restyle(); } }
        public void RemoveFromClassList(string className) { if (classes.Remove(className)) Restyle(); }
        public void ToggleInClassList(string className) => EnableInClassList(className, !ClassListContains(className));
        public void EnableInClassList(string className, bool enable) { if (enable) AddToClassList(className); else RemoveFromClassList(className); }
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public IEnumerable<string> GetClasses() => classes.ToArray();

        // --- style sheets: the ones attached here (UXML <Style>) and above apply; inline values win over their rules ---
        internal List<StyleSheet> styleSheetList;
        internal List<string> ruled;   // declarations of the matching rules, outermost sheet first (null: none match)
        InlineStyle merged;
        internal InlineStyle computed => merged ?? inline;

        internal void Restyle()
        {
            var above = new Stack<VisualElement>();
            for (var e = this; e != null; e = e.hierarchyParent) if (e.styleSheetList != null) above.Push(e);
            var found = new List<string>();
            foreach (var e in above) foreach (var sheet in e.styleSheetList) found.AddRange(sheet.Match(this));
            bool had = ruled != null;
            ruled = found.Count > 0 ? found : null;
            Merge();
            if (had || ruled != null) styleDirty = repaintDirty = true;
        }

        internal void RestyleTree() { Restyle(); foreach (var kid in kids) kid.RestyleTree(); }

        // The style in effect: the rules' values, then the inline ones over them (redone each panel update).
        internal void Merge()
        {
            if (ruled == null) { merged = null; return; }
            var style = new InlineStyle();
            foreach (var declarations in ruled) style.Apply(declarations);
            style.Overlay(inline);
            merged = style;
        }

        // --- style and state ---
        public IStyle style => inline;
        public IResolvedStyle resolvedStyle => resolved ??= new ResolvedStyle(this);
        internal ICustomStyle customStyle => new CustomStyle(computed.custom);
        public IPanel panel => elementPanel;
        public bool enabledSelf => enabled;
        public bool enabledInHierarchy
        {
            get { for (var e = this; e != null; e = e.hierarchyParent) if (!e.enabled) return false; return true; }
        }
        /// <summary>
        /// Only stores the flag that enabledInHierarchy and Focus read; Unity also sets the
        /// disabled pseudo-state on the element and its descendants, so :disabled styling never
        /// follows from this call in the stub.
        /// </summary>
        public void SetEnabled(bool value) => enabled = value;
        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        // Shown: displayed, with every ancestor displayed, on a panel.
        internal bool displayedInHierarchy
        {
            get
            {
                for (var e = this; e != null; e = e.hierarchyParent) if (e.resolvedStyle.display == DisplayStyle.None) return false;
                return elementPanel != null;
            }
        }

        public void MarkDirtyRepaint() => repaintDirty = true;
        // The size of the element's own content (text, image) for the layout pass.
        internal virtual Vector2 MeasureContent() => Vector2.zero;

        // --- geometry: the last layout pass, moved by translate and scale ---
        public Rect layout => localLayout;
        public Rect contentRect
        {
            get
            {
                var r = resolvedStyle;
                float left = r.paddingLeft + r.borderLeftWidth, top = r.paddingTop + r.borderTopWidth;
                return new Rect(left, top, localLayout.width - left - r.paddingRight - r.borderRightWidth,
                    localLayout.height - top - r.paddingBottom - r.borderBottomWidth);
            }
        }

        // A point in this element's space, in its parent's.
        Vector2 ToParent(Vector2 p)
        {
            // Only translate, scale and transform-origin are applied; the rotate style is ignored,
            // while Unity's transform also rotates, so world points and bounds of a rotated
            // element differ from Unity's.
            Vector2 at = localLayout.position, size = localLayout.size, origin = size * 0.5f;
            var s = computed;
            if (s.transformOrigin.keyword == StyleKeyword.Undefined)
                origin = new Vector2(s.transformOrigin.value.x.Of(size.x), s.transformOrigin.value.y.Of(size.y));
            if (s.translate.keyword == StyleKeyword.Undefined)
                at += new Vector2(s.translate.value.x.Of(size.x), s.translate.value.y.Of(size.y));
            Vector2 scale = s.scale.keyword == StyleKeyword.Undefined ? (Vector2)s.scale.value.value : Vector2.one;
            return at + origin + Vector2.Scale(p - origin, scale);
        }

        Vector2 FromParent(Vector2 p)
        {
            Vector2 o = ToParent(Vector2.zero), x = ToParent(Vector2.right) - o, y = ToParent(Vector2.up) - o;
            return new Vector2((p.x - o.x) / x.x, (p.y - o.y) / y.y);
        }

        public Vector2 LocalToWorld(Vector2 p)
        {
            for (var e = this; e != null; e = e.hierarchyParent) p = e.ToParent(p);
            return p;
        }

        public Vector2 WorldToLocal(Vector2 p)
        {
            if (hierarchyParent != null) p = hierarchyParent.WorldToLocal(p);
            return FromParent(p);
        }

        public Rect LocalToWorld(Rect r)
        {
            Vector2 a = LocalToWorld(r.min), b = LocalToWorld(r.max);
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        public Rect WorldToLocal(Rect r)
        {
            Vector2 a = WorldToLocal(r.min), b = WorldToLocal(r.max);
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        public Rect worldBound => LocalToWorld(new Rect(0f, 0f, localLayout.width, localLayout.height));

        public bool ContainsPoint(Vector2 localPoint) =>
            localPoint.x >= 0f && localPoint.y >= 0f && localPoint.x <= localLayout.width && localPoint.y <= localLayout.height;

        // --- events ---
        public override void SendEvent(EventBase e) => EventDispatch.Dispatch(this, e);
        internal virtual void ExecuteDefaultAction(EventBase evt) { }

        // --- focus ---
        public override void Focus()
        {
            // Unity also refuses focus to an element that is hidden or not displayed, and with
            // delegatesFocus set hands focus to a focusable child; this stub checks neither and
            // never reads delegatesFocus.
            if (!focusable || elementPanel == null || !enabledInHierarchy) return;
            elementPanel.focusController.focusedElement = this;
        }

        public override void Blur()
        {
            if (elementPanel != null && elementPanel.focusController.focusedElement == this) elementPanel.focusController.focusedElement = null;
        }

        // --- pointer capture ---
        public void CapturePointer(int pointerId) => elementPanel?.Capture(pointerId, this);
        public bool HasPointerCapture(int pointerId) => elementPanel != null && elementPanel.CapturedBy(pointerId) == this;
        public void ReleasePointer(int pointerId) { if (HasPointerCapture(pointerId)) elementPanel.Release(pointerId); }

        // --- manipulators ---
        public void AddManipulator(IManipulator manipulator) { if (manipulator != null) manipulator.target = this; }
        public void RemoveManipulator(IManipulator manipulator) { if (manipulator != null) manipulator.target = null; }

        // --- scheduling ---
        public IVisualElementScheduler schedule => this;
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action<TimerState> timerUpdateEvent) => new ScheduledItem(this, timerUpdateEvent);
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action updateEvent) => new ScheduledItem(this, _ => updateEvent());

        public override string ToString() => GetType().Name + (string.IsNullOrEmpty(name) ? "" : " " + name);
    }

    // --- queries ---
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string[] classNames;
        public UQueryBuilder(VisualElement root, string name, string[] classNames) { this.root = root; this.name = name; this.classNames = classNames; }

        void Walk(VisualElement e, List<T> into)
        {
            if (e is T t && (name == null || e.name == name) && (classNames == null || Array.TrueForAll(classNames, c => c == null || e.ClassListContains(c))))
                into.Add(t);
            foreach (var kid in e.kids) Walk(kid, into);
        }

        public List<T> ToList() { var list = new List<T>(); Walk(root, list); return list; }
        public UQueryState<T> Build() => new UQueryState<T>(ToList());
        public void ForEach(Action<T> funcCall) { foreach (var e in ToList()) funcCall(e); }
        public T First() { var list = ToList(); return list.Count > 0 ? list[0] : null; }
        public T Last() { var list = ToList(); return list.Count > 0 ? list[list.Count - 1] : null; }
        public T AtIndex(int index) { var list = ToList(); return index < list.Count ? list[index] : null; }
    }

    public struct UQueryState<T> : IEnumerable<T> where T : VisualElement
    {
        readonly List<T> found;
        internal UQueryState(List<T> found) { this.found = found; }
        public void ForEach(Action<T> funcCall) { foreach (var e in found) funcCall(e); }
        public List<T> ToList() => new List<T>(found);
        public T First() => found.Count > 0 ? found[0] : null;
        public IEnumerator<T> GetEnumerator() => found.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class UQueryExtensions
    {
        static string[] Classes(string className) => className == null ? null : new[] { className };
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, Classes(className)).First();
        public static T Q<T>(this VisualElement e, string name, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes).First();
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Q<VisualElement>(name, className);
        public static VisualElement Q(this VisualElement e, string name, params string[] classes) => e.Q<VisualElement>(name, classes);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, Classes(className));
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name, params string[] classes) where T : VisualElement
            => new UQueryBuilder<T>(e, name, classes);
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null)
            => new UQueryBuilder<VisualElement>(e, name, Classes(className));
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name, params string[] classes)
            => new UQueryBuilder<VisualElement>(e, name, classes);
    }

    // --- custom style properties (from a UXML inline style's --name entries) ---
    public struct CustomStyleProperty<T>
    {
        public string name { get; }
        public CustomStyleProperty(string propertyName) { name = propertyName; }
    }

    public interface ICustomStyle
    {
        bool TryGetValue<T>(CustomStyleProperty<T> property, out T value);
    }

    sealed class CustomStyle : ICustomStyle
    {
        readonly Dictionary<string, string> values;
        public CustomStyle(Dictionary<string, string> values) { this.values = values; }
        public bool TryGetValue<T>(CustomStyleProperty<T> property, out T value)
        {
            value = default;
            if (values == null || !values.TryGetValue(property.name, out var text)) return false;
            object parsed = typeof(T) == typeof(Color) ? InlineStyle.ParseColor(text)
                : typeof(T) == typeof(string) ? text.Trim('"', '\'')
                : Convert.ChangeType(text.Replace("px", ""), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            value = (T)parsed;
            return true;
        }
    }
}
