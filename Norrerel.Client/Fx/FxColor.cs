/*
 * Converts six-digit hex colour strings to sRGB or linear Unity colours, and offers small colour
 * helpers that keep or replace alpha.
 */
using UnityEngine;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// Web palette hex to scene-linear. The scene runs Linear, so the
    /// conversion is done once here rather than per effect.
    /// </summary>
    public static class FxColor
    {
        public static Color Srgb(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return Color.white;
            // An optional leading '#' is skipped and only the next six characters are read. A
            // shorter string or any non-hex digit yields white. "#ff8000" gives v = 0xff8000 and
            // the colour (1, 0.502, 0).
            var i = hex[0] == '#' ? 1 : 0;
            if (hex.Length - i < 6) return Color.white;
            int v = 0;
            for (var n = i; n < i + 6; n++)
            {
                var d = Digit(hex[n]);
                if (d < 0) return Color.white;
                v = (v << 4) | d;
            }
            return new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f,
                             (v & 255) / 255f, 1f);
        }

        private static int Digit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        public static Color Linear(string hex) => Srgb(hex).linear;

        /// <summary>
        /// Alpha is taken from a unchanged, not interpolated.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t,
                         a.b + (b.b - a.b) * t, a.a);

        public static Color Scale(Color c, float s)
            => new Color(c.r * s, c.g * s, c.b * s, c.a);

        public static Vector4 WithOpacity(Color linear, float opacity)
            => new Vector4(linear.r, linear.g, linear.b, opacity);
    }
}
