using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// The shaded half ring behind the fire button: dark shading in shrinking half discs,
    /// a faint warm glow at its centre, a warm rim and a dashed inner ring.
    /// </summary>
    [UxmlElement]
    public partial class FireRingDisc : VisualElement
    {
        /// <summary>
        /// Radius in dp. The disc is drawn from this rather than from the layout.
        /// </summary>
        [UxmlAttribute]
        public float radius
        {
            get => _radius;
            // Drawing reads _radius rather than the layout, so a new radius would not repaint on
            // its own. This mark covers that.
            set { _radius = value; MarkDirtyRepaint(); }
        }

        float _radius = 120f;

        public FireRingDisc()
        {
            AddToClassList("firering__disc");
            // Decoration only: pointer events pass through to whatever lies beneath.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        // A semicircular outline of radius r bulging to the left, traversed from (width, 0)
        // along the top, round the arc and back out along the bottom to (width, 2r).
        void Outline(Painter2D p, float r, float width, bool close)
        {
            var centre = new Vector2(r, r);
            p.BeginPath();
            p.MoveTo(new Vector2(width, 0f));
            p.LineTo(new Vector2(r, 0f));
            // In the y-down space 270° is the top point (r, 0). Running counter-clockwise to 90°
            // passes 180°, the leftmost point (0, r), and ends at (r, 2r).
            p.Arc(centre, r, Angle.Degrees(270), Angle.Degrees(90), ArcDirection.CounterClockwise);
            p.LineTo(new Vector2(width, 2f * r));
            // Left open for the rim stroke, so no edge is drawn down the right-hand side.
            if (close) p.ClosePath();
        }

        // A half disc bulging left from its centre, extended right out to the width.
        void HalfDisc(Painter2D p, Vector2 centre, float rr, float width, bool whole)
        {
            // The whole case draws the outline at the origin and ignores centre. It only matches
            // the other layers when rr equals centre.x and centre.y, as it does for the outermost
            // layer.
            if (whole)
            {
                Outline(p, rr, width, true);
                p.Fill();
                return;
            }

            p.BeginPath();
            p.MoveTo(new Vector2(centre.x, centre.y - rr));
            p.Arc(centre, rr, Angle.Degrees(270), Angle.Degrees(90), ArcDirection.CounterClockwise);
            // Math.Max keeps the closing edge from falling left of the centre when width is
            // smaller than centre.x.
            p.LineTo(new Vector2(Math.Max(width, centre.x), centre.y + rr));
            p.LineTo(new Vector2(Math.Max(width, centre.x), centre.y - rr));
            p.ClosePath();
            p.Fill();
        }

        void Draw(MeshGenerationContext context)
        {
            float d = _radius;

            // The shapes run right to the wider of the element and the radius.
            float width = Math.Max(contentRect.width, d);

            // With the centre at (d, d), the disc's top touches y = 0 and its leftmost point
            // touches x = 0. It spans 2d in height whatever the element's own height.
            var centre = new Vector2(d, d);
            var p = context.painter2D;

            // Dark shading in five shrinking half discs, then a faint warm glow at the centre.
            p.fillGradient = default;
            // Radii are 1, 0.8, 0.6, 0.4 and 0.2 of the radius, which is 120, 96, 72, 48 and 24 at
            // the default. The outer layer is 0.20 alpha and each inner one 0.10. They stack, so
            // the shading deepens toward the centre.
            for (int k = 0; k < 5; k++)
            {
                float z = _radius * (1f - k / 5f);
                p.fillColor = new Color(0.03137255f, 0.05490196f, 0.09803922f, k == 0 ? 0.20f : 0.10f);
                HalfDisc(p, centre, z, width, whole: k == 0);
            }

            // Four layers at 0.46, 0.345, 0.23 and 0.115 of the radius (55.2, 41.4, 27.6 and 13.8
            // at 120). Each is 4% alpha, stacking to about 15% in the middle.
            for (int j = 0; j < 4; j++)
            {
                p.fillColor = new Color(1f, 0.43137255f, 0.23529412f, 0.04f);
                HalfDisc(p, centre, _radius * 0.46f * (1f - j / 4f), width, whole: false);
            }

            // A warm rim along the outline, then a dashed inner ring.
            var colour = new Color(1f, 0.627451f, 0.39215687f, 0.34f);
            Outline(p, d, width, close: false);
            p.strokeFillGradient = default;
            p.strokeColor = colour;
            p.lineWidth = 1.5f;
            p.lineJoin = LineJoin.Round;
            p.Stroke();

            var outer = new Color(1f, 0.6666667f, 0.43137255f, 0.16f);
            p.strokeColor = outer;
            p.lineWidth = 1f;
            p.SetDashPattern(4, 4);
            p.BeginPath();
            // The ring sits at 0.58 of the radius, about 70 at the default of 120.
            p.Arc(centre, d * 0.58f, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
            p.ClosePath();
            p.Stroke();
            // Reset to solid so the dash does not carry into later strokes on the same painter.
            p.SetDashPattern(0, 0);
        }
    }

    /// <summary>
    /// A clockwise pie sweep over an ability button, showing how far it has recharged.
    /// </summary>
    public class CapSweep : VisualElement
    {
        float _progress;
        Color _colour = new Color(0.5882353f, 0.8039216f, 1f, 0.40f);

        public CapSweep()
        {
            AddToClassList("ability__wipe");
            // The button is the click target. A sweep hogging the pointer would eat
            // the press.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        /// <summary>
        /// Progress is clamped to 0–1 before the comparison, so out-of-range input matches the
        /// stored value. The 0.002 threshold is about 0.7° of sweep. A colour change always
        /// repaints.
        /// </summary>
        public void Set(float progress, Color colour)
        {
            // Tiny changes are skipped, so a steady timer does not repaint every frame.
            progress = Mathf.Clamp01(progress);
            if (Mathf.Abs(progress - _progress) < 0.002f && colour == _colour) return;
            _progress = progress;
            _colour = colour;
            MarkDirtyRepaint();
        }

        void Draw(MeshGenerationContext context)
        {
            // At zero progress the element is left empty.
            if (_progress <= 0f) return;

            var r = contentRect;
            // The radius comes from the shorter side, so the sweep stays round and inside a
            // non-square button.
            float rad = Math.Min(r.width, r.height) / 2f;
            if (rad <= 0f) return;

            var centre = r.center;
            var p = context.painter2D;

            p.fillGradient = default;
            p.fillColor = _colour;
            p.BeginPath();

            // A full recharge draws the whole disc rather than a pie slice that
            // almost closes.
            if (_progress >= 0.999f)
            {
                p.Arc(centre, rad, Angle.Degrees(0), Angle.Degrees(360), ArcDirection.Clockwise);
            }
            else
            {
                // Starting at the centre makes the path a pie slice rather than a chord segment.
                p.MoveTo(centre);
                // -90° is the top in y-down space. For example, 0.25 sweeps clockwise from the top
                // to 0°, the right-hand point.
                p.Arc(centre, rad, Angle.Degrees(-90), Angle.Degrees(-90 + 360 * _progress), ArcDirection.Clockwise);
            }

            p.ClosePath();
            p.Fill(FillRule.NonZero);
        }
    }

    /// <summary>
    /// The red danger vignette, drawn as its own element rather than a child of the wash.
    /// </summary>
    /// <remarks>
    /// Transparent out to 42% of the half-diagonal, then rising to 42% opacity at the
    /// corners. Drawn as a vertex grid so the falloff is sampled per vertex.
    /// </remarks>
    public class DamageFlash : VisualElement
    {
        /// <summary>
        /// This gives 25 × 25 vertices and 3456 indices. Indices are ushort, so the highest one,
        /// (Cells + 1)² − 1, must not exceed 65535.
        /// </summary>
        const int Cells = 24;

        /// <summary>
        /// Full alpha here; each vertex overwrites the alpha with its falloff.
        /// </summary>
        static readonly Color32 Hot = new Color32(255, 40, 40, 255);

        public DamageFlash()
        {
            AddToClassList("damage-flash");
            pickingMode = PickingMode.Ignore;
            // A flash overlay that swallowed a touch would block the play screen while it
            // is mostly transparent.
            generateVisualContent += Draw;
        }

        void Draw(MeshGenerationContext context)
        {
            var r = contentRect;
            if (r.width <= 0f || r.height <= 0f) return;

            var data = context.Allocate((Cells + 1) * (Cells + 1), Cells * Cells * 6);

            var c = r.center;
            // Scaling the half-extents by √2 makes rad reach exactly 1 at the corners, where dx =
            // dy = 1/√2. At the middle of an edge rad is about 0.707.
            float hx = r.width / 2f * Mathf.Sqrt(2f);
            float hy = r.height / 2f * Mathf.Sqrt(2f);

            for (int j = 0; j <= Cells; j++)
            {
                for (int i = 0; i <= Cells; i++)
                {
                    float px = r.x + r.width * i / Cells;
                    float py = r.y + r.height * j / Cells;

                    float dx = (px - c.x) / hx;
                    float dy = (py - c.y) / hy;
                    float rad = Mathf.Sqrt(dx * dx + dy * dy);

                    // None inside 42% of the radius, rising to 42% opacity at its edge.
                    float falloff = Mathf.Clamp01((rad - 0.42f) / 0.58f) * 0.42f;

                    // Worked: a corner gives 0.42, alpha 107. An edge midpoint gives about 0.21,
                    // alpha 53. The centre gives 0.
                    Color32 colour = Hot;
                    colour.a = (byte)Mathf.RoundToInt(falloff * 255f);

                    data.SetNextVertex(new Vertex
                    {
                        position = new Vector3(px, py, Vertex.nearZ),
                        tint = colour,
                    });
                }
            }

            for (int j = 0; j < Cells; j++)
            {
                for (int i = 0; i < Cells; i++)
                {
                    // Vertices are stored row by row, Cells + 1 per row. So a cell's corners are a
                    // (top left), b (right of a), c (below a) and d (below b).
                    int a = j * (Cells + 1) + i;
                    int b = a + 1;
                    int cIdx = a + (Cells + 1);
                    int dIdx = cIdx + 1;

                    // Two triangles per cell, a-b-c and b-d-c, share the b–c diagonal.
                    data.SetNextIndex((ushort)a);
                    data.SetNextIndex((ushort)b);
                    data.SetNextIndex((ushort)cIdx);
                    data.SetNextIndex((ushort)b);
                    data.SetNextIndex((ushort)dIdx);
                    data.SetNextIndex((ushort)cIdx);
                }
            }
        }
    }

    /// <summary>
    /// The COMBAT panel's cut rectangle: a GlassCard with one corner taken off.
    /// </summary>
    public class CutPanelBackground : VisualElement
    {
        static readonly Color Mid = new Color(0.047058824f, 0.18039216f, 0.25882354f, 0.88f);
        static readonly Color Rim = new Color(0.49411765f, 0.9490196f, 0.9411765f, 0.75f);

        /// <summary>
        /// Both legs of the cut are 14, measured from the inset edges.
        /// </summary>
        const float Cut = 14f;

        readonly CutCorner _corner;
        readonly float _rimWidth;

        public CutPanelBackground(CutCorner corner, float rimWidth)
        {
            _corner = corner;
            _rimWidth = rimWidth;
            AddToClassList("cutpanel__bg");
            pickingMode = PickingMode.Ignore;
            // Absolute and pinned at zero on all four sides, so it fills its parent.
            style.position = Position.Absolute;
            style.left = style.top = style.right = style.bottom = 0;
            generateVisualContent += Draw;
        }

        void Shape(Painter2D p, Rect r)
        {
            // Half the rim: the stroke is centred on its path, so insetting by half keeps
            // the whole stroke inside the element.
            float half = _rimWidth / 2f;
            // With a rim width of 2, every edge moves in by 1.
            float left = r.xMin + half, top = r.yMin + half;
            float right = r.xMax - half, bottom = r.yMax - half;

            p.BeginPath();
            // Any corner value other than TopLeft cuts the bottom-right corner.
            if (_corner == CutCorner.TopLeft)
            {
                p.MoveTo(new Vector2(left + Cut, top));
                p.LineTo(new Vector2(right, top));
                p.LineTo(new Vector2(right, bottom));
                p.LineTo(new Vector2(left, bottom));
                p.LineTo(new Vector2(left, top + Cut));
            }
            else
            {
                p.MoveTo(new Vector2(left, top));
                p.LineTo(new Vector2(right, top));
                p.LineTo(new Vector2(right, bottom - Cut));
                p.LineTo(new Vector2(right - Cut, bottom));
                p.LineTo(new Vector2(left, bottom));
            }

            p.ClosePath();
        }

        void Draw(MeshGenerationContext context)
        {
            var r = contentRect;
            if (r.width <= 0f || r.height <= 0f) return;

            var p = context.painter2D;

            Shape(p, r);
            p.fillGradient = default;
            p.fillColor = Mid;
            p.Fill();

            // The path is rebuilt for the stroke so the rim traces the same outline as the fill.
            Shape(p, r);
            p.strokeFillGradient = default;
            p.strokeColor = Rim;
            p.lineWidth = _rimWidth;
            // Miter joins keep the corners at the cut sharp.
            p.lineJoin = LineJoin.Miter;
            p.Stroke();
        }
    }

    /// <summary>
    /// Hover tooltips for the play screen: one shared label, placed above whichever
    /// attached element the pointer is over.
    /// </summary>
    /// <remarks>
    /// A single shared element rather than one per button, because a tooltip per widget
    /// born and torn down with it would churn the tree on every hover.
    ///
    /// While open it is refreshed on a 100 ms poll, so it follows a target that moves or
    /// changes size and picks up text that changes.
    /// </remarks>
    public sealed class HudTooltip
    {
        readonly VisualElement _layer;
        readonly Label _label;
        readonly Dictionary<VisualElement, Func<string>> _sources = new Dictionary<VisualElement, Func<string>>();
        VisualElement _over;
        IVisualElementScheduledItem _tick;

        public HudTooltip(VisualElement layer)
        {
            _layer = layer;
            _label = new Label { name = "hud-tooltip", pickingMode = PickingMode.Ignore };
            _label.AddToClassList("hud-tooltip");
            _label.style.position = Position.Absolute;
            _label.style.display = DisplayStyle.None;
            layer.Add(_label);

            // Scheduled on the label and paused until a target opens, so nothing polls while no
            // tooltip is shown.
            _tick = _label.schedule.Execute(Refresh).Every(100);
            _tick.Pause();
        }

        public void Attach(VisualElement target, Func<string> text)
        {
            // Handlers are registered only on the first attach. Attaching again just swaps the
            // text source, so handlers never pile up.
            if (!_sources.ContainsKey(target))
            {
                target.RegisterCallback<PointerEnterEvent>(_ => Open(target));
                target.RegisterCallback<PointerLeaveEvent>(_ => Close(target));
                // Closing on detach means a removed target cannot leave the poll running.
                target.RegisterCallback<DetachFromPanelEvent>(_ => Close(target));
            }

            _sources[target] = text;
        }

        public void Detach(VisualElement target)
        {
            Close(target);
            _sources.Remove(target);
        }

        void Open(VisualElement target)
        {
            _over = target;
            // Brought to the front so the label draws over layer children added after it.
            _label.BringToFront();
            Refresh();
            _tick.Resume();
        }

        void Close(VisualElement target)
        {
            // Only the current target can close the tooltip. A late leave from the old element,
            // arriving after a new one was entered, is ignored.
            if (_over != target) return;
            _over = null;
            _label.style.display = DisplayStyle.None;
            _tick.Pause();
        }

        void Refresh()
        {
            if (_over == null || !_sources.TryGetValue(_over, out var fn)) return;

            var text = fn?.Invoke();
            // Null or empty text hides the label, but the poll keeps running, so text that appears
            // later shows on the next tick.
            if (string.IsNullOrEmpty(text))
            {
                _label.style.display = DisplayStyle.None;
                return;
            }

            // Set only on change, so a steady string is not reassigned every 100 ms.
            if (_label.text != text) _label.text = text;
            _label.style.display = DisplayStyle.Flex;

            // Layout resolves asynchronously, so the size is re-read on every poll; an
            // unresolved size counts as zero until it settles.
            var pos = _layer.WorldToLocal(_over.worldBound);
            float w = _label.resolvedStyle.width, h = _label.resolvedStyle.height;
            if (float.IsNaN(w)) w = 0f;
            if (float.IsNaN(h)) h = 0f;

            // The label is centred 8 above the target. If that would bring it within 4 of the
            // layer's top, it flips to 8 below.
            float x = pos.center.x - w / 2f;
            float y = pos.yMin - h - 8f;
            if (y < 4f) y = pos.yMax + 8f;

            float maxX = _layer.layout.width - w - 4f;
            // Math.Max keeps the range valid when the label is wider than the layer; it is then
            // pinned at 4. For example, with a layer of 400, a label of 120 and a target centred
            // at 390, x = 330 is clamped to 276.
            x = Mathf.Clamp(x, 4f, Mathf.Max(4f, maxX));

            _label.style.left = x;
            _label.style.top = y;
        }
    }
}
