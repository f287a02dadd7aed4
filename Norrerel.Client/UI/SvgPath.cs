/*
 * Turns SVG path data strings into UI Toolkit Painter2D calls. Trace looks the string up in a
 * static cache and runs Parse only on a miss. Parse walks the string with one shared index,
 * reading tokens through SkipSeparators, Number, Flag and Point, and builds a list of Segments in
 * path coordinates. AddArc converts SVG endpoint arcs to centre-and-angle form. Trace then replays
 * the segments, mapping each point to origin plus point times scale, so a path parsed once can be
 * drawn at any position and size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;
namespace Norrerel.Client.UI
{
/// <summary>
/// Tracer de paths SVG a Painter2D de UI Toolkit.
/// 
/// Parsea la gramática completa: m M l L h H v V c C s S q Q t T a A z Z. Cada
/// comando puede ir en absoluto o relativo; tras un Z debe venir un comando.
/// Convierte todo a primitivas del Painter (MoveTo/LineTo, curvas Bézier y Arc)
/// tras aplicar origen y escala. Los arcos SVG se convierten a un único Arc del
/// Painter con centro y ángulos, usando la media de rx y ry como radio.
/// Cache estático: parsear una vez, trazar muchas.
/// </summary>
public static class SvgPath
{
    /// <summary>
    /// Keyed by the exact path string. Nothing here removes entries, so every distinct string stays
    /// parsed for the life of the program.
    /// </summary>
    static readonly Dictionary<string, List<Segment>> Cache = new Dictionary<string, List<Segment>>();
    enum Op { Move, Line, Cubic, Quad, Arc, Close }
    /// <summary>
    /// A, B and C mean different things per Op. Move and Line use A as the target. Cubic uses A and
    /// B as controls and C as the end. Quad uses A as the control and C as the end. Arc uses A as
    /// the centre, with Radius and Start/End in degrees.
    /// </summary>
    struct Segment { public Op Op; public Vector2 A, B, C; public float Radius, Start, End; public bool Clockwise; }
    public static void Trace(Painter2D p, string d, Vector2 origin, float scale)
    {
        // With origin (100,50) and scale 2, path point (3,4) maps to (106,58).
        Vector2 At(Vector2 v) => origin + v * scale;
        if (string.IsNullOrEmpty(d)) return;
        if (!Cache.TryGetValue(d, out var list)) { list = Parse(d); Cache[d] = list; }
        foreach (var s in list)
            switch (s.Op)
            {
                case Op.Move: p.MoveTo(At(s.A)); break;
                case Op.Line: p.LineTo(At(s.A)); break;
                case Op.Cubic: p.BezierCurveTo(At(s.A), At(s.B), At(s.C)); break;
                case Op.Quad: p.QuadraticCurveTo(At(s.A), At(s.C)); break;
                case Op.Arc:
                    // The radius gets the same scale as the points, so arcs stay joined to the
                    // segments around them.
                    p.Arc(At(s.A), s.Radius * scale, Angle.Degrees(s.Start), Angle.Degrees(s.End),
                        s.Clockwise ? ArcDirection.Clockwise : ArcDirection.CounterClockwise);
                    break;
                case Op.Close: p.ClosePath(); break;
            }
    }
    // ---------- parser ----------------------------------------------------------
    static List<Segment> Parse(string d)
    {
        var list = new List<Segment>();
        int i = 0;
        // Holds the active command, so bare numbers after it repeat it: "L 1 2 3 4" yields two
        // lines. A space means there is no command yet, or that a Z came just before.
        char cmd = ' ';
        Vector2 cur = Vector2.zero, start = Vector2.zero;
        // The last cubic and quadratic control points, stored absolute, for S and T reflection.
        Vector2 lastCtrl = Vector2.zero, lastQCtrl = Vector2.zero;
        char lastCmd = ' ';
        while (true)
        {
            SkipSeparators(d, ref i);
            if (i >= d.Length) break;
            char ch = d[i];
            // e and E are excluded so that an exponent is never read as a command. Any other
            // letter, valid or not, becomes the active command.
            if (char.IsLetter(ch) && ch != 'e' && ch != 'E')
            {
                cmd = ch;
                i++;
            }
            else if (cmd == ' ')
            {
                break; // basura leading
            }
            bool rel = char.IsLower(cmd);
            char C = char.ToUpperInvariant(cmd);
            switch (C)
            {
                case 'M':
                    {
                        // A relative m is offset from cur. Since cur starts at zero, a leading m
                        // acts like M.
                        var p = Point(d, ref i, rel ? cur : Vector2.zero);
                        list.Add(new Segment { Op = Op.Move, A = p });
                        cur = start = p;
                        cmd = rel ? 'l' : 'L'; // pares adicionales = line-to implícito
                        lastCmd = 'M';
                        // The continue skips the update at the bottom, so lastCmd stays 'M' and
                        // not 'L'.
                        continue;
                    }
                case 'L':
                    {
                        var p = Point(d, ref i, rel ? cur : Vector2.zero);
                        list.Add(new Segment { Op = Op.Line, A = p });
                        cur = p;
                        break;
                    }
                case 'H':
                    {
                        // H and V change one axis and keep the other from cur. They emit plain
                        // Line segments, and lastCmd becomes H or V, which drops any smooth-curve
                        // reflection.
                        float x = Number(d, ref i) + (rel ? cur.x : 0f);
                        cur = new Vector2(x, cur.y);
                        list.Add(new Segment { Op = Op.Line, A = cur });
                        break;
                    }
                case 'V':
                    {
                        float y = Number(d, ref i) + (rel ? cur.y : 0f);
                        cur = new Vector2(cur.x, y);
                        list.Add(new Segment { Op = Op.Line, A = cur });
                        break;
                    }
                case 'C':
                    {
                        var o = rel ? cur : Vector2.zero;
                        var p1 = Point(d, ref i, o);
                        var p2 = Point(d, ref i, o);
                        var p = Point(d, ref i, o);
                        list.Add(new Segment { Op = Op.Cubic, A = p1, B = p2, C = p });
                        lastCtrl = p2;
                        cur = p;
                        break;
                    }
                case 'S':
                    {
                        var o = rel ? cur : Vector2.zero;
                        // The previous control point is reflected about cur only after C or S. For
                        // example, cur (10,10) with lastCtrl (8,6) gives (12,14). Otherwise the
                        // first control is cur itself. This point is already absolute, so a
                        // relative s does not offset it.
                        var p1 = (lastCmd == 'C' || lastCmd == 'S') ? 2f * cur - lastCtrl : cur;
                        var p2 = Point(d, ref i, o);
                        var p = Point(d, ref i, o);
                        list.Add(new Segment { Op = Op.Cubic, A = p1, B = p2, C = p });
                        lastCtrl = p2;
                        cur = p;
                        break;
                    }
                case 'Q':
                    {
                        var o = rel ? cur : Vector2.zero;
                        var q = Point(d, ref i, o);
                        var p = Point(d, ref i, o);
                        list.Add(new Segment { Op = Op.Quad, A = q, C = p });
                        lastQCtrl = q;
                        cur = p;
                        break;
                    }
                case 'T':
                    {
                        // Same reflection for quadratics. lastQCtrl stores the reflected point, so
                        // a chain of T commands keeps reflecting.
                        var q = (lastCmd == 'Q' || lastCmd == 'T') ? 2f * cur - lastQCtrl : cur;
                        var p = Point(d, ref i, rel ? cur : Vector2.zero);
                        list.Add(new Segment { Op = Op.Quad, A = q, C = p });
                        lastQCtrl = q;
                        cur = p;
                        break;
                    }
                case 'A':
                    {
                        // The radii are made positive and then averaged, so an ellipse is drawn as
                        // a circle. The rotation is read only to move past it.
                        float rx = Math.Abs(Number(d, ref i));
                        float ry = Math.Abs(Number(d, ref i));
                        Number(d, ref i); // rotación de eje
                        bool large = Flag(d, ref i);
                        bool sweep = Flag(d, ref i);
                        var p = Point(d, ref i, rel ? cur : Vector2.zero);
                        AddArc(list, cur, p, (rx + ry) / 2f, large, sweep);
                        cur = p;
                        break;
                    }
                case 'Z':
                    list.Add(new Segment { Op = Op.Close });
                    cur = start;
                    lastCmd = 'Z';
                    // With cmd cleared, numbers right after Z do not repeat anything. The next
                    // pass hits the no-command branch and parsing stops.
                    cmd = ' ';
                    continue; // tras Z debe venir un comando
                default:
                    return list; // símbolo inesperado: paramos sin reventar
            }
            // Stored in upper case so relative and absolute forms count the same for S/T
            // reflection.
            lastCmd = char.ToUpperInvariant(cmd);
        }
        return list;
    }
    /// <summary>Arco SVG → un segmento Arc; los parámetros se convierten a la
    /// formulación centro + ángulos de Unity (sweep decide cw/ccw).</summary>
    static void AddArc(List<Segment> list, Vector2 from, Vector2 to, float r, bool large, bool sweep)
    {
        var d = to - from;
        // A zero-length arc emits nothing. A radius that is zero or less falls back to a straight
        // line to the end point.
        if (d.sqrMagnitude < 1e-8f) return;
        if (r <= 0f) { list.Add(new Segment { Op = Op.Line, A = to }); return; }
        // Centro de la circunferencia SVG (opción sweep/large estándar).
        var half = (from - to) / 2f;
        float rr = r * r;
        float k = half.sqrMagnitude / rr;
        // If the chord is longer than the diameter, the radius grows to exactly half the chord.
        // From (0,0) to (10,0) with r 2, k is 6.25 and r becomes 5.
        if (k > 1f) r *= Mathf.Sqrt(k);
        float num = r * r * r * r - r * r * half.y * half.y - r * r * half.x * half.x;
        float den = r * r * half.y * half.y + r * r * half.x * half.x;
        // factor is sqrt((r² − h²) / h²), where h is half the chord length. It scales the
        // perpendicular offset of the centre from the midpoint, and it is 0 when the radius was
        // just enlarged.
        float factor = den > 0f ? Mathf.Sqrt(Math.Max(0f, num / den)) : 0f;
        if (large == sweep) factor = -factor;
        // For example, from (0,0) to (10,0) with r 13: half is (-5,0) and factor is 2.4. The
        // centre is (5,12) when large differs from sweep, and (5,-12) when they match.
        var c = new Vector2(factor * half.y, -factor * half.x) + (from + to) / 2f;
        float a0 = Mathf.Atan2(from.y - c.y, from.x - c.x) * Mathf.Rad2Deg;
        float a1 = Mathf.Atan2(to.y - c.y, to.x - c.x) * Mathf.Rad2Deg;
        float abs = a1 - a0;
        // The sweep is kept in [0,360) when sweep is set and in (-360,0] otherwise, so End follows
        // the SVG direction. With r 5 from (0,0) to (10,0), a0 is 180 and a1 is 0, and with sweep
        // End becomes 360.
        if (sweep && abs < 0f) abs += 360f;
        if (!sweep && abs > 0f) abs -= 360f;
        list.Add(new Segment { Op = Op.Arc, A = c, Radius = r, Start = a0, End = a0 + abs, Clockwise = sweep });
    }
    // ---------- token scanning --------------------------------------------------
    static void SkipSeparators(string d, ref int i)
    {
        while (i < d.Length && (char.IsWhiteSpace(d[i]) || d[i] == ',')) i++;
    }
    static bool Flag(string d, ref int i)
    {
        SkipSeparators(d, ref i);
        if (i >= d.Length) return false;
        // Reads exactly one character, so a compact "11" gives two flags. Any character other than
        // '1' counts as false and is still consumed.
        return d[i++] == '1';
    }
    static Vector2 Point(string d, ref int i, Vector2 offset)
    {
        float x = Number(d, ref i);
        float y = Number(d, ref i);
        // Both coordinates are read before the offset is added, so a relative point is offset by
        // cur as it was before the command.
        return new Vector2(x, y) + offset;
    }
    static float Number(string d, ref int i)
    {
        SkipSeparators(d, ref i);
        int start = i;
        if (i < d.Length && (d[i] == '-' || d[i] == '+')) i++;
        bool dot = false;
        while (i < d.Length)
        {
            char ch = d[i];
            if (char.IsDigit(ch)) { i++; continue; }
            // Only one dot is allowed per number, so "1.5.5" reads as 1.5 followed by .5.
            if (ch == '.' && !dot) { dot = true; i++; continue; }
            break;
        }
        // An e or E counts as an exponent only when digits follow its optional sign. Otherwise i
        // is restored and the letter is left for the command loop.
        if (i < d.Length && (d[i] == 'e' || d[i] == 'E'))
        {
            int save = i;
            i++;
            if (i < d.Length && (d[i] == '-' || d[i] == '+')) i++;
            if (i < d.Length && char.IsDigit(d[i]))
                while (i < d.Length && char.IsDigit(d[i])) i++;
            else i = save;
        }
        // This makes every call consume at least one character, which keeps Parse's loop moving on
        // bad input. At the end of the string it pushes i past Length, which still ends the loop.
        if (i == start) { i++; return 0f; } // protección frente a tokens raros
        // The invariant culture keeps '.' as the decimal point whatever the system locale. A lone
        // sign such as "-" fails to parse and yields 0.
        if (!float.TryParse(d.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
            return 0f;
        return val;
    }
}
}
