/*
 * Draws a rank badge as a UI Toolkit element using vector paths rather than images. Setting the
 * rank clamps it and asks for a repaint. Draw then runs from generateVisualContent: it maps a 64
 * by 64 design grid onto the centred square of the content rect, picks a colour band from the
 * rank, and paints the ribbon shape. Marks then adds that rank's insignia. The helpers share the
 * painter, scale and origin fields that Draw sets, so they only work while Draw is running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    [UxmlElement]
    public partial class RankInsignia : VisualElement
    {
        /// <summary>
        /// Added in the constructor so stylesheets can target every badge.
        /// </summary>
        public const string UssClass = "insignia";

        /// <summary>
        /// Dark outline colour drawn around gold marks so they read against the ribbon.
        /// </summary>
        static readonly Color Edge      = UiCatalog.Hex("#2a1f05");
        static readonly Color GoldTop   = UiCatalog.Hex("#fff4b8");
        static readonly Color GoldMid   = UiCatalog.Hex("#f2c14e");
        /// <summary>
        /// Gold ramp keys: a pale highlight at the top, the mid tone at .45, and a deep shade at
        /// the bottom.
        /// </summary>
        static readonly Color GoldBottom = UiCatalog.Hex("#a87406");

        // A description of the fill: a gradient kind, or one solid colour.
        enum Paint { Gold, Olive, OliveDark, Red, Solid }

        /// <summary>
        /// Either a gradient kind, or Solid with Colour; Colour is read only when Kind is Solid.
        /// </summary>
        struct Ink
        {
            public Paint Kind;
            public Color Colour;
            public static Ink Of(Paint kind) => new Ink { Kind = kind };
            public static Ink Plain(Color colour) => new Ink { Kind = Paint.Solid, Colour = colour };
        }

        static readonly Ink Gold = Ink.Of(Paint.Gold);

        [UxmlAttribute]
        public int rank
        {
            get => _rank;
            set
            {
                // Clamps into 0..MaxPilotRank, so -3 becomes 0. An unchanged value returns before
                // MarkDirtyRepaint, so no mesh is rebuilt for it.
                int clamped = Math.Max(0, Math.Min(UiCatalog.MaxPilotRank, value));
                if (clamped == _rank) return;
                _rank = clamped;
                MarkDirtyRepaint();
            }
        }

        int _rank;
        /// <summary>
        /// Painter, scale and origin are set at the start of Draw and read by every drawing helper;
        /// _p is cleared again at the end of Draw.
        /// </summary>
        Painter2D _p;
        float _scale;
        Vector2 _origin;

        /// <summary>
        /// Static, so all badges share one gradient per paint kind; GradientFor fills it lazily.
        /// </summary>
        static readonly Dictionary<Paint, Gradient> Gradients = new Dictionary<Paint, Gradient>();

        /// <summary>
        /// Parameterless form for UXML: rank 0 at 22 pixels square.
        /// </summary>
        public RankInsignia() : this(0, 22f) { }

        public RankInsignia(int rank, float size)
        {
            AddToClassList(UssClass);
            // Clamps directly instead of going through the setter, so construction does not
            // request a repaint.
            _rank = Math.Max(0, Math.Min(UiCatalog.MaxPilotRank, rank));
            style.width = size;
            style.height = size;
            style.flexShrink = 0;
            // Pointer events pass through the badge to whatever lies beneath it.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
        }

        struct Look
        {
            public Ink Face;
            public Color Cloth;   // the colour the gold sits against
            public Ink Rim;       // the band closest to the shape
        }

        /// <summary>
        /// Rank bands: 0 to 4 are olive with a pale solid rim, 5 to 11 dark olive with a gold rim,
        /// and 12 and up red with a gold rim. Cloth is read only by the highest rank case, to cut
        /// its crescent.
        /// </summary>
        static Look LookOf(int rank)
        {
            if (rank <= 4) return new Look { Face = Ink.Of(Paint.Olive), Cloth = UiCatalog.Hex("#56632f"), Rim = Ink.Plain(UiCatalog.Hex("#c8b98a")) };
            if (rank <= 11) return new Look { Face = Ink.Of(Paint.OliveDark), Cloth = UiCatalog.Hex("#3b4624"), Rim = Gold };
            return new Look { Face = Ink.Of(Paint.Red), Cloth = UiCatalog.Hex("#8e1521"), Rim = Gold };
        }

        static Gradient MakeGradient(Paint kind)
        {
            var gradient = new Gradient();
            GradientColorKey[] keys;
            switch (kind)
            {
                case Paint.Gold:
                    keys = new[] { new GradientColorKey(GoldTop, 0f), new GradientColorKey(GoldMid, .45f), new GradientColorKey(GoldBottom, 1f) };
                    break;
                case Paint.Olive:
                    keys = new[] { new GradientColorKey(UiCatalog.Hex("#76854a"), 0f), new GradientColorKey(UiCatalog.Hex("#434e27"), 1f) };
                    break;
                case Paint.OliveDark:
                    keys = new[] { new GradientColorKey(UiCatalog.Hex("#55633a"), 0f), new GradientColorKey(UiCatalog.Hex("#2b3419"), 1f) };
                    break;
                // Covers Red; Solid ink never reaches here because GradientOver handles it without
                // a gradient.
                default:
                    keys = new[] { new GradientColorKey(UiCatalog.Hex("#c42634"), 0f), new GradientColorKey(UiCatalog.Hex("#6c0d16"), 1f) };
                    break;
            }
            // Fully opaque along the whole ramp.
            gradient.SetKeys(keys, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            return gradient;
        }

        // Shared because an element paints once per resize, and allocating the
        // same few gradients on every frame of a resize is avoidable garbage.
        static Gradient GradientFor(Paint kind)
        {
            // Builds a gradient the first time a kind is asked for and reuses it afterwards.
            if (!Gradients.TryGetValue(kind, out var gradient))
                Gradients[kind] = gradient = MakeGradient(kind);
            return gradient;
        }

        /// <summary>
        /// Maps grid units to panel space. For a 64 by 44 rect, the scale is 44/64 = .6875 and the
        /// origin is moved 10 to the right, so grid (32, 32) lands at rect.x + 32, rect.y + 22.
        /// </summary>
        Vector2 P(float x, float y) => _origin + new Vector2(x, y) * _scale;

        // A vertical ramp from the top of the shape to its bottom.
        FillGradient GradientOver(Ink ink, float top, float bottom)
        {
            // The ramp runs straight down between the grid rows top and bottom; Clamp holds the
            // end colours beyond them.
            var from = P(0, top);
            var to = P(0, bottom);
            // A solid ink becomes a ramp with two identical ends.
            if (ink.Kind == Paint.Solid)
                return FillGradient.MakeLinearGradient(ink.Colour, ink.Colour, from, to, AddressMode.Clamp);
            return FillGradient.MakeLinearGradient(GradientFor(ink.Kind), from, to, AddressMode.Clamp);
        }

        /// <summary>
        /// Fills whatever path the caller has just built.
        /// </summary>
        void FillWith(Ink ink, float top, float bottom)
        {
            _p.fillColor = Color.white;
            _p.fillGradient = GradientOver(ink, top, bottom);
            _p.Fill();
        }

        void StrokeWith(Ink ink, float width, float top, float bottom,
            LineJoin join = LineJoin.Round, LineCap cap = LineCap.Butt)
        {
            _p.strokeColor = Color.white;
            _p.strokeFillGradient = GradientOver(ink, top, bottom);
            // Widths are given in grid units, so strokes scale with the badge.
            _p.lineWidth = width * _scale;
            _p.lineJoin = join;
            _p.lineCap = cap;
            _p.Stroke();
        }

        /// <summary>
        /// Builds the path only and expects at least one point; the caller fills or strokes it.
        /// </summary>
        void Polygon(IReadOnlyList<Vector2> points, bool close)
        {
            _p.BeginPath();
            _p.MoveTo(P(points[0].x, points[0].y));
            for (int i = 1; i < points.Count; i++)
                _p.LineTo(P(points[i].x, points[i].y));
            if (close) _p.ClosePath();
        }

        /// <summary>
        /// Finds the shape's vertical extent so a gradient spans exactly that shape. An empty list
        /// leaves top at float.MaxValue.
        /// </summary>
        static void Bounds(IReadOnlyList<Vector2> points, out float top, out float bottom)
        {
            top = float.MaxValue;
            bottom = float.MinValue;
            foreach (var p in points)
            {
                top = Math.Min(top, p.y);
                bottom = Math.Max(bottom, p.y);
            }
        }

        // Everything is drawn on a 64 by 64 grid scaled to the square being
        // painted, so one set of lines covers every size.
        void Draw(MeshGenerationContext context)
        {
            var rect = contentRect;
            // Draws into the largest square that fits; before layout, the size is zero or less and
            // nothing is drawn.
            float size = Math.Min(rect.width, rect.height);
            if (size <= 0) return;

            _p = context.painter2D;
            _scale = size / 64f;
            // Centres the square. A 30 by 22 rect gives a size of 22 and moves x by 4.
            _origin = new Vector2(rect.x + (rect.width - size) / 2f, rect.y + (rect.height - size) / 2f);

            Look look = LookOf(_rank);

            // The ribbon: straight sides swept in under, then rounded at the bottom.
            _p.BeginPath();
            // Flat top from x 8 to 56, straight sides down to y 36, then two curves meeting in a
            // point at (32, 61).
            _p.MoveTo(P(8, 6));
            _p.LineTo(P(56, 6));
            _p.LineTo(P(56, 36));
            _p.QuadraticCurveTo(P(56, 54), P(32, 61));
            _p.QuadraticCurveTo(P(8, 54), P(8, 36));
            _p.ClosePath();
            FillWith(look.Face, 6, 61);
            // The rim is stroked after the fill so it sits over the fill's edge.
            StrokeWith(look.Rim, 3.5f, 6, 61);

            Marks(_rank, look);

            _p = null;
        }

        // Ten points alternating outer and inner radius.
        static List<Vector2> StarPoints(float cx, float cy, float r)
        {
            var points = new List<Vector2>(10);
            for (int i = 0; i < 10; i++)
            {
                // Even points lie on the outer radius and odd points at .42 of it. Starting at -90
                // degrees puts the first point straight up, and each step adds 36 degrees.
                float radius = i % 2 == 0 ? r : r * .42f;
                float angle = -Mathf.PI / 2f + i * Mathf.PI / 5f;
                points.Add(new Vector2(cx + Mathf.Cos(angle) * radius, cy + Mathf.Sin(angle) * radius));
            }
            return points;
        }

        void Star(float cx, float cy, float r, bool hollow = false)
        {
            var points = StarPoints(cx, cy, r);
            Bounds(points, out float top, out float bottom);
            Polygon(points, true);
            // A hollow star is only a thick gold outline, with no fill and no dark edge.
            if (hollow) { StrokeWith(Gold, 3, top, bottom); return; }
            FillWith(Gold, top, bottom);
            StrokeWith(Ink.Plain(Edge), 1.2f, top, bottom);
        }

        void StarRow(int count, float cy, float r, bool hollow = false)
        {
            float gap = r * 2.15f;
            // Centres the row on x 32. For three stars of radius 7, the gap is 15.05, so the
            // centres fall at 16.95, 32 and 47.05.
            float start = 32f - (count - 1) * gap / 2f;
            for (int i = 0; i < count; i++) Star(start + i * gap, cy, r, hollow);
        }

        void Chevron(float y)
        {
            // An inverted V with its peak at y and its ends 11 units lower.
            var tip = new[] { new Vector2(14, y + 11), new Vector2(32, y), new Vector2(50, y + 11) };
            Polygon(tip, false);
            // The dark stroke is drawn 8.5 wide first, then gold 6 wide on the same points,
            // leaving 1.25 units of dark border on each side.
            StrokeWith(Ink.Plain(Edge), 8.5f, y, y + 11, cap: LineCap.Round);
            Polygon(tip, false);
            StrokeWith(Gold, 6, y, y + 11, cap: LineCap.Round);
        }

        void RoundRect(float x, float y, float w, float h, float rx)
        {
            _p.BeginPath();
            _p.MoveTo(P(x + rx, y));
            _p.LineTo(P(x + w - rx, y));
            // Each ArcTo rounds one corner to radius rx, scaled like everything else.
            _p.ArcTo(P(x + w, y), P(x + w, y + rx), rx * _scale);
            _p.LineTo(P(x + w, y + h - rx));
            _p.ArcTo(P(x + w, y + h), P(x + w - rx, y + h), rx * _scale);
            _p.LineTo(P(x + rx, y + h));
            _p.ArcTo(P(x, y + h), P(x, y + h - rx), rx * _scale);
            _p.LineTo(P(x, y + rx));
            _p.ArcTo(P(x, y), P(x + rx, y), rx * _scale);
            _p.ClosePath();
            FillWith(Gold, y, y + h);
            StrokeWith(Ink.Plain(Edge), 1.2f, y, y + h);
        }

        void Curve(float x0, float y0, float cx, float cy, float x1, float y1, float width, LineCap cap)
        {
            _p.BeginPath();
            _p.MoveTo(P(x0, y0));
            _p.QuadraticCurveTo(P(cx, cy), P(x1, y1));
            // The ramp spans from the start point's y to the control point's y.
            StrokeWith(Gold, width, Math.Min(y0, cy), Math.Max(y0, cy), cap: cap);
        }

        void Leaf(float cx, float cy, float rx, float ry, float degrees)
        {
            // A leaf is a 20-point ellipse with radii rx and ry, rotated by degrees about its
            // centre.
            float rot = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rot), sin = Mathf.Sin(rot);
            var points = new List<Vector2>(20);
            for (int i = 0; i < 20; i++)
            {
                float a = i * Mathf.PI * 2 / 20f;
                float ex = Mathf.Cos(a) * rx, ey = Mathf.Sin(a) * ry;
                points.Add(new Vector2(cx + ex * cos - ey * sin, cy + ex * sin + ey * cos));
            }
            Bounds(points, out float top, out float bottom);
            Polygon(points, true);
            FillWith(Gold, top, bottom);
        }

        void Wreath()
        {
            // The barette under the pair, then five closed leaves up either
            // side of it.
            Curve(16, 54, 32, 62, 48, 54, 2.5f, LineCap.Butt);
            for (int i = 0; i < 5; i++)
            {
                // Leaves climb 7.5 units at a time from y 50 to y 20, moving inward from x 13 to x
                // 17.8, mirrored at 64 minus that and tilted the other way.
                float y = 50 - i * 7.5f;
                float inner = 13 + i * 1.2f;
                Leaf(inner, y, 2.6f, 5, -30);
                Leaf(64 - inner, y, 2.6f, 5, 30);
            }
        }

        void Line(float x0, float y0, float x1, float y1, float width)
        {
            _p.BeginPath();
            _p.MoveTo(P(x0, y0));
            _p.LineTo(P(x1, y1));
            StrokeWith(Gold, width, Math.Min(y0, y1), Math.Max(y0, y1), cap: LineCap.Round);
        }

        void Disc(float cx, float cy, float r, Ink ink)
        {
            _p.BeginPath();
            // A full circle, closed so it can be filled.
            _p.Arc(P(cx, cy), r * _scale, Angle.Degrees(0), Angle.Degrees(360));
            _p.ClosePath();
            FillWith(ink, cy - r, cy + r);
        }

        void Marks(int rank, Look look)
        {
            switch (rank)
            {
                case 0:
                    // Rank 0 is a single rounded bar spanning x 16 to 48.
                    RoundRect(16, 29, 32, 6, 3);
                    break;
                case 1:
                case 2:
                case 3:
                    // Centres the stack of chevrons, which are 10 apart. Rank 3 gives first = 32 -
                    // 15 - 2 = 15, so chevrons sit at 15, 25 and 35.
                    float first = 32f - rank * 10 / 2f - 2f;
                    for (int i = 0; i < rank; i++) Chevron(first + i * 10);
                    break;
                case 4:
                    // Rank 4 has three chevrons above a curved bar.
                    Chevron(12);
                    Chevron(22);
                    Chevron(32);
                    Curve(16, 46, 32, 56, 48, 46, 5, LineCap.Round);
                    break;
                case 5:
                    // Rank 5 has one hollow star and rank 6 one solid star.
                    Star(32, 32, 13, hollow: true);
                    break;
                case 6:
                    Star(32, 32, 13);
                    break;
                case 7:
                    // Rank 7 has two stars of radius 10; rank 8 has three of radius 7.
                    StarRow(2, 32, 10);
                    break;
                case 8:
                    StarRow(3, 32, 7);
                    break;
                case 9:
                case 10:
                case 11:
                    // Ranks 9 to 11 show 1, 2 or 3 stars above a bar; the three-star row shrinks
                    // to radius 7 to fit.
                    StarRow(rank - 8, 26, rank == 11 ? 7 : 10);
                    RoundRect(12, 42, 40, 6, 2);
                    break;
                case 12:
                case 13:
                case 14:
                case 15:
                    // Ranks 12 to 15 set 1 to 4 stars inside the wreath. Four stars go in two rows
                    // of two, and fewer shrink as their count rises: radius 8, 7, then 5.2.
                    int stars = rank - 11;
                    Wreath();
                    if (stars == 4) { StarRow(2, 24, 6); StarRow(2, 38, 6); }
                    else StarRow(stars, 30, stars == 3 ? 5.2f : stars == 2 ? 7f : 8f);
                    break;
                default:
                    Wreath();
                    // Every rank above 15 shows crossed bars, a crescent and a small star over the
                    // wreath.
                    Line(20, 48, 44, 24, 5);
                    Line(44, 48, 20, 24, 5);
                    Disc(29, 19, 7, Gold);
                    // A cloth-coloured disc moved 2.5 units right covers most of the gold disc,
                    // leaving a gold crescent on the left.
                    Disc(31.5f, 19, 5.6f, Ink.Plain(look.Cloth));
                    Star(38, 19, 4.4f);
                    break;
            }
        }
    }
}
