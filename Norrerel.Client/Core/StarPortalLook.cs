using UnityEngine;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The drawn pieces of the star portal: the colour schemes, the ring
    /// layout constants and the shared math for edges, traces and cells.
    /// </summary>
    public static class StarPortalLook
    {
        public struct Scheme
        {
            public int Index;
            public Color Primary;
            public Color Accent;
            public Color BackMid;
            public Color BackDeep;
            public int Sides;      // aperture facet sides; 0 = round
        }

        static Color Hex(string hex)
        {
            Color c;
            // An unparseable string gives white instead of throwing.
            return ColorUtility.TryParseHtmlString(hex, out c) ? c : Color.white;
        }

        static readonly Scheme Aster = new Scheme
        {
            Index = 0, Sides = 0, Primary = Hex("#5fe1ff"), Accent = Hex("#d8fbff"),
            BackMid = Hex("#0c3556"), BackDeep = Hex("#030b18")
        };
        static readonly Scheme Nyx = new Scheme
        {
            Index = 1, Sides = 8, Primary = Hex("#c58bff"), Accent = Hex("#ff5fd2"),
            BackMid = Hex("#2e0c4c"), BackDeep = Hex("#08020f")
        };
        static readonly Scheme Omega = new Scheme
        {
            Index = 2, Sides = 6, Primary = Hex("#ff9a3c"), Accent = Hex("#ffe08a"),
            BackMid = Hex("#40160a"), BackDeep = Hex("#0d0402")
        };

        public static Scheme For(string kind)
        {
            switch (kind)
            {
                case "nyx": return Nyx;
                case "omega": return Omega;
                // Any other kind, null included, gets Aster, so For never fails.
                default: return Aster;
            }
        }

        /// <summary>
        /// Only RGB is written, as uppercase hex; alpha is dropped.
        /// </summary>
        public static string PrimaryHex(string kind) =>
            "#" + ColorUtility.ToHtmlStringRGB(For(kind).Primary);

        public const float Content = 0.76f;
        public const float TickInner = 0.785f;
        public const float TickOuter = 0.825f;
        public const int Ticks = 48;           // every 7.5 degrees
        public const int TickRun = 7;
        public const float RimInner = 0.965f;
        public const int Scanlines = 44;
        public const int Traces = 16;
        public const float HexCell = 0.13f;    // glyph grid cell size

        public static readonly (float R, int Ticks, float Sign, float SpinDeg)[] OmegaRings =
        {
            (0.215f, 18,  0.55f, 16f),
            (0.30f,  30,  0.45f, -11f),
            (0.37f,  42,  0.6f,  7f),
            (0.47f,  60,  0.35f, -5f),
        };

        // Distance to the aperture edge: a circle below 3 sides, otherwise
        // the polygon with that many sides.
        public static float EdgeMetric(int sides, float x, float y)
        {
            float rr = Mathf.Sqrt(x * x + y * y);
            if (sides < 3) return rr;   // aster: a circle
            // The angle of one facet: 6 sides gives 60 degrees.
            float tau = 6.2831855f / sides;
            // Atan2(x, y) measures from +y, so a facet is centred on +y and the vertices sit half
            // a facet away from it.
            float ang = Mathf.Atan2(x, y);
            // d is the angle from the nearest facet centre, wrapped into [-tau/2, tau/2].
            float d = ang - tau * Mathf.Round(ang / tau);
            // Scaled so the polygon with circumradius 1 reads 1: for 6 sides, (0, 0.866) on the
            // top edge gives 0.866 / cos 30° = 1.
            return rr * Mathf.Cos(d) / Mathf.Cos(tau * 0.5f);
        }

        // A trace from aperture to frame: a fixed angular step per trace plus
        // a deterministic chord of 7, 11 or 15 degrees, alternating direction.
        public static void Trace(int k, out float a0, out float a1, out float r0, out float rm, out float r1)
        {
            // For example, k = 1 gives a0 = 22.5 + 4 = 26.5 and a span of 11, so a1 = 15.5.
            a0 = k * (360f / Traces) + 4f;
            float span = 7f + 4f * (k % 3);
            a1 = a0 + ((k & 1) == 0 ? span : -span);
            r0 = 0.1f;
            // Cycles through 0.30, 0.37, 0.44 and 0.51 as k runs 0 to 3.
            rm = 0.30f + 0.07f * ((k * 5) % 4);
            r1 = 0.86f - 0.05f * ((k * 3) % 3);
        }

        // The lifetime curve of a glyph cell: <= 0.86 the cell is black, then
        // brightens, then back to black.
        public static float CellLit(float i, float j, float time)
        {
            // The seed lies in [0,1), so each cell keeps a fixed phase and a speed between 0.18
            // and 0.40 cycles per time unit.
            float seed = Hash(i * 17.31f + j * 61.7f);
            float life = Frac(seed * 7.13f + time * (0.18f + 0.22f * seed));
            if (life <= 0.86f) return 0f;
            // For the last 14% of each cycle a sine arc rises from 0 to 1 and back.
            return Mathf.Sin((life - 0.86f) / 0.14f * Mathf.PI);
        }

        /// <summary>
        /// A deterministic value in [0,1): the same input gives the same result every frame.
        /// </summary>
        public static float Hash(float n) => Frac(Mathf.Sin(n * 127.1f) * 43758.5453f);
        static float Frac(float v) => v - Mathf.Floor(v);
    }
}
