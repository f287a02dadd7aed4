/*
 * Accumulates vertices, normals, UVs and triangle indices in seven independent slots, so one kit
 * can hold several kinds of geometry that become separate meshes. Every shape method ends in
 * Vertex, which appends to a slot and returns the new index, and in Tri, which fixes winding
 * against an outward hint. Beam builds on Box, Box on Quad, and Sphere on Dome. Shapes are added
 * first, then Build is called once per slot. Build does not clear a slot's lists, so adding more
 * shapes and building again gives a mesh with everything added so far.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.World
{
    /// Quads assembled with UVs and a side id, so one mesh can mix fabric, detail and sockets.
    public sealed class StationKit
    {
        /// <summary>
        /// Slot indices run from 0 to 6; any other index fails on the array access.
        /// </summary>
        public const int Slots = 7;
        /// <summary>
        /// The lists for each slot run in parallel: v, n and uv share one index per vertex, and t
        /// holds triples of indices into that same slot's v list.
        /// </summary>
        private readonly List<Vector3>[] v = new List<Vector3>[Slots];
        private readonly List<Vector3>[] n = new List<Vector3>[Slots];
        private readonly List<Vector2>[] uv = new List<Vector2>[Slots];
        private readonly List<int>[] t = new List<int>[Slots];

        public StationKit()
        {
            for (var index = 0; index < Slots; index++)
            {
                v[index] = new List<Vector3>();
                n[index] = new List<Vector3>();
                uv[index] = new List<Vector2>();
                t[index] = new List<int>();
            }
        }

        public Mesh Build(int slot, string name)
        {
            // An empty slot gives null, not an empty mesh, so callers must check the result before
            // assigning it.
            if (v[slot].Count == 0) return null;
            var mesh = new Mesh { name = name, hideFlags = HideFlags.DontSave };
            // A 16-bit index buffer addresses at most 65535 vertices, so past 65000 the mesh
            // switches to 32-bit indices.
            if (v[slot].Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(v[slot]);
            mesh.SetNormals(n[slot]);
            mesh.SetUVs(0, uv[slot]);
            mesh.SetTriangles(t[slot], 0);
            // Tangents come from the normals and UVs just set, so they are computed after them;
            // bounds are computed last from the final vertices.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }

        private int Vertex(int s, Vector3 p, Vector3 normal, Vector2 texcoord)
        {
            v[s].Add(p);
            // Normals are normalized here, so shape methods can pass unnormalized directions such
            // as the slope-tilted frustum normal.
            n[s].Add(normal.normalized);
            uv[s].Add(texcoord);
            return v[s].Count - 1;
        }

        /// World-planar UVs along the dominant axis, so texel density is the same on
        /// every face of every part regardless of the part's own scale.
        private static Vector2 Planar(Vector3 p, Vector3 normal)
        {
            // The projection plane follows the largest normal component, and ties prefer Y, then
            // X. For example, normal (0.6, 0, 0.8) fails both tests and projects to (p.x, p.y).
            var weight = new Vector3(
                Mathf.Abs(normal.x), Mathf.Abs(normal.y), Mathf.Abs(normal.z));
            if (weight.y >= weight.x && weight.y >= weight.z) return new Vector2(p.x, p.z);
            if (weight.x >= weight.z) return new Vector2(p.z, p.y);
            return new Vector2(p.x, p.y);
        }

        private void Tri(int s, int a, int b, int c, Vector3 outward)
        {
            var verts = v[s];
            // When the edge cross product points against the outward hint, b and c are swapped.
            // This makes every triangle's winding match its outside, whatever order a shape lists
            // its corners in.
            if (Vector3.Dot(Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]), outward) < 0)
                (b, c) = (c, b);
            t[s].Add(a); t[s].Add(b); t[s].Add(c);
        }

        private void Quad(int s, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
        {
            // Each quad gets four vertices of its own instead of sharing them with its neighbours,
            // so adjacent faces keep separate normals and edges stay hard.
            int ia = Vertex(s, a, normal, Planar(a, normal));
            int ib = Vertex(s, b, normal, Planar(b, normal));
            int ic = Vertex(s, c, normal, Planar(c, normal));
            int id = Vertex(s, d, normal, Planar(d, normal));
            Tri(s, ia, ib, ic, normal);
            Tri(s, ia, ic, id, normal);
        }

        /// Unit cube through `m`; caps can live on a different slot.
        public void Box(int s, Matrix4x4 m) => Box(s, s, m);

        public void Box(int sides, int caps, Matrix4x4 m)
        {
            // Normals go through the inverse transpose so they stay perpendicular to the faces
            // when m scales unevenly.
            var nm = m.inverse.transpose;
            Vector3 P(float x, float y, float z) => m.MultiplyPoint3x4(new Vector3(x, y, z));
            Vector3 N(Vector3 dir) => nm.MultiplyVector(dir).normalized;

            Quad(sides, P(0.5f, -0.5f, -0.5f), P(0.5f, 0.5f, -0.5f), P(0.5f, 0.5f, 0.5f), P(0.5f, -0.5f, 0.5f), N(Vector3.right));
            Quad(sides, P(-0.5f, -0.5f, -0.5f), P(-0.5f, -0.5f, 0.5f), P(-0.5f, 0.5f, 0.5f), P(-0.5f, 0.5f, -0.5f), N(Vector3.left));
            // Only the +Y and -Y faces go to the caps slot; the other four faces go to sides.
            Quad(caps, P(-0.5f, 0.5f, -0.5f), P(-0.5f, 0.5f, 0.5f), P(0.5f, 0.5f, 0.5f), P(0.5f, 0.5f, -0.5f), N(Vector3.up));
            Quad(caps, P(-0.5f, -0.5f, -0.5f), P(0.5f, -0.5f, -0.5f), P(0.5f, -0.5f, 0.5f), P(-0.5f, -0.5f, 0.5f), N(Vector3.down));
            Quad(sides, P(-0.5f, -0.5f, 0.5f), P(0.5f, -0.5f, 0.5f), P(0.5f, 0.5f, 0.5f), P(-0.5f, 0.5f, 0.5f), N(Vector3.forward));
            Quad(sides, P(-0.5f, -0.5f, -0.5f), P(-0.5f, 0.5f, -0.5f), P(0.5f, 0.5f, -0.5f), P(0.5f, -0.5f, -0.5f), N(Vector3.back));
        }

        /// Rectangular strut between two points, long axis along local Z.
        public void Beam(int s, Vector3 a, Vector3 b, float thickness)
        {
            var span = b - a;
            float length = span.magnitude;
            // Coincident end points give LookRotation no direction, so such a beam is dropped.
            if (length < 1e-4f) return;
            // The up hint must not be parallel to the beam, so a nearly vertical beam (|cos| above
            // 0.95) uses world right instead.
            var up = Mathf.Abs(Vector3.Dot(span / length, Vector3.up)) > 0.95f ? Vector3.right : Vector3.up;
            // The box is length plus thickness long, so each end reaches half a thickness past its
            // point and beams meeting at a joint overlap.
            Box(s, Matrix4x4.TRS((a + b) * 0.5f, Quaternion.LookRotation(span / length, up),
                new Vector3(thickness, thickness, length + thickness)));
        }

        /// Tapered cylinder between bottom and top radii, y from ±0.5.
        /// Caps go to a separate slot when given.
        public void Frustum(int s, Matrix4x4 m, float bottom, float top, int segments, int capSlot = -1)
        {
            // Radii pass through the rotation only (see Place), so bottom and top are in world
            // units, while the height is the scaled local Y axis. For example, a matrix that
            // scales Y by 4 gives a length of 4.
            var rotation = m.rotation;
            float length = m.MultiplyVector(Vector3.up).magnitude;
            // The slope tilts the side normals toward the narrower end: bottom 2, top 1 and length
            // 2 give a slope of 0.5. The 0.001 floor avoids dividing by zero for a flat matrix.
            float slope = (bottom - top) / Mathf.Max(0.001f, length);
            var ring = new int[segments + 1];
            var lower = new int[segments + 1];
            float middle = (bottom + top) * 0.5f;

            // The loop makes segments+1 columns, and the last repeats the first at 2π, so the seam
            // has its own vertices and u never wraps back to zero.
            for (int i = 0; i <= segments; i++)
            {
                float theta = i / (float)segments * Mathf.PI * 2f;
                var radial = new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta));
                var normal = rotation * new Vector3(radial.x, slope, radial.z);
                // u is arc length at the mean radius, which keeps the texture scale around the
                // circumference in step with the world-unit v along the height.
                float u = theta * middle;
                // ring holds the edge of radius bottom at y -0.5, and lower holds the edge of
                // radius top at y +0.5.
                ring[i] = Vertex(s, Place(m, radial * bottom, -0.5f), normal,
                    new Vector2(u, -0.5f * length));
                lower[i] = Vertex(s, Place(m, radial * top, 0.5f), normal,
                    new Vector2(u, 0.5f * length));
            }
            var centre = m.MultiplyPoint3x4(Vector3.zero);
            for (int i = 0; i < segments; i++)
            {
                // Two opposite corners minus twice the centre give a hint pointing away from the
                // axis for this side panel.
                var outward = v[s][ring[i]] + v[s][lower[i + 1]] - 2f * centre;
                Tri(s, ring[i], lower[i], lower[i + 1], outward);
                Tri(s, ring[i], lower[i + 1], ring[i + 1], outward);
            }
            // Without a capSlot, the caps share the side slot.
            int caps = capSlot >= 0 ? capSlot : s;
            Cap(caps, m, top, 0.5f, segments, rotation * Vector3.up);
            Cap(caps, m, bottom, -0.5f, segments, rotation * Vector3.down);
        }

        private static Vector3 Place(Matrix4x4 m, Vector3 radial, float y)
        {
            // Only y is scaled, through the matrix's Y column; radial goes through the rotation
            // alone.
            var up = m.MultiplyVector(Vector3.up);
            var origin = m.MultiplyPoint3x4(Vector3.zero);
            var axes = m.rotation;
            return origin + up * y + axes * radial;
        }

        private void Cap(int s, Matrix4x4 m, float radius, float y, int segments, Vector3 normal)
        {
            // A zero radius, such as a cone's tip, gets no cap.
            if (radius <= 0) return;
            var middle = Place(m, Vector3.zero, y);
            int centre = Vertex(s, middle, normal, Planar(middle, normal));
            // The centre vertex comes first, so the rim starts at the next index. The rim repeats
            // its first point at 2π so the fan closes.
            int first = v[s].Count;
            for (int i = 0; i <= segments; i++)
            {
                float theta = i / (float)segments * Mathf.PI * 2f;
                var edge = Place(m, new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta)) * radius, y);
                Vertex(s, edge, normal, Planar(edge, normal));
            }
            for (int i = 0; i < segments; i++) Tri(s, centre, first + i, first + i + 1, normal);
        }

        /// Ring in the XZ plane about `centre`.
        /// `squashY` < 1 flattens the tube into a tyre-shaped toroid instead of a doughnut.
        public void Torus(int s, Vector3 centre, float radius, float tube, int segments, int sides,
            float squashY = 1f)
        {
            int first = v[s].Count;
            for (int i = 0; i <= segments; i++)
            {
                float theta = i / (float)segments * Mathf.PI * 2f;
                var across = new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta));
                for (int j = 0; j <= sides; j++)
                {
                    float phi = j / (float)sides * Mathf.PI * 2f;
                    // Squashing the tube's Y by squashY scales the normal's Y by the inverse. The
                    // 0.05 floor keeps that component bounded for a nearly flat squash. With
                    // squashY 0.5, a top point's normal is (0, 2, 0) before Vertex normalizes it.
                    var radialLift = across * Mathf.Cos(phi) + Vector3.up * Mathf.Sin(phi);
                    var point = centre
                        + across * (radius + Mathf.Cos(phi) * tube)
                        + Vector3.up * (Mathf.Sin(phi) * tube * squashY);
                    var normal = new Vector3(radialLift.x,
                        radialLift.y / Mathf.Max(0.05f, squashY), radialLift.z);
                    Vertex(s, point, normal, new Vector2(theta * radius, phi * tube));
                }
            }
            // Vertices are stored with sides+1 per ring position, so +width steps to the next ring
            // and +1 to the next side.
            int width = sides + 1;
            for (int i = 0; i < segments; i++)
                for (int j = 0; j < sides; j++)
                {
                    int a = first + i * width + j;
                    int b = a + width;
                    int c = b + 1;
                    int d = a + 1;
                    // The sum of the normals at two opposite corners is the outward hint for both
                    // triangles of the cell.
                    var mid = n[s][a] + n[s][c];
                    Tri(s, a, b, c, mid);
                    Tri(s, a, c, d, mid);
                }
        }

        /// Half-sphere bowl opening downward: `height` > 0 rises above the plane, < 0 sinks.
        public void Dome(int s, Vector3 centre, float radius, float height, int segments)
        {
            // Latitude rows are a quarter of segments, with a minimum of 4: 32 segments give 8
            // rows, and 8 segments give 4.
            int rows = Mathf.Max(4, segments / 4);
            int first = v[s].Count;
            for (int i = 0; i <= rows; i++)
            {
                // phi runs from the rim at 0 to the pole at π/2, where every column lands on the
                // same point.
                float phi = i / (float)rows * Mathf.PI * 0.5f;
                for (int j = 0; j <= segments; j++)
                {
                    float theta = j / (float)segments * Mathf.PI * 2f;
                    var direction = new Vector3(
                        Mathf.Cos(theta) * Mathf.Cos(phi),
                        Mathf.Sin(phi),
                        Mathf.Sin(theta) * Mathf.Cos(phi));
                    var point = centre + new Vector3(
                        direction.x * radius, direction.y * height, direction.z * radius);
                    // Dividing by each axis scale gives ellipsoid normals, so a low dome gets
                    // steeper upward normals. A negative height turns the y component downward,
                    // and a height below 0.01 in size is divided as 0.01.
                    Vertex(s, point, new Vector3(
                        direction.x / radius,
                        direction.y / (Mathf.Abs(height) < 0.01f ? 0.01f : height),
                        direction.z / radius), new Vector2(point.x, point.z));
                }
            }
            int width = segments + 1;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < segments; j++)
                {
                    int a = first + i * width + j;
                    int b = a + width;
                    int c = b + 1;
                    int d = a + 1;
                    // The opposite corners minus twice the centre point away from the dome's
                    // centre and serve as the outward hint.
                    var outward = v[s][a] + v[s][c] - 2f * centre;
                    Tri(s, a, b, c, outward);
                    Tri(s, a, c, d, outward);
                }
        }

        /// Full sphere as two domes mirrored about the plane.
        public void Sphere(int s, Vector3 centre, float radius, int segments)
        {
            // The two halves are built separately, so the equator vertices appear twice.
            Dome(s, centre, radius, radius, segments);
            Dome(s, centre, radius, -radius, segments);
        }
    }
}
