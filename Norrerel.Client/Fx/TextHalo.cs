/*
 * A plain value type bundling a halo radius, colour, copy count (default 8) and vertical drop
 * (default 0).
 */
using UnityEngine;

namespace Norrerel.Client.Fx {

public struct TextHalo {
    public float Radius;
    public Color Colour;
    public int Copies;
    public float DropY;

    public TextHalo(float radius, Color colour, int copies = 8, float dropY = 0) {
        Radius = radius;
        Colour = colour;
        Copies = copies;
        DropY = dropY;
    }
}

}
