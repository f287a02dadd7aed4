using UnityEngine;
using Norrerel.Client.Core.Combat;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The pointer's shape over the battlefield: corner brackets in gold over
    /// a bonus box, in red over a foe and in green over a friendly pilot, the
    /// system arrow elsewhere. The shapes are drawn once, in code, and the
    /// cursor is only changed when the shape does.
    /// </summary>
    public static class BoxCursor
    {
        const int Side = 32;

        /// <summary>
        /// The box flag and the aim are kept apart, so clearing the box brings back the aim's
        /// shape.
        /// </summary>
        static bool box;
        static AimKind aim;
        static Texture2D shown, boxShape, foeShape, friendShape;

        /// <summary>Whether the pointer is over a bonus box; the box wins over the aim.</summary>
        public static void Set(bool overBox)
        {
            box = overBox;
            Apply();
        }

        /// <summary>What the pointer is over, for the aim's shape.</summary>
        public static void Aim(AimKind kind)
        {
            aim = kind;
            Apply();
        }

        static void Apply()
        {
            // Each bracket texture is drawn on first use and kept for the life of the process. The
            // box colour wins over any aim.
            Texture2D want = box ? boxShape ??= Brackets(new Color(1f, 0.82f, 0.35f))
                : aim == AimKind.Foe ? foeShape ??= Brackets(new Color(1f, 0.3f, 0.3f))
                : aim == AimKind.Friend ? friendShape ??= Brackets(new Color(0.24f, 0.86f, 0.52f))
                : null;
            // Cursor.SetCursor is called only when the shape changes.
            if (want == shown) return;
            shown = want;
            // The hot spot is the centre, (16, 16). A null texture restores the system arrow.
            Cursor.SetCursor(want, want != null ? new Vector2(Side / 2f, Side / 2f) : Vector2.zero, CursorMode.Auto);
        }

        // Four corner brackets around the hot spot in the middle.
        static Texture2D Brackets(Color colour)
        {
            var shape = new Texture2D(Side, Side, TextureFormat.RGBA32, false);
            var clear = new Color(0f, 0f, 0f, 0f);
            for (int y = 0; y < Side; y++)
                for (int x = 0; x < Side; x++)
                {
                    // ex and ey are the distances to the nearest vertical and the nearest
                    // horizontal edge.
                    int ex = Mathf.Min(x, Side - 1 - x), ey = Mathf.Min(y, Side - 1 - y);
                    // Each corner gets two arms, 2 pixels thick and 10 long. So pixel (1, 9) is
                    // lit and pixel (2, 2) is not.
                    bool arm = (ex < 2 && ey < 10) || (ey < 2 && ex < 10);
                    shape.SetPixel(x, y, arm ? colour : clear);
                }
            shape.Apply();
            return shape;
        }
    }
}
