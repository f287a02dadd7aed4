using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// Health and shield bars over ships, drawn as elements of the readout
    /// layer and placed from world positions each frame: Begin, one Add per
    /// bar, End. Bars left over from the last frame are hidden.
    /// </summary>
    public sealed class WorldBars
    {
        /// <summary>The hull colour of a hostile's bar, and of a friend's.</summary>
        public static readonly Color Foe = new Color(1f, 0.29f, 0.29f);
        public static readonly Color Friend = new Color(0.29f, 0.87f, 0.35f);

        const float Width = 46f;
        const float Height = 4f;
        static readonly Color Track = new Color(0.09f, 0.2f, 0.28f, 0.9f);
        static readonly Color ShieldColour = new Color(0.23f, 0.66f, 1f);

        sealed class Bar
        {
            public VisualElement Root, Hull, Shield, ShieldTrack;
        }

        readonly VisualElement layer;
        readonly List<Bar> bars = new List<Bar>();
        int used;

        public WorldBars(VisualElement layer)
        {
            this.layer = layer;
        }

        public void Begin() => used = 0;

        /// <summary>One bar over <paramref name="world"/>; health and shield
        /// are shares of full, no shield row when it is null. A marked bar is
        /// framed.</summary>
        public void Add(Camera camera, Vector3 world, float health, float? shield, Color kind, float scale, bool marked)
        {
            // Points behind the camera (viewport z ≤ 0), and a layer not yet on a panel, use up no
            // bar, so End hides the bar this call would have taken.
            if (layer?.panel == null || camera.WorldToViewportPoint(world).z <= 0f) return;
            // The pool only grows, and bars are reused in the order Add is called.
            if (used == bars.Count) bars.Add(Make());
            Bar bar = bars[used++];
            Vector2 at = RuntimePanelUtils.CameraTransformWorldToPanel(layer.panel, world, camera);
            float w = Width * scale;
            // The bar is centred on the point with its top edge on it. For example, scale 1.5
            // gives a bar 69 px wide.
            bar.Root.style.left = at.x - w * 0.5f;
            bar.Root.style.top = at.y;
            bar.Root.style.width = w;
            bar.Hull.style.width = Length.Percent(Mathf.Clamp01(health) * 100f);
            bar.Hull.style.backgroundColor = kind;
            // Without a shield the whole shield row is hidden; its fill width is still set, to 0.
            bar.ShieldTrack.style.display = shield.HasValue ? DisplayStyle.Flex : DisplayStyle.None;
            bar.Shield.style.width = Length.Percent(Mathf.Clamp01(shield ?? 0f) * 100f);
            bar.Root.EnableInClassList("world-bar--marked", marked);
            bar.Root.style.display = DisplayStyle.Flex;
        }

        public void End()
        {
            // Bars not claimed since Begin are hidden. Skipping End leaves last frame's bars on
            // screen.
            for (int i = used; i < bars.Count; i++) bars[i].Root.style.display = DisplayStyle.None;
        }

        Bar Make()
        {
            var bar = new Bar { Root = new VisualElement { pickingMode = PickingMode.Ignore } };
            bar.Root.AddToClassList("world-bar");
            bar.Root.style.position = Position.Absolute;
            // The hull's track is never toggled, so only the shield's track is kept.
            bar.Hull = Row(bar.Root, out _);
            bar.Shield = Row(bar.Root, out bar.ShieldTrack);
            bar.Shield.style.backgroundColor = ShieldColour;
            layer.Add(bar.Root);
            return bar;
        }

        static VisualElement Row(VisualElement parent, out VisualElement track)
        {
            track = new VisualElement { pickingMode = PickingMode.Ignore };
            track.style.height = Height;
            track.style.marginTop = 1f;
            track.style.backgroundColor = Track;
            var fill = new VisualElement { pickingMode = PickingMode.Ignore };
            fill.style.height = Height;
            track.Add(fill);
            parent.Add(track);
            return fill;
        }
    }
}
