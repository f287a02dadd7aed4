using UnityEngine;

namespace Norrerel.Client.World {
    public sealed partial class BaseStation {
        /// <summary>A square lattice beam between two points: four chords of `bar` thickness
        /// `width` apart, split into `bays` with a frame and a diagonal brace on every face.</summary>
        private static void Truss(StationKit kit, Vector3 from, Vector3 to, float width, float bar, int bays) {
            var span = to - from;
            // A zero-length span has no direction to build along.
            if (span.sqrMagnitude < 1e-8f) return;
            var along = span.normalized;
            // Crossing with world up fails for a near-vertical span (|along.y| > 0.95), so world
            // right is used there instead.
            var side = Vector3.Cross(Mathf.Abs(along.y) > 0.95f ? Vector3.right : Vector3.up, along).normalized * (width * 0.5f);
            var up = Vector3.Cross(along, side).normalized * (width * 0.5f);
            // The corners go round the square in order, so corners k and k+1 are always
            // neighbouring chords of one face.
            var corners = new[] { side + up, up - side, -side - up, side - up };
            for (int k = 0; k < 4; k++) kit.Beam(Dark, from + corners[k], to + corners[k], bar);
            // The loop is inclusive, so both ends get a frame: 7 bays give 8 frames, and 7
            // diagonals on each face.
            for (int i = 0; i <= bays; i++) {
                var at = from + span * (i / (float)bays);
                var next = from + span * ((i + 1) / (float)bays);
                for (int k = 0; k < 4; k++) {
                    var a = corners[k];
                    var b = corners[(k + 1) % 4];
                    kit.Beam(Dark, at + a, at + b, bar * 0.7f);
                    // The diagonal flips direction on every bay, which draws a zig-zag along each
                    // face.
                    if (i < bays) kit.Beam(Dark, at + (i % 2 == 0 ? a : b), next + (i % 2 == 0 ? b : a), bar * 0.6f);
                }
            }
        }
    }
}
