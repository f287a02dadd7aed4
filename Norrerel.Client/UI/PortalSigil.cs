/*
 * Draws an animated emblem for a set of pieces: a plate with an engraving for its kind, slots that
 * light as pieces are held, and effects that change once every piece is held or while live. It
 * uses two stacked layers. This element paints the still back plate, and a child covering it
 * paints everything that moves or depends on progress, so only the child is repainted by the 33 ms
 * timer and by Set. Geometry is worked in plate units scaled by the radius from Frame, with angles
 * in degrees from the top, clockwise. StarPortalLook supplies colours, the plate shape and
 * per-kind tables, and the kind string picks "nyx", "omega" or the default design in each layer.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Norrerel.Client.Core;

namespace Norrerel.Client.UI;

public sealed class PortalSigil : VisualElement
{
    /// <summary>
    /// Corner radius, in plate units, of each hexagon outlined by HexGridBack. HexGridFront uses
    /// the same formula with 0.8 in place of 0.93, so lit cells sit inside their outlines.
    /// </summary>
    private static readonly float HexCorner = 0.13f / Mathf.Sqrt(3f) * 0.93f;

    // Share of the element's half-size that the plate's radius takes, leaving a
    // margin for the halo around it.
    private const float PlateShare = 0.92f;

    /// <summary>
    /// Design selector: "nyx" and "omega" get their own drawings in both layers, and any other
    /// value gets the hex-grid design.
    /// </summary>
    private readonly string _kind;
    /// <summary>
    /// At least 1, so the divisions by it in Lit, Heart, Aster and Nyx never divide by zero.
    /// </summary>
    private readonly int _pieces;
    private readonly StarPortalLook.Scheme _look;
    private readonly Color _colour;
    /// <summary>
    /// Child that holds all animated and progress-dependent drawing.
    /// </summary>
    private readonly VisualElement _front;

    /// <summary>
    /// Pieces held, kept within 0.._pieces by the constructor and Set.
    /// </summary>
    private int _have;
    private bool _live;
    /// <summary>
    /// Last sampled Time.realtimeSinceStartup. Every animation reads this instead of the clock, so
    /// motion advances only on timer ticks and starts from 0 until the first tick.
    /// </summary>
    private float _time;
    /// <summary>
    /// Repaint timer, created on attach and paused on detach.
    /// </summary>
    private IVisualElementScheduledItem _tick;

    public PortalSigil(string kind, int pieces, int have, bool live)
    {
        _kind = kind;
        // Example: pieces 0 and have 5 become 1 and 1, so the sigil starts complete.
        _pieces = Math.Max(1, pieces);
        _have = Math.Max(0, Math.Min(have, _pieces));
        _live = live;
        _look = StarPortalLook.For(kind);
        _colour = _look.Primary;

        // Neither layer takes pointer events, so clicks reach whatever lies beneath.
        pickingMode = PickingMode.Ignore;
        AddToClassList("sp-sigil");

        generateVisualContent += DrawBack;

        _front = new VisualElement
        {
            pickingMode = PickingMode.Ignore,
        };
        // Stretched over the parent's box so Frame finds the same centre and radius for both
        // layers.
        _front.style.position = Position.Absolute;
        _front.style.left = 0;
        _front.style.top = 0;
        _front.style.right = 0;
        _front.style.bottom = 0;
        _front.generateVisualContent += DrawFront;
        Add(_front);

        RegisterCallback<AttachToPanelEvent>(_ =>
        {
            // Pausing any earlier timer first keeps a detach and reattach from leaving two timers
            // repainting. The new one runs every 33 ms, about 30 times a second.
            _tick?.Pause();
            _tick = schedule
                .Execute(() =>
                {
                    _time = Time.realtimeSinceStartup;
                    // Only the front is dirtied; the back draws nothing time-dependent and keeps
                    // its mesh.
                    _front.MarkDirtyRepaint();
                })
                .Every(33);
        });
        RegisterCallback<DetachFromPanelEvent>(_ => _tick?.Pause());
    }

    /// <summary>
    /// Nothing in the back layer reads held count or live state, so only the front needs a repaint.
    /// </summary>
    public void Set(int have, bool live)
    {
        _have = Math.Max(0, Math.Min(have, _pieces));
        _live = live;
        _front.MarkDirtyRepaint();
    }

    private bool Complete => _have >= _pieces;

    // Centre and plate radius of an element; false while it is too small to draw.
    private bool Frame(VisualElement element, out Vector2 c, out float R)
    {
        // Example: a 100 × 80 content rect gives diameter 80 and R = 80 × 0.5 × 0.92 = 36.8. A
        // diameter of 4 px or less skips drawing.
        Rect rect = element.contentRect;
        float diameter = Mathf.Min(rect.width, rect.height);
        c = rect.center;
        R = diameter * 0.5f * PlateShare;
        return diameter > 4f;
    }

    // --- back plate: socket, engraving and the still part of the device --------

    private void DrawBack(MeshGenerationContext context)
    {
        // Paints the still layer; it reads neither _have, _live nor _time.
        if (!Frame(this, out Vector2 c, out float R))
        {
            return;
        }

        Painter2D p = context.painter2D;
        int sides = _look.Sides;

        // The halo: fading outlines just outside the plate.
        for (int i = 3; i >= 1; i--)
        {
            // Three outlines at 1.066R, 1.044R and 1.022R with alpha 0.05, 0.10 and 0.15, so the
            // halo fades outward.
            Plate(p, c, R * (1f + 0.022f * i), sides);
            p.strokeColor = Faint(0.05f * (4 - i));
            p.lineWidth = R * 0.03f;
            p.Stroke();
        }

        // A deep well, lightening toward the middle.
        Plate(p, c, R, sides);
        p.fillColor = new Color(_look.BackDeep.r, _look.BackDeep.g, _look.BackDeep.b, PlateShare);
        p.Fill();
        // Nine plates shrink from about 0.9R to 0.08R, each 0.3 alpha and a step nearer BackMid.
        // The middle lies under all of them, so it ends lightest.
        for (int i = 1; i <= 9; i++)
        {
            float t = i / 9f;
            Color rung = Color.Lerp(_look.BackDeep, _look.BackMid, t);
            rung.a = 0.3f;
            Plate(p, c, R * (1f - t * PlateShare), sides);
            p.fillColor = rung;
            p.Fill();
        }

        // Horizontal scan lines across the plate.
        p.BeginPath();
        for (int row = 0; row < StarPortalLook.Scanlines; row++)
        {
            // Row centres are evenly spaced in plate units from 1 − 1/Scanlines down to its
            // negative, where ±1 is the plate's radius.
            float y = 1f - (row + 0.5f) * 2f / StarPortalLook.Scanlines;
            // HalfWidth is the plate's half-width at that height. The 0.995 keeps line ends just
            // inside the edge, and rows the plate does not reach are skipped.
            float w = HalfWidth(sides, y) * 0.995f;
            if (w <= 0f)
            {
                continue;
            }
            p.MoveTo(At(c, R, -w, y));
            p.LineTo(At(c, R, w, y));
        }
        p.strokeColor = Faint(0.07f);
        p.lineWidth = 1f;
        p.Stroke();

        switch (_kind)
        {
            case "nyx":
                CircuitBack(p, c, R);
                break;
            case "omega":
                SpokesBack(p, c, R, sides);
                break;
            default:
                HexGridBack(p, c, R, sides);
                break;
        }

        // Engraved angle marks.
        p.fillColor = Faint(0.25f);
        // Tick starts a fresh path, so each tick must be filled before the next call replaces it.
        for (int i = 0; i < 48; i++)
        {
            Tick(p, c, R, i);
            p.Fill();
        }

        // Engraved bevel along the rim.
        float land = 0.14f * R * 0.25f;
        Plate(p, c, R - land * 0.5f, sides);
        p.strokeColor = new Color(_colour.r, _colour.g, _colour.b, 0.85f);
        p.lineWidth = Mathf.Max(1.2f, land);
        p.Stroke();

        Plate(p, c, R * 0.93f, sides);
        p.strokeColor = Faint(0.35f);
        p.lineWidth = 1f;
        p.Stroke();
    }

    // Hexagon outlines over every cell inside the plate.
    private void HexGridBack(Painter2D p, Vector2 c, float R, int sides)
    {
        // All cells go into one path, which is stroked once.
        p.BeginPath();
        ForEachCell(sides, (x, y, _, _) =>
        {
            // Seven corners, the last repeating the first at 360°, close each outline without
            // ClosePath. Angle 0 points up, so each hexagon has a corner at its top.
            for (int i = 0; i <= 6; i++)
            {
                float angle = i * 60f * Mathf.Deg2Rad;
                Vector2 corner = At(c, R, x + Mathf.Sin(angle) * HexCorner, y + Mathf.Cos(angle) * HexCorner);
                if (i == 0)
                {
                    p.MoveTo(corner);
                }
                else
                {
                    p.LineTo(corner);
                }
            }
        });
        p.strokeColor = Faint(0.22f);
        p.lineWidth = 1f;
        p.Stroke();
    }

    private static void ForEachCell(int sides, Action<float, float, float, float> each)
    {
        float cell = StarPortalLook.HexCell;
        // Rows are 0.866 cells apart. The row and column counts reach at least ±1 in plate units,
        // and the extra column covers the half-cell shift of odd rows.
        int rows = Mathf.CeilToInt(1f / (cell * 0.8660254f));
        int cols = Mathf.CeilToInt(1f / cell) + 1;
        for (int row = -rows; row <= rows; row++)
        {
            // Odd rows shift half a cell, negative ones included since row & 1 is 1 for them too,
            // which gives the staggered lattice.
            float offset = (row & 1) != 0 ? 0.5f : 0f;
            for (int col = -cols; col <= cols; col++)
            {
                float i = col + offset;
                float j = row * 0.8660254f;
                float x = i * cell;
                float y = j * cell;
                // Cells with EdgeMetric above 0.86 are dropped to keep the grid inside the plate.
                // Callers get plate coordinates x and y and lattice coordinates i (column plus
                // shift) and j (row × 0.866).
                if (StarPortalLook.EdgeMetric(sides, x, y) > 0.86f)
                {
                    continue;
                }
                each(x, y, i, j);
            }
        }
    }

    private void CircuitBack(Painter2D p, Vector2 c, float R)
    {
        p.BeginPath();
        // Each of the 16 lanes runs from radius first out to spoke at angle start, round that
        // circle to endDeg, then out to rim. All radii are fractions of R.
        for (int lane = 0; lane < 16; lane++)
        {
            StarPortalLook.Trace(lane, out float start, out float endDeg, out float first, out float spoke, out float rim);
            p.MoveTo(Polar(c, first * R, start));
            p.LineTo(Polar(c, spoke * R, start));
            // The LineTo above ends exactly at the arc's start. The direction follows the sign of
            // the sweep, since Polar's angles grow clockwise.
            p.Arc(c, spoke * R,
                Angle.Degrees(start - 90f), Angle.Degrees(endDeg - 90f),
                endDeg > start ? ArcDirection.Clockwise : ArcDirection.CounterClockwise);
            p.LineTo(Polar(c, rim * R, endDeg));
        }
        p.strokeColor = Faint(0.32f);
        p.lineWidth = 1.2f;
        p.Stroke();
        Color solid = WithAlpha(_look.Accent, 0.7f);
        // Pads mark each lane's ends: a larger one at the rim end and a smaller one at the start.
        for (int lane = 0; lane < 16; lane++)
        {
            StarPortalLook.Trace(lane, out float start, out float endDeg, out float first, out float _, out float rim);
            Dot(p, Polar(c, rim * R, endDeg), R * 0.022f, solid);
            Dot(p, Polar(c, first * R, start), R * 0.012f, solid);
        }
    }

    private void SpokesBack(Painter2D p, Vector2 c, float R, int sides)
    {
        p.BeginPath();
        for (int i = 0; i < 12; i++)
        {
            float angle = i * 30f;
            float rad = angle * Mathf.Deg2Rad;
            // Divides by EdgeMetric of the unit direction at that angle. Directions where the
            // metric is larger get shorter spokes, and a metric of 1 gives 0.92R.
            float reach = PlateShare / StarPortalLook.EdgeMetric(sides, Mathf.Sin(rad), Mathf.Cos(rad));
            p.MoveTo(Polar(c, R * 0.14f, angle));
            p.LineTo(Polar(c, R * reach, angle));
        }
        p.strokeColor = Faint(0.14f);
        p.lineWidth = 1f;
        p.Stroke();
    }

    // --- pieces and the device inside their plate ------------------------------

    private void DrawFront(MeshGenerationContext context)
    {
        // The child layer covers the same box, so Frame yields the same centre and radius as the
        // back.
        if (!Frame(_front, out Vector2 c, out float R))
        {
            return;
        }

        Painter2D p = context.painter2D;

        // Drawing order sets what overlaps what: the animated device, then the centre glow, the
        // pieces, the spark, the rim chase and the sweep band on top.
        switch (_kind)
        {
            case "nyx":
                CircuitFront(p, c, R);
                break;
            case "omega":
                RingsFront(p, c, R);
                break;
            default:
                HexGridFront(p, c, R);
                break;
        }

        // Pieces and device are drawn inside 0.76R, leaving the outer band for the ticks.
        float rim = R * 0.76f;
        Heart(p, c, rim);
        switch (_kind)
        {
            case "nyx":
                Nyx(p, c, rim);
                break;
            case "omega":
                Omega(p, c, rim);
                break;
            default:
                Aster(p, c, rim);
                break;
        }

        // Centre spark: steady while live, pulsing once complete.
        if (Complete || _live)
        {
            // While complete but not live, pulse swings from 0.3 to 1.0, so the spark's alpha
            // swings from 0.72 to 1.0.
            float pulse = _live ? 1f : 0.65f + 0.35f * Mathf.Sin(_time * 3f);
            Dot(p, c, rim * 0.07f, new Color(1f, 1f, 1f, 0.6f + 0.4f * pulse));
        }

        // A lit run of ticks chases around the rim; for nyx it runs the other way.
        float chase = Frac(_time * 0.25f) * 48f;
        for (int i = 0; i < 48; i++)
        {
            // Mod counts how many ticks behind the head a tick lies, wrapped into 0..48. Example:
            // chase 10.5 and i 10 give 0.5, so alpha is 0.9 × (1 − 0.5/7) ≈ 0.84. Ticks 7 or more
            // behind stay dark.
            float behind = _kind == "nyx" ? Mod(i - chase, 48f) : Mod(chase - i, 48f);
            if (behind >= 7f)
            {
                continue;
            }
            Tick(p, c, R, i);
            p.fillColor = WithAlpha(_look.Accent, 0.9f * (1f - behind / 7f));
            p.Fill();
        }

        // Runs from 1.2 down to −1.2 every 4 s. Beyond ±1 the plate has no width, so the band is
        // hidden for about a sixth of each cycle.
        float sweep = 1.2f - Frac(_time / 4f) * 2.4f;
        for (int i = 0; i < 3; i++)
        {
            // All three strokes share one height, with widths 0.04R, 0.08R and 0.12R at alpha
            // 0.05, so the overlap is brightest at the band's centre.
            float y = sweep;
            float w = HalfWidth(_look.Sides, y);
            if (w <= 0f)
            {
                break;
            }
            p.BeginPath();
            p.MoveTo(At(c, R, -w, y));
            p.LineTo(At(c, R, w, y));
            p.strokeColor = Faint(0.05f);
            p.lineWidth = R * 0.04f * (i + 1);
            // Butt caps keep the band's ends from poking past the plate edge. The painter keeps
            // this setting for later strokes in the pass.
            p.lineCap = LineCap.Butt;
            p.Stroke();
        }
    }

    // Cells light up across the lattice as StarPortalLook.CellLit says.
    private void HexGridFront(Painter2D p, Vector2 c, float R)
    {
        float t = _time;
        ForEachCell(_look.Sides, (x, y, i, j) =>
        {
            // The row index is recovered from j by undoing the 0.866 spacing, so CellLit gets
            // whole-numbered rows.
            float lit = StarPortalLook.CellLit(i, Mathf.Round(j / 0.8660254f), t);
            if (lit <= 0.01f)
            {
                return;
            }
            p.BeginPath();
            float corner = 0.13f / Mathf.Sqrt(3f) * 0.8f;
            for (int i2 = 0; i2 < 6; i2++)
            {
                float angle = i2 * 60f * Mathf.Deg2Rad;
                Vector2 at = At(c, R, x + Mathf.Sin(angle) * corner, y + Mathf.Cos(angle) * corner);
                if (i2 == 0)
                {
                    p.MoveTo(at);
                }
                else
                {
                    p.LineTo(at);
                }
            }
            p.ClosePath();
            p.fillColor = WithAlpha(_look.Accent, 0.35f * lit);
            p.Fill();
        });
    }

    // Pips travel along the traces: out along the spoke, round the ring, out to the rim.
    private void CircuitFront(Painter2D p, Vector2 c, float R)
    {
        for (int lane = 0; lane < 16; lane++)
        {
            StarPortalLook.Trace(lane, out float start, out float endDeg, out float first, out float second, out float rim);
            float sweep = endDeg - start;
            float leg = second - first;
            // Arc length of the ring leg, in the same R-relative units as leg and radialPx, so all
            // three legs can share one travel distance.
            float ringPx = second * Mathf.Deg2Rad * Mathf.Abs(sweep);
            float radialPx = rim - second;
            // Each lane's phase is offset by 0.37 of a cycle, and a full trip takes about 2.9 s.
            float travel = Frac(_time * 0.35f + lane * 0.37f) * (leg + ringPx + radialPx);
            // Piecewise along the trace. On the ring leg, distance divided by radius × Deg2Rad
            // turns arc length back into degrees.
            Vector2 at = travel < leg
                ? Polar(c, (first + travel) * R, start)
                : travel < leg + ringPx
                    ? Polar(c, second * R, start + Mathf.Sign(sweep) * (travel - leg) / (second * Mathf.Deg2Rad))
                    : Polar(c, (second + travel - leg - ringPx) * R, endDeg);
            // Soft halo first, then the brighter core on top.
            Dot(p, at, R * 0.045f, WithAlpha(_look.Accent, 0.22f));
            Dot(p, at, R * 0.022f, WithAlpha(_look.Accent, 0.85f));
        }
    }

    // Toothed rings, each turning at its own speed.
    private void RingsFront(Painter2D p, Vector2 c, float R)
    {
        for (int i = 0; i < StarPortalLook.OmegaRings.Length; i++)
        {
            // Each entry gives radius fraction, tooth count, the share of each step a tooth fills,
            // and turning speed in degrees per second.
            var (fraction, teeth, dutyRatio, speed) = StarPortalLook.OmegaRings[i];
            float step = 360f / teeth;
            // The spin is subtracted from clockwise angles, so a positive speed turns the ring
            // counterclockwise.
            float spin = speed * _time;
            float radius = fraction * R;
            p.BeginPath();
            for (int k = 0; k < teeth; k++)
            {
                float a0 = k * step - spin;
                float a1 = a0 + step * dutyRatio;
                // A MoveTo before each tooth keeps the arcs separate, and the rest of each step is
                // the gap. Example: 24 teeth at 0.5 give 7.5° arcs every 15°.
                p.MoveTo(Polar(c, radius, a0));
                p.Arc(c, radius, Angle.Degrees(a0 - 90f), Angle.Degrees(a1 - 90f), ArcDirection.Clockwise);
            }
            p.strokeColor = i == 1 ? WithAlpha(_look.Accent, 0.55f) : Faint(0.4f);
            p.lineWidth = Mathf.Max(1.2f, R * 0.016f);
            p.lineCap = LineCap.Butt;
            p.Stroke();
        }
    }

    // --- pieces ----------------------------------------------------------------

    private void Shard(Painter2D p, int index)
    {
        // Fills and strokes whatever path the caller just built, styled by whether piece index is
        // held.
        if (index < _have)
        {
            // Held pieces breathe; the newest one is brighter until complete.
            float breathe = 0.5f + 0.5f * Mathf.Sin(_time * 2.2f - index * 0.35f);
            // The last held piece is 55% toward white while the set is still incomplete.
            bool fresh = index == _have - 1 && !Complete;
            Color fill = Color.Lerp(_colour, Color.white, fresh ? 0.55f : 0.12f * breathe);
            fill.a = 0.5f + 0.2f * breathe;
            p.fillColor = fill;
            p.Fill();
            p.strokeColor = new Color(1f, 1f, 1f, 0.35f + 0.35f * breathe);
            p.lineWidth = 1f;
            p.Stroke();
        }
        else
        {
            // Unheld slots show only a faint fill and outline.
            p.fillColor = new Color(_colour.r, _colour.g, _colour.b, 0.06f);
            p.Fill();
            p.strokeColor = new Color(_colour.r, _colour.g, _colour.b, 0.28f);
            p.lineWidth = 1f;
            p.Stroke();
        }
    }

    private static void Segment(Painter2D p, Vector2 c, float r0, float r1, float a0, float a1)
    {
        // Builds an annular sector without filling it: outer arc clockwise, in to the inner
        // radius, then back along the inner arc.
        p.BeginPath();
        // Angles are top-based like Polar. Subtracting 90° gives the angle Arc measures from the
        // +x axis, so arcs meet the points Polar gives.
        p.Arc(c, r1, Angle.Degrees(a0 - 90f), Angle.Degrees(a1 - 90f), ArcDirection.Clockwise);
        p.LineTo(Polar(c, r0, a1));
        p.Arc(c, r0, Angle.Degrees(a1 - 90f), Angle.Degrees(a0 - 90f), ArcDirection.CounterClockwise);
        p.ClosePath();
    }

    // 0° is top, increasing clockwise.
    private static Vector2 Polar(Vector2 c, float r, float angleDeg)
    {
        float a = angleDeg * Mathf.Deg2Rad;
        return new Vector2(c.x + Mathf.Sin(a) * r, c.y - Mathf.Cos(a) * r);
    }

    /// <summary>
    /// Maps plate units to pixels, flipping y so positive y points up.
    /// </summary>
    private static Vector2 At(Vector2 c, float R, float x, float y)
    {
        return new Vector2(c.x + x * R, c.y - y * R);
    }

    private void Ring(Painter2D p, Vector2 c, float r0, float r1, int count, int first, float offset, float gap)
    {
        float slice = 360f / count;
        for (int i = 0; i < count; i++)
        {
            // Each slice loses gap × slice, split between its two sides. Example: 12 slices with
            // gap 0.18 give 30° slices, the first spanning 2.7° to 27.3°. A count of zero or less
            // draws nothing.
            float a0 = offset + i * slice + slice * gap * 0.5f;
            float a1 = offset + (i + 1) * slice - slice * gap * 0.5f;
            Segment(p, c, r0, r1, a0, a1);
            Shard(p, first + i);
        }
    }

    // --- kinds -----------------------------------------------------------------

    // A ring of pieces, 24 spokes, two spinning stars and eight orbiting dots.
    private void Aster(Painter2D p, Vector2 c, float R)
    {
        // One slot per piece, numbered from index 0.
        Ring(p, c, R * 0.74f, R * 0.98f, _pieces, 0, 0f, 0.18f);

        p.strokeColor = Faint(0.35f);
        p.lineWidth = 1f;
        for (int i = 0; i < 24; i++)
        {
            float angle = i * 15f;
            p.BeginPath();
            p.MoveTo(Polar(c, R * 0.64f, angle));
            // Every third mark is longer.
            p.LineTo(Polar(c, R * (i % 3 == 0 ? 0.7f : 0.67f), angle));
            p.Stroke();
        }

        float spin = _time * 18f;
        // The stars turn opposite ways, the inner one 1.6 times faster.
        Star(p, c, R * 0.52f, R * 0.22f, 8, spin, Lit(0.75f));
        Star(p, c, R * 0.36f, R * 0.16f, 4, -spin * 1.6f, Lit(0.95f));

        int ticks = 8;
        // Example: 3 of 10 held gives 2.4, so 2 of the 8 orbiting dots are lit.
        int litTicks = Mathf.RoundToInt(ticks * (float)_have / _pieces);
        for (int i = 0; i < ticks; i++)
        {
            Vector2 at = Polar(c, R * 0.61f, i * 45f + _time * 30f);
            Dot(p, at, R * 0.035f, i < litTicks ? Lit(1f) : Faint(0.3f));
        }
    }

    // Three rings of pieces, a covered centre and a lens that widens as pieces
    // arrive, with a spark sliding along it.
    private void Nyx(Painter2D p, Vector2 c, float R)
    {
        // Per ring is pieces / 3, and the inner ring takes the remainder. Example: 10 pieces give
        // 3, 3 and 4. With 1 or 2 pieces the inner count is 0 or less and it draws nothing.
        int per = Mathf.Max(1, _pieces / 3);
        Ring(p, c, R * 0.84f, R * 0.98f, per, 0, 0f, 0.14f);
        Ring(p, c, R * 0.66f, R * 0.8f, per, per, 12f, 0.14f);
        Ring(p, c, R * 0.48f, R * 0.62f, _pieces - 2 * per, 2 * per, 6f, 0.14f);

        Dot(p, c, R * 0.4f, Lit(0.85f));

        Vector2 pip = Polar(c, R * 0.13f, 70f + Mathf.Sin(_time * 0.9f) * 25f);
        // A dark disc nearly as large as the lit one, centred just off-centre and swinging ±25°,
        // leaves only a moving crescent of light.
        Dot(p, pip, R * 0.35f, new Color(_look.BackDeep.r, _look.BackDeep.g, _look.BackDeep.b, 0.96f));

        // The lens half-height grows from 0.15 to 1 times 0.13R as pieces go from none to all.
        float squeeze = 0.15f + 0.85f * _have / _pieces;
        float len = R * 0.24f;
        float half = R * 0.13f * squeeze;
        p.fillColor = new Color(0.05f, 0.02f, 0.1f, 0.9f);
        p.BeginPath();
        p.MoveTo(new Vector2(c.x - len, c.y));
        // Control points at twice the half-height bulge the top and bottom curves into a lens.
        p.BezierCurveTo(
            new Vector2(c.x - len * 0.4f, c.y - half * 2f), new Vector2(c.x + len * 0.4f, c.y - half * 2f),
            new Vector2(c.x + len, c.y));
        p.BezierCurveTo(
            new Vector2(c.x + len * 0.4f, c.y + half * 2f), new Vector2(c.x - len * 0.4f, c.y + half * 2f),
            new Vector2(c.x - len, c.y));
        p.ClosePath();
        p.Fill();
        p.strokeColor = Lit(0.9f);
        p.lineWidth = 1.2f;
        p.Stroke();

        // The spark slides ±0.35 of the lens half-length and never shrinks below 1.5 px.
        float tap = Mathf.Sin(_time * 0.7f) * len * 0.35f;
        Dot(p, new Vector2(c.x + tap, c.y), Mathf.Max(1.5f, half * 0.9f), Lit(1f));
    }

    // Six trapezoid modules of pieces, two counter-turning triangles and a hexagon.
    private void Omega(Painter2D p, Vector2 c, float R)
    {
        // Each module holds per slots, so 6 × per are drawn. Example: 14 pieces give per 2 and
        // twelve slots.
        int per = Mathf.Max(1, _pieces / 6);
        float outer = R * 0.98f;
        float inner = R * 0.76f;

        for (int module = 0; module < 6; module++)
        {
            // Module edges lie ±30° from the module's centre line, so the six modules meet in a
            // hexagonal band.
            Vector2 a0 = Polar(c, outer, module * 60f - 30f);
            Vector2 a1 = Polar(c, outer, module * 60f + 30f);
            Vector2 b0 = Polar(c, inner, module * 60f - 30f);
            Vector2 b1 = Polar(c, inner, module * 60f + 30f);
            for (int j = 0; j < per; j++)
            {
                // The 0.1 and 0.9 leave a gap at each end of every slot.
                float t0 = (j + 0.1f) / per;
                float t1 = (j + 0.9f) / per;
                p.BeginPath();
                p.MoveTo(Vector2.Lerp(a0, a1, t0));
                p.LineTo(Vector2.Lerp(a0, a1, t1));
                p.LineTo(Vector2.Lerp(b0, b1, t1));
                p.LineTo(Vector2.Lerp(b0, b1, t0));
                p.ClosePath();
                Shard(p, module * per + j);
            }
        }

        for (int i = 0; i < 6; i++)
        {
            // Dots at the corners where modules meet, midway across the band.
            Dot(p, Polar(c, R * 0.87f, i * 60f - 30f), R * 0.04f, Lit(0.9f));
        }

        float spin = _time * 14f;
        Polygon(p, c, R * 0.58f, 3, spin, Lit(0.75f), 1.6f);
        // The second triangle, turned 60°, completes a six-pointed star that turns as one, while
        // the filled hexagon turns the other way 1.5 times faster.
        Polygon(p, c, R * 0.58f, 3, spin + 60f, Lit(0.75f), 1.6f);
        Polygon(p, c, R * 0.26f, 6, -spin * 1.5f, Lit(0.95f), 1.4f, Lit(0.25f));
    }

    // --- shared ----------------------------------------------------------------

    // A glow at the centre: it grows with the pieces held, breathes once
    // complete and is full while live.
    private void Heart(Painter2D p, Vector2 c, float R)
    {
        float fill = (float)_have / _pieces;
        // Live gives full glow. Complete breathes between 0.3 and 1.0. Otherwise glow is a quarter
        // of the share held, so with nothing held the glow is skipped.
        float glow = _live ? 1f : Complete ? 0.65f + 0.35f * Mathf.Sin(_time * 3f) : 0.25f * fill;
        if (glow <= 0.01f)
        {
            return;
        }
        // Largest disc first: six discs from 0.54R in the primary colour down to 0.19R near white,
        // each at glow × 0.1 alpha, so the stack is brightest and whitest in the middle.
        for (int i = 6; i >= 1; i--)
        {
            float t = i / 6f;
            Color haze = Color.Lerp(Color.white, _colour, t);
            haze.a = glow * 0.1f;
            Dot(p, c, R * (0.12f + 0.42f * t), haze);
        }
    }

    private Color Lit(float alpha)
    {
        // Lit colours are whitened 35% once complete or live.
        float white = Complete || _live ? 0.35f : 0f;
        Color mixed = Color.Lerp(_colour, Color.white, white);
        // The alpha factor runs from 0.5325 with little or nothing held (the share is floored at
        // 0.15) up to 1 when every piece is held.
        mixed.a = alpha * (0.45f + 0.55f * Mathf.Max(0.15f, (float)_have / _pieces));
        return mixed;
    }

    private Color Faint(float alpha)
    {
        return new Color(_colour.r, _colour.g, _colour.b, alpha);
    }

    private static Color WithAlpha(Color c, float alpha)
    {
        return new Color(c.r, c.g, c.b, alpha);
    }

    private static float Frac(float v)
    {
        // Fractional part, in [0, 1) for negatives too: −0.25 gives 0.75.
        return v - Mathf.Floor(v);
    }

    private static float Mod(float v, float m)
    {
        // Floored modulo, in [0, m) for positive m: Mod(−3, 48) is 45, where % would give −3.
        return v - m * Mathf.Floor(v / m);
    }

    private static void Plate(Painter2D p, Vector2 c, float radius, int sides)
    {
        p.BeginPath();
        // Fewer than 3 sides means a circle.
        if (sides < 3)
        {
            p.Arc(c, radius, Angle.Degrees(0f), Angle.Degrees(360f), ArcDirection.Clockwise);
            p.ClosePath();
            return;
        }
        float step = 360f / sides;
        for (int i = 0; i < sides; i++)
        {
            // Vertices sit half a step past each multiple of the step, so a hexagon has flat top
            // and bottom edges and a square sits upright.
            Vector2 v = Polar(c, radius, (i + 0.5f) * step);
            if (i == 0)
            {
                p.MoveTo(v);
            }
            else
            {
                p.LineTo(v);
            }
        }
        p.ClosePath();
        // The painter keeps this join setting for the caller's stroke and later ones.
        p.lineJoin = LineJoin.Miter;
    }

    private static float HalfWidth(int sides, float y)
    {
        // Works in plate units and returns a half-width of 0..1. Heights at or beyond ±1, or where
        // the centre column is already outside, get 0.
        if (Mathf.Abs(y) >= 1f)
        {
            return 0f;
        }
        if (sides < 3)
        {
            return Mathf.Sqrt(1f - y * y);
        }
        if (StarPortalLook.EdgeMetric(sides, 0f, y) >= 1f)
        {
            return 0f;
        }
        float lo = 0f;
        float hi = 1f;
        // Bisection keeps lo where EdgeMetric is below 1 and hi where it is not. After 14 halvings
        // the bracket is 1/16384 wide, and the inside bound is returned.
        for (int i = 0; i < 14; i++)
        {
            float mid = (lo + hi) * 0.5f;
            if (StarPortalLook.EdgeMetric(sides, mid, y) < 1f)
            {
                lo = mid;
            }
            else
            {
                hi = mid;
            }
        }
        return lo;
    }

    private static void Tick(Painter2D p, Vector2 c, float R, int i)
    {
        float slice = 360f / StarPortalLook.Ticks;
        // Each tick fills the middle 40% of its slice, radially between TickInner and TickOuter of
        // R.
        float a0 = (i + 0.3f) * slice;
        float a1 = (i + 0.7f) * slice;
        float r0 = StarPortalLook.TickInner * R;
        float r1 = StarPortalLook.TickOuter * R;
        p.BeginPath();
        p.MoveTo(Polar(c, r0, a0));
        p.LineTo(Polar(c, r1, a0));
        p.LineTo(Polar(c, r1, a1));
        p.LineTo(Polar(c, r0, a1));
        p.ClosePath();
    }

    private static void Dot(Painter2D p, Vector2 at, float radius, Color colour)
    {
        // Overwrites the painter's fill colour, so callers set it again after a Dot.
        p.fillColor = colour;
        p.BeginPath();
        p.Arc(at, radius, Angle.Degrees(0f), Angle.Degrees(360f), ArcDirection.Clockwise);
        p.ClosePath();
        p.Fill();
    }

    private static void Star(Painter2D p, Vector2 c, float outer, float inner, int points, float spin, Color colour)
    {
        p.BeginPath();
        // Points alternate between outer and inner radius, 180/points degrees apart. The fill uses
        // 18% of the colour's alpha and the outline the full colour.
        for (int i = 0; i < points * 2; i++)
        {
            float r = i % 2 == 0 ? outer : inner;
            Vector2 v = Polar(c, r, spin + i * 180f / points);
            if (i == 0)
            {
                p.MoveTo(v);
            }
            else
            {
                p.LineTo(v);
            }
        }
        p.ClosePath();
        p.fillColor = new Color(colour.r, colour.g, colour.b, colour.a * 0.18f);
        p.Fill();
        p.strokeColor = colour;
        p.lineWidth = 1.4f;
        p.Stroke();
    }

    private static void Polygon(Painter2D p, Vector2 c, float radius, int sides, float spin, Color colour, float width, Color? fill = null)
    {
        p.BeginPath();
        for (int i = 0; i < sides; i++)
        {
            Vector2 v = Polar(c, radius, spin + i * 360f / sides);
            if (i == 0)
            {
                p.MoveTo(v);
            }
            else
            {
                p.LineTo(v);
            }
        }
        p.ClosePath();
        // The optional fill goes first so the outline draws over it.
        if (fill is Color fillColour)
        {
            p.fillColor = fillColour;
            p.Fill();
        }
        p.strokeColor = colour;
        p.lineWidth = width;
        p.lineJoin = LineJoin.Miter;
        p.Stroke();
    }
}
