/*
 * Draws one of several line-art glyphs into the element's content box by hand, scaled from a fixed
 * square drawing grid and centred. The `kind` setter and the style callback both request a
 * repaint. `OnStyle` records whether the `--icon-color` custom property resolved. `Draw` then
 * strokes and fills with that colour, or with the resolved text colour, and picks the glyph
 * through a switch on the kind.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// The play screen's round buttons, each drawn from the reference artwork rather
    /// than as a bordered disc with a label.
    /// </summary>
    /// <remarks>
    /// Drawing by hand keeps us independent of the bundled font, and lets the icon take
    /// its colour from the <c>--icon-color</c> custom property, falling back to the
    /// element's resolved text colour.
    /// </remarks>
    [UxmlElement]
    public partial class HudIcon : VisualElement
    {
        static readonly CustomStyleProperty<Color> IconColor = new CustomStyleProperty<Color>("--icon-color");

        HudIconKind _kind;
        Color _colour = Color.white;
        /// <summary>
        /// Reset on every style resolution, so once the custom property stops resolving, drawing
        /// falls back to the text colour even though `_colour` keeps its old value.
        /// </summary>
        bool _hasCustom;

        [UxmlAttribute]
        public HudIconKind kind
        {
            get => _kind;
            set { _kind = value; MarkDirtyRepaint(); }
        }

        /// <summary>
        /// Starts as the hamburger glyph; the `kind` attribute can replace it afterwards, and the
        /// setter repaints.
        /// </summary>
        public HudIcon() : this(HudIconKind.Hamburger) { }

        public HudIcon(HudIconKind kind)
        {
            _kind = kind;
            AddToClassList("hud-icon");
            // The icon takes no pointer events itself.
            pickingMode = PickingMode.Ignore;
            generateVisualContent += Draw;
            RegisterCallback<CustomStyleResolvedEvent>(OnStyle);
        }

        void OnStyle(CustomStyleResolvedEvent evt)
        {
            // A failed lookup sets the flag back to false rather than keeping the earlier custom
            // colour.
            _hasCustom = evt.customStyle.TryGetValue(IconColor, out var colour);
            if (_hasCustom) _colour = colour;
            MarkDirtyRepaint();
        }

        void Draw(MeshGenerationContext context)
        {
            var r = contentRect;
            // The reference glyphs live on a 32-unit drawing. The pilot glyph is drawn on
            // 24 units, so it is scaled against its own bounds.
            float drawing = _kind == HudIconKind.Pilot ? 24f : 32f;
            float size = Math.Min(r.width, r.height);
            if (size <= 0f) return;

            // For example, a 48×40 content box gives size 40, s = 40/32 = 1.25 and a horizontal
            // offset of (48 − 40)/2 = 4, so the glyph sits centred. The pilot glyph in the same
            // box gets s = 40/24 ≈ 1.67.
            float s = size / drawing;
            Vector2 origin = new Vector2(r.x + (r.width - size) / 2f, r.y + (r.height - size) / 2f);
            var p = context.painter2D;

            // Maps drawing-grid units to element coordinates. Every glyph point passes through
            // here, and every width and radius is multiplied by s to match.
            Vector2 P(float x, float y) => origin + new Vector2(x, y) * s;

            void Segment(float x0, float y0, float x1, float y1)
            {
                p.BeginPath();
                p.MoveTo(P(x0, y0));
                p.LineTo(P(x1, y1));
                p.Stroke();
            }

            void Ring(float cx, float cy, float rr)
            {
                p.BeginPath();
                p.Arc(P(cx, cy), rr * s, Angle.Degrees(0), Angle.Degrees(360));
                p.ClosePath();
                p.Stroke();
            }

            // Read on each repaint, so a change in the text colour reaches the glyph only after
            // something marks the element dirty.
            var colour = _hasCustom ? _colour : resolvedStyle.color;
            p.strokeColor = colour;
            p.fillColor = colour;
            // These are set before the switch on every draw, so a glyph that changes the cap, as
            // the crosshair does, does not carry it into the next repaint.
            p.lineCap = LineCap.Round;
            p.lineJoin = LineJoin.Round;

            switch (_kind)
            {
                case HudIconKind.Hamburger:
                    p.lineWidth = 2f * s;
                    Segment(7, 10, 25, 10);
                    Segment(7, 16, 25, 16);
                    Segment(7, 22, 25, 22);
                    break;

                case HudIconKind.Crosshair:
                    p.lineWidth = 1.6f * s;
                    // Butt caps end the tick marks exactly at their endpoints; round caps would
                    // extend each one by half the line width.
                    p.lineCap = LineCap.Butt;
                    Ring(16, 16, 11);
                    Ring(16, 16, 5);
                    Segment(16, 1, 16, 7);
                    Segment(16, 25, 16, 31);
                    Segment(1, 16, 7, 16);
                    Segment(25, 16, 31, 16);
                    break;

                case HudIconKind.Fire:
                    p.lineWidth = 1.8f * s;
                    Ring(16, 16, 9);

                    // A solid centre dot, where the crosshair has a hole.
                    p.BeginPath();
                    p.Arc(P(16, 16), 2.4f * s, Angle.Degrees(0), Angle.Degrees(360));
                    p.ClosePath();
                    p.Fill();

                    Segment(16, 2, 16, 9);
                    Segment(16, 23, 16, 30);
                    Segment(2, 16, 9, 16);
                    Segment(23, 16, 30, 16);
                    break;

                case HudIconKind.Pilot:
                    p.lineWidth = 1.7f * s;
                    Ring(12, 8, 3.5f);
                    p.BeginPath();
                    // An open arc from 180° through 270° to 360°. With y pointing down this runs
                    // over the top of the point (12, 20), and it is stroked without closing.
                    p.Arc(P(12, 20), 7f * s, Angle.Degrees(180), Angle.Degrees(360));
                    p.Stroke();
                    break;

                case HudIconKind.Galaxy:
                    p.lineWidth = 1.8f * s;
                    Ring(16, 16, 11);

                    p.BeginPath();
                    p.Arc(P(16, 16), 4f * s, Angle.Degrees(0), Angle.Degrees(360));
                    p.ClosePath();
                    p.Fill();

                    p.BeginPath();
                    p.Arc(P(23.8f, 8.2f), 2.6f * s, Angle.Degrees(0), Angle.Degrees(360));
                    p.ClosePath();
                    p.Fill();
                    break;

                case HudIconKind.Map:
                    p.lineWidth = 1.8f * s;
                    // A folded map: three panels with the fold lines between.
                    p.BeginPath();
                    p.MoveTo(P(4, 8));
                    p.LineTo(P(12, 5));
                    p.LineTo(P(20, 8));
                    p.LineTo(P(28, 5));
                    p.LineTo(P(28, 24));
                    p.LineTo(P(20, 27));
                    p.LineTo(P(12, 24));
                    p.LineTo(P(4, 27));
                    p.ClosePath();
                    p.Stroke();

                    Segment(12, 5, 12, 24);
                    Segment(20, 8, 20, 27);
                    break;

                case HudIconKind.Quest:
                    p.lineWidth = 1.8f * s;
                    // Each row draws a tick from (4, y) down to (7, y+3) and up to (12, y−3), then
                    // a bar from 16 to 28. For y = 8 the tick's tip reaches (12, 5).
                    foreach (float y in new[] { 8f, 16f, 24f })
                    {
                        Segment(4, y, 7, y + 3);
                        Segment(7, y + 3, 12, y - 3);
                        Segment(16, y, 28, y);
                    }
                    break;
            }
        }
    }
}
