using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.World
{
    /// <summary>Where a course request stands: a press, a drag, a release, or an autopilot leg.</summary>
    public enum CoursePhase { Start, Drag, End, Travel }

    public sealed partial class PointerNav
    {
        /// <summary>A screen point on the flight plane, in protocol x/z; false when the ray
        /// through it never meets the plane.</summary>
        public static bool Project(Camera cam, Vector2 screen, out float x, out float z)
        {
            // Both outs are set first because the method can return false before the plane is hit.
            x = z = 0f;
            var ray = cam.ScreenPointToRay(screen);
            if (!FlightPlane.Raycast(ray, out float distance)) return false;
            var at = WorldSpace.FromUnity(ray.GetPoint(distance));
            x = at.x;
            // FromUnity gives a 2D point whose y carries the protocol z.
            z = at.y;
            return true;
        }
    }
}
