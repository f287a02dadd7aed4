// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): UIDocument, the component that shows a UXML tree on a panel.
// Enabling it fills rootVisualElement from visualTreeAsset and puts it on the panel of its panelSettings
// (documents of one panel ordered by sortingOrder); disabling it takes the tree off the panel.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> active = new List<UIDocument>();
        PanelSettings _panelSettings;
        VisualTreeAsset _visualTreeAsset;
        float _sortingOrder;
        VisualElement root;

        public VisualElement rootVisualElement => root;

        public PanelSettings panelSettings
        {
            get => _panelSettings;
            set { _panelSettings = value; if (root != null && isActiveAndEnabled) Attach(); }
        }

        public VisualTreeAsset visualTreeAsset
        {
            get => _visualTreeAsset;
            set { _visualTreeAsset = value; if (isActiveAndEnabled) Build(); }
        }

        public float sortingOrder
        {
            get => _sortingOrder;
            set { _sortingOrder = value; if (root != null && isActiveAndEnabled) Attach(); }
        }

        void OnEnable()
        {
            Build();
            active.Add(this);
        }

        void OnDisable()
        {
            root?.RemoveFromHierarchy();
            active.Remove(this);
        }

        // The root stays the same element; its content is cloned anew on each enable, as in Unity.
        void Build()
        {
            if (root == null)
            {
                root = new TemplateContainer { name = gameObject.name + "-container", pickingMode = PickingMode.Ignore };
                root.style.position = Position.Absolute;
                root.style.left = root.style.top = root.style.right = root.style.bottom = 0f;
            }
            root.RemoveFromHierarchy();
            root.Clear();
            _visualTreeAsset?.CloneTree(root);
            Attach();
        }

        // Onto the panel of panelSettings, after the documents with a lower or equal sortingOrder.
        void Attach()
        {
            root.RemoveFromHierarchy();
            if (_panelSettings == null) return;
            var tree = Panel.For(_panelSettings).visualTree;
            int at = 0;
            while (at < tree.childCount && OrderOf(tree[at]) <= _sortingOrder) at++;
            tree.Insert(at, root);
        }

        static float OrderOf(VisualElement documentRoot)
        {
            foreach (var d in active) if (d.root == documentRoot) return d._sortingOrder;
            return 0f;
        }
    }
}
