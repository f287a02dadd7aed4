/*
 * Draws one sector's small map and turns clicks on it back into sector coordinates. Nothing is
 * placed or painted until SetBounds has given the sector's half extents, and the click handler
 * ignores presses until then. Lanes, fixed blips and the route are kept until replaced. Update
 * stores the own ship's pose and this frame's blips, places the text labels as absolute children
 * of the surface, and marks it dirty so Draw paints lanes, route, blips and the own-ship arrow
 * with Painter2D. The size step lives here and goes to the HUD together with the sector's aspect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.UI;
using Norrerel.Shared;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The HUD's small map, drawn into its #minimap: the sector's picture and
    /// safe lanes, the blips, the autopilot route and the own ship with its
    /// pilot's name. A click asks for a route to the spot, a right click pings
    /// it; the map's − and + buttons step its size.
    /// </summary>
    public sealed class MinimapController
    {
        /// <summary>
        /// Both carry the sector x and z under the press: Navigate for the left button, Ping for
        /// the right.
        /// </summary>
        public event Action<float, float> Navigate;
        public event Action<float, float> Ping;

        /// <summary>
        /// Seconds over which a ping's ring grows from radius 3 to 12 and fades to clear; an older
        /// ping stays at full spread with zero alpha.
        /// </summary>
        const float PingLife = 5f;
        static readonly Color LaneColour = new Color(0.24f, 0.86f, 0.52f, 0.14f);
        static readonly Color RouteColour = new Color(0.56f, 0.85f, 1f, 0.8f);
        static readonly Color OwnColour = new Color(0.56f, 0.85f, 1f);

        readonly HudController hud;
        readonly VisualElement surface;
        readonly VisualElement panel;
        readonly Image backdrop;
        readonly Label owner;
        /// <summary>
        /// Pool of label elements reused from frame to frame; spare ones are hidden, never removed.
        /// </summary>
        readonly List<Label> labels = new List<Label>();
        readonly List<MapBlip> statics = new List<MapBlip>();
        readonly List<MapBlip> blips = new List<MapBlip>();
        readonly List<SafeLane> lanes = new List<SafeLane>();
        SectorBounds bounds;
        Vector2? route;
        float ownX, ownZ, ownYaw;
        /// <summary>
        /// The current size step, 1-based and held within 1..UiCatalog.MapSides.Count by Resize.
        /// </summary>
        int size = 2;

        public MinimapController(HudController hud)
        {
            this.hud = hud;
            surface = hud.MinimapSurface;
            // Showing and hiding act on the surface's parent so the whole panel goes with it; a
            // surface without a parent stands in for itself.
            panel = surface.parent ?? surface;
            // Ignores picking so presses on the picture reach the surface's own pointer handler.
            backdrop = new Image { pickingMode = PickingMode.Ignore, scaleMode = ScaleMode.StretchToFill };
            backdrop.style.position = Position.Absolute;
            backdrop.style.left = backdrop.style.top = backdrop.style.right = backdrop.style.bottom = 0f;
            surface.Add(backdrop);
            owner = Text();
            surface.generateVisualContent += Draw;
            surface.RegisterCallback<PointerDownEvent>(OnPointerDown);
            // Resize clamps, so − at the smallest size and + at the largest leave the size
            // unchanged.
            hud.MapSmallerPressed += () => Resize(size - 1);
            hud.MapBiggerPressed += () => Resize(size + 1);
        }

        public bool Visible => UiText.IsShown(panel);

        public void SetVisible(bool visible) => UiText.Show(panel, visible);

        /// <summary>Steps through the sizes, back to the smallest after the largest.</summary>
        public void CycleSize() => Resize(size % UiCatalog.MapSides.Count + 1);

        void Resize(int next)
        {
            // CycleSize wraps instead: with three sides, size 3 gives 3 % 3 + 1 = 1.
            size = Mathf.Clamp(next, 1, UiCatalog.MapSides.Count);
            // The map keeps the sector's proportions.
            float tall = bounds != null && bounds.HalfX > 0 ? (float)(bounds.HalfZ / bounds.HalfX) : 1f;
            // Aspect example: HalfX 1000 and HalfZ 500 give 0.5; without bounds, or with HalfX 0,
            // it is 1.
            hud.SetMapSize(size, tall);
            surface.MarkDirtyRepaint();
        }

        /// <summary>The sector's picture; <paramref name="window"/> is the part
        /// of it that covers the sector, the whole picture when null.</summary>
        public void SetBackdrop(Texture picture, Rect? window)
        {
            backdrop.image = picture;
            // A null window maps the whole picture.
            backdrop.uv = window ?? new Rect(0f, 0f, 1f, 1f);
            UiText.Show(backdrop, picture != null);
        }

        public void SetBounds(SectorBounds sector)
        {
            bounds = sector;
            // Same step, but with the new sector's aspect.
            Resize(size);
        }

        public void SetLanes(IReadOnlyList<SafeLane> sectorLanes)
        {
            lanes.Clear();
            // A null list leaves the map without lanes.
            if (sectorLanes != null) lanes.AddRange(sectorLanes);
            surface.MarkDirtyRepaint();
        }

        /// <summary>The blips that stay for the whole sector, such as the base.</summary>
        public void SetStatic(List<MapBlip> fixedBlips)
        {
            statics.Clear();
            if (fixedBlips != null) statics.AddRange(fixedBlips);
            surface.MarkDirtyRepaint();
        }

        public void SetOwner(string name) => UiText.Set(owner, name ?? "");

        public void SetRoute(Vector2? to)
        {
            route = to;
            surface.MarkDirtyRepaint();
        }

        /// <summary>The own ship's pose and this frame's blips.</summary>
        public void Update(float x, float z, float yaw, List<MapBlip> live)
        {
            // Pose and blips are stored even when hidden or unbounded, so Draw has current data
            // once it can paint.
            ownX = x; ownZ = z; ownYaw = yaw;
            blips.Clear();
            if (live != null) blips.AddRange(live);
            if (!Visible || bounds == null) return;
            Rect r = surface.contentRect;
            Place(owner, ToMap(x, z, r));
            // Labels are handed out in order: fixed blips first, then live ones, skipping blips
            // with no text.
            int used = 0;
            foreach (var list in new[] { statics, blips })
                foreach (MapBlip b in list)
                {
                    if (string.IsNullOrEmpty(b.Label)) continue;
                    // Grows the pool by one only when every existing label is in use.
                    if (used == labels.Count) labels.Add(Text());
                    Label label = labels[used++];
                    UiText.Set(label, b.Label);
                    Place(label, ToMap(b.X, b.Z, r));
                    UiText.Show(label, true);
                }
            // Hides labels left over from a frame that needed more.
            for (int i = used; i < labels.Count; i++) UiText.Show(labels[i], false);
            surface.MarkDirtyRepaint();
        }

        Label Text()
        {
            var label = new Label { pickingMode = PickingMode.Ignore };
            label.AddToClassList("minimap__label");
            label.style.position = Position.Absolute;
            surface.Add(label);
            return label;
        }

        static void Place(Label label, Vector2 at)
        {
            // Puts the label's corner 4 units right of and 6 above the mapped point.
            label.style.left = at.x + 4f;
            label.style.top = at.y - 6f;
        }

        // Protocol x runs right and z runs down, as in the flight view.
        Vector2 ToMap(double x, double z, Rect r) => new Vector2(
            (float)((x + bounds.HalfX) / (2 * bounds.HalfX)) * r.width,
            (float)((z + bounds.HalfZ) / (2 * bounds.HalfZ)) * r.height);

        void OnPointerDown(PointerDownEvent evt)
        {
            Rect r = surface.contentRect;
            if (bounds == null || r.width <= 0f || r.height <= 0f) return;
            Vector2 at = surface.WorldToLocal((Vector2)evt.position);
            // Inverse of ToMap. Example: HalfX 1000, width 200, press at x 50 gives (0.25·2 −
            // 1)·1000 = −500, and ToMap(−500) maps back to 50.
            float x = (float)((at.x / r.width * 2 - 1) * bounds.HalfX);
            float z = (float)((at.y / r.height * 2 - 1) * bounds.HalfZ);
            // Presses with other buttons raise nothing but still stop propagating below.
            if (evt.button == 1) Ping?.Invoke(x, z);
            else if (evt.button == 0) Navigate?.Invoke(x, z);
            evt.StopPropagation();
        }

        void Draw(MeshGenerationContext context)
        {
            Rect r = surface.contentRect;
            if (bounds == null || r.width <= 0f || r.height <= 0f) return;
            Painter2D p = context.painter2D;

            p.fillColor = LaneColour;
            foreach (SafeLane lane in lanes)
            {
                // Each lane is filled as an axis-aligned rectangle with (X1, Z1) and (X2, Z2) as
                // opposite corners.
                Vector2 a = ToMap(lane.X1, lane.Z1, r), b = ToMap(lane.X2, lane.Z2, r);
                p.BeginPath();
                p.MoveTo(a); p.LineTo(new Vector2(b.x, a.y)); p.LineTo(b); p.LineTo(new Vector2(a.x, b.y));
                p.ClosePath();
                p.Fill();
            }

            // Mapped once, as the start of the route line and the centre of the arrow.
            Vector2 own = ToMap(ownX, ownZ, r);
            if (route.HasValue)
            {
                p.strokeColor = RouteColour;
                p.lineWidth = 1.5f;
                p.BeginPath();
                p.MoveTo(own);
                p.LineTo(ToMap(route.Value.x, route.Value.y, r));
                p.Stroke();
            }

            // Fixed blips go first so live blips paint over them.
            foreach (MapBlip b in statics) Blip(p, b, ToMap(b.X, b.Z, r));
            foreach (MapBlip b in blips) Blip(p, b, ToMap(b.X, b.Z, r));

            // The own ship: an arrow along its heading.
            Vector2 ahead = new Vector2(Mathf.Sin(ownYaw), Mathf.Cos(ownYaw));
            Vector2 side = new Vector2(-ahead.y, ahead.x);
            p.fillColor = OwnColour;
            p.BeginPath();
            // Tip 6 units ahead, rear corners 4 behind and 4 to each side, and a notch 2 behind
            // the centre; yaw 0 points toward growing z, down the map.
            p.MoveTo(own + ahead * 6f);
            p.LineTo(own - ahead * 4f + side * 4f);
            p.LineTo(own - ahead * 2f);
            p.LineTo(own - ahead * 4f - side * 4f);
            p.ClosePath();
            p.Fill();
        }

        /// <summary>
        /// Portal kinds get a ring, a ping a fading ring around a dot, a hostile a ring around a
        /// dot, and all other kinds a dot, larger for Boss and BaseCore.
        /// </summary>
        static void Blip(Painter2D p, MapBlip b, Vector2 at)
        {
            Color c = Colour(b.Kind);
            switch (b.Kind)
            {
                case BlipKind.Portal:
                case BlipKind.PortalLocked:
                case BlipKind.PortalGate:
                case BlipKind.PortalGateOutOfReach:
                    Ring(p, at, 4.5f, c, 2f);
                    break;
                case BlipKind.Ping:
                    // A ring that widens and fades over its life.
                    float t = Mathf.Clamp01(b.Age / PingLife);
                    // Example: Age 2.5 gives t 0.5, so alpha 0.5 and ring radius 7.5.
                    c.a = 1f - t;
                    Ring(p, at, 3f + 9f * t, c, 1.5f);
                    Dot(p, at, 2f, c);
                    break;
                case BlipKind.Hostile:
                    Ring(p, at, 4f, c, 1.5f);
                    Dot(p, at, 2.5f, c);
                    break;
                default:
                    Dot(p, at, b.Kind == BlipKind.Boss || b.Kind == BlipKind.BaseCore ? 4f : 2.5f, c);
                    break;
            }
        }

        static void Dot(Painter2D p, Vector2 at, float radius, Color c)
        {
            p.fillColor = c;
            p.BeginPath();
            // A full circle; Fill and Stroke then draw it solid or as an outline.
            p.Arc(at, radius, 0f, 360f);
            p.Fill();
        }

        static void Ring(Painter2D p, Vector2 at, float radius, Color c, float width)
        {
            p.strokeColor = c;
            p.lineWidth = width;
            p.BeginPath();
            p.Arc(at, radius, 0f, 360f);
            p.Stroke();
        }

        /// <summary>
        /// Kinds without a case, such as Ping, get white; locked and out-of-reach portals share one
        /// grey.
        /// </summary>
        static Color Colour(BlipKind kind)
        {
            switch (kind)
            {
                case BlipKind.Creature: return UiCatalog.Hex("#f0c04a");
                case BlipKind.Elite: return UiCatalog.Hex("#ff8a3d");
                case BlipKind.Boss: return UiCatalog.Hex("#ff3b5c");
                case BlipKind.Pilot: return UiCatalog.Hex("#8fd8ff");
                case BlipKind.Criminal: return UiCatalog.Hex("#ff4fd8");
                case BlipKind.GroupMember: return UiCatalog.Hex("#3ddc84");
                case BlipKind.Hostile: return UiCatalog.Hex("#ff4040");
                case BlipKind.Fading: return UiCatalog.Hex("#9aa4b0");
                case BlipKind.Portal: return UiCatalog.Hex("#5fe1ff");
                case BlipKind.PortalGate: return UiCatalog.Hex("#c58bff");
                case BlipKind.PortalLocked:
                case BlipKind.PortalGateOutOfReach: return UiCatalog.Hex("#6c7a89");
                case BlipKind.BaseCore: return UiCatalog.Hex("#ffd56a");
                default: return Color.white;
            }
        }
    }
}
