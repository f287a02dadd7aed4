/*
 * Builds procedural effect meshes: two quads, annuli and arcs, discs, a flared cone and a bent
 * tube. Ring and Disc cache their results by rounded parameters, and each quad is built once, so
 * these meshes are shared and any change to one affects every user. Arcs, PlumeCone and ArcTube
 * build a fresh mesh on each call, and the caller owns it. Every mesh is flagged DontSave, so it
 * is not written into scenes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Fx
{
    public static class FxMeshes
    {
        /// <summary>
        /// Ring keys are rounded parameters, so radii that agree to the thousandth share one mesh.
        /// </summary>
        private static readonly Dictionary<(int, int, int, int, int), Mesh> rings =
            new Dictionary<(int, int, int, int, int), Mesh>();
        private static readonly Dictionary<long, Mesh> discs = new Dictionary<long, Mesh>();
        private static Mesh billboardQuad;
        private static Mesh flatQuad;

        /// <summary>A unit quad billboarded by the vertex shader: [-0.5,0.5] in xy.</summary>
        public static Mesh BillboardQuad
        {
            get
            {
                if (billboardQuad != null) return billboardQuad;
                var mesh = new Mesh()
                {
                    name = "Fx Billboard Quad",
                    hideFlags = HideFlags.DontSave,
                };
                // All four vertices sit at the origin; the ±0.5 corner offsets are stored in UV
                // channel 1 instead, so the visible corners come only from what the shader does
                // with that channel.
                mesh.vertices = new[]
                {
                    new Vector3(0, 0, 0), new Vector3(0, 0, 0),
                    new Vector3(0, 0, 0), new Vector3(0, 0, 0),
                };
                mesh.uv = new[]
                {
                    new Vector2(0f, 0f), new Vector2(1f, 0f),
                    new Vector2(1f, 1f), new Vector2(0f, 1f),
                };
                mesh.SetUVs(1, new List<Vector2>
                {
                    new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f),
                    new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f),
                });
                mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
                mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
                // Bounds are set by hand because bounds recalculated from four origin points would
                // have zero size.
                mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
                return billboardQuad = mesh;
            }
        }

        /// <summary>A unit quad lying in Unity's XZ plane.</summary>
        public static Mesh FlatQuad
        {
            get
            {
                if (flatQuad != null) return flatQuad;
                var mesh = new Mesh()
                {
                    name = "Fx Flat Quad",
                    hideFlags = HideFlags.DontSave,
                };
                mesh.vertices = new[]
                {
                    new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f),
                    new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f),
                };
                mesh.uv = new[]
                {
                    new Vector2(0f, 0f), new Vector2(1f, 0f),
                    new Vector2(1f, 1f), new Vector2(0f, 1f),
                };
                mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
                mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
                mesh.RecalculateBounds();
                return flatQuad = mesh;
            }
        }

        /// <summary>
        /// A cached annulus, or an arc of one, in the XZ plane. UVs span 0..1
        /// over the outer radius, so one material serves rings of any scale.
        /// </summary>
        public static Mesh Ring(float inner, float outer, int segments,
                                float thetaStart = 0f, float thetaLength = Mathf.PI * 2f)
        {
            var key = (Mathf.RoundToInt(inner * 1000f),
                       Mathf.RoundToInt(outer * 1000f),
                       segments,
                       Mathf.RoundToInt(thetaStart * 997f),
                       Mathf.RoundToInt(thetaLength * 991f));
            // A cached mesh that has since been destroyed compares equal to null under Unity's
            // rules, so it is rebuilt and re-cached.
            if (rings.TryGetValue(key, out var cached) && cached != null)
            {
                return cached;
            }

            var mesh = BuildRing(inner, outer, segments, new[] { (thetaStart, thetaLength) });
            rings[key] = mesh;
            return mesh;
        }

        /// <summary>
        /// N arcs of one annulus, evenly spaced around the ring, all in one mesh.
        /// </summary>
        public static Mesh Arcs(float inner, float outer, int segments, float sweep, int count)
        {
            var cuts = new (float, float)[count];
            for (var i = 0; i < count; i++)
            {
                // Arc i is centred on i/count of a turn. Count 4 with sweep 1 gives arcs from -0.5
                // to 0.5 radians, then from about 1.07 to 2.07, and so on.
                cuts[i] = (i * Mathf.PI * 2f / count - sweep / 2f, sweep);
            }
            return BuildRing(inner, outer, segments, cuts);
        }

        private static Mesh BuildRing(float inner, float outer, int segments,
                                      (float Start, float Length)[] arcs)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (var (start, length) in arcs)
            {
                // Each arc adds an inner row and then an outer row of segments + 1 vertices; the
                // extra vertex closes the arc at its end angle. baseIndex shifts the indices of
                // later arcs past the earlier ones.
                var baseIndex = verts.Count;
                for (var ring = 0; ring <= 1; ring++)
                {
                    var radius = ring == 0 ? inner : outer;
                    for (var seg = 0; seg <= segments; seg++)
                    {
                        var t = start + seg / (float)segments * length;
                        var c = Mathf.Cos(t);
                        var s = Mathf.Sin(t);
                        verts.Add(new Vector3(c * radius, 0f, s * radius));
                        // UVs divide by outer, not by radius, so the outer edge maps to a circle
                        // of radius 0.5 around UV (0.5, 0.5) and the inner edge falls inside it.
                        // With inner 0.62 and outer 0.78, the inner vertex at angle 0 gets u of
                        // about 0.897.
                        uvs.Add(new Vector2(
                            (c * radius / outer + 1f) / 2f,
                            (s * radius / outer + 1f) / 2f));
                    }
                }
                for (var seg = 0; seg < segments; seg++)
                {
                    var a = baseIndex + seg;
                    // b is the outer vertex at the same angle as a, one row of segments + 1
                    // further on. Each step adds two triangles spanning the band between a, b and
                    // their next neighbours.
                    var b = baseIndex + seg + segments + 1;
                    tris.Add(a); tris.Add(b); tris.Add(a + 1);
                    tris.Add(b); tris.Add(b + 1); tris.Add(a + 1);
                }
            }

            var mesh = new Mesh()
            {
                name = "Fx Ring",
                hideFlags = HideFlags.DontSave,
            };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            var colours = new Color[verts.Count];
            for (var i = 0; i < colours.Length; i++) colours[i] = Color.white;
            mesh.colors = colours;
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A cached disc fan in the XZ plane, its centre at UV 0.5/0.5.
        /// </summary>
        public static Mesh Disc(float radius, int segments)
        {
            // The radius in thousandths goes into the upper bits and segments into the low 16
            // bits, so keys stay distinct only while segments is below 65536.
            var key = ((long)Mathf.RoundToInt(radius * 1000f) << 16) ^ segments;
            if (discs.TryGetValue(key, out var cached) && cached != null)
            {
                return cached;
            }
            // One centre vertex plus segments + 1 rim vertices; the last rim vertex repeats the
            // first position at angle 2π so the fan closes.
            var verts = new Vector3[segments + 2];
            var uvs = new Vector2[segments + 2];
            var colours = new Color[segments + 2];
            var tris = new int[segments * 3];
            verts[0] = Vector3.zero;
            uvs[0] = new Vector2(0.5f, 0.5f);
            for (var i = 0; i <= segments; i++)
            {
                var t = i / (float)segments * Mathf.PI * 2f;
                var c = Mathf.Cos(t);
                var s = Mathf.Sin(t);
                verts[i + 1] = new Vector3(c * radius, 0f, s * radius);
                // Rim UVs use the unit cosine and sine rather than the radius, so the rim touches
                // the edges of the UV square for any radius.
                uvs[i + 1] = new Vector2((c + 1f) / 2f, (s + 1f) / 2f);
            }
            for (var i = 0; i < colours.Length; i++) colours[i] = Color.white;
            for (var i = 0; i < segments; i++)
            {
                tris[i * 3] = 0;
                tris[i * 3 + 1] = i + 2;
                tris[i * 3 + 2] = i + 1;
            }
            var mesh = new Mesh()
            {
                name = "Fx Disc",
                hideFlags = HideFlags.DontSave,
                vertices = verts,
                uv = uvs,
                colors = colours,
                triangles = tris,
            };
            mesh.RecalculateBounds();
            return discs[key] = mesh;
        }

        /// <summary>
        /// An open cone along -Z, radiusMouth at the origin widening to
        /// radiusFar at the far end. UV x runs around the cone, UV y downrange.
        /// </summary>
        public static Mesh PlumeCone(float radiusFar, float radiusMouth, float length,
                                     int radial, int rings)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            for (var ring = 0; ring <= rings; ring++)
            {
                // s runs from 0 at the mouth, at z = 0, to 1 at the far end, at z = -length, and
                // the radius is interpolated linearly between the two.
                var s = ring / (float)rings;
                var radius = s * (radiusFar - radiusMouth) + radiusMouth;
                for (var rad = 0; rad <= radial; rad++)
                {
                    var v = rad / (float)radial;
                    var t = v * Mathf.PI * 2f;
                    // The angle is measured from +Y towards +X. The seam vertex at v = 1 repeats
                    // the first vertex with u of 1 instead of 0, so the texture wraps without a
                    // jump.
                    verts.Add(new Vector3(radius * Mathf.Sin(t), radius * Mathf.Cos(t), -s * length));
                    uvs.Add(new Vector2(v, s));
                }
            }
            for (var ring = 0; ring < rings; ring++)
            {
                for (var rad = 0; rad < radial; rad++)
                {
                    var a = ring * (radial + 1) + rad;
                    var b = a + radial + 1;
                    tris.Add(a); tris.Add(b); tris.Add(a + 1);
                    tris.Add(b); tris.Add(b + 1); tris.Add(a + 1);
                }
            }
            var mesh = new Mesh()
            {
                name = "Fx Plume",
                hideFlags = HideFlags.DontSave,
            };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            // Bounds depend on length alone: 2.5 times length across, with z spanning -1.1 to 0.1
            // times length. So only a far radius up to 1.25 times length stays inside them.
            mesh.bounds = new Bounds(
                new Vector3(0f, 0f, -length / 2f),
                new Vector3(length * 2.5f, length * 2.5f, length * 1.2f));
            return mesh;
        }

        /// <summary>
        /// A tube bent along an arc of the given ring radius in the XZ plane,
        /// sweeping span radians from +X towards -Z.
        /// </summary>
        public static Mesh ArcTube(float ringRadius, float span, float thickness,
                                   int steps = 16, int radial = 6)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (var j = 0; j <= steps; j++)
            {
                var ug = j / (float)steps * span;
                var c = new Vector3(Mathf.Cos(ug) * ringRadius, 0f, -Mathf.Sin(ug) * ringRadius);
                // n points outward from the ring centre at this step, and each cross-section
                // circle of radius thickness is drawn in the plane of n and up.
                var n = new Vector3(Mathf.Cos(ug), 0f, -Mathf.Sin(ug));
                for (var i = 0; i <= radial; i++)
                {
                    var vg = i / (float)radial * Mathf.PI * 2f;
                    verts.Add(c + (n * Mathf.Cos(vg) + Vector3.up * Mathf.Sin(vg)) * thickness);
                }
            }
            for (var j = 0; j < steps; j++)
            {
                for (var i = 0; i < radial; i++)
                {
                    // Each step row has radial + 1 vertices, the last repeating the first around
                    // the tube, so b is the same position one step further along the arc.
                    var a = j * (radial + 1) + i;
                    var b = a + radial + 1;
                    tris.Add(a); tris.Add(b); tris.Add(a + 1);
                    tris.Add(b); tris.Add(b + 1); tris.Add(a + 1);
                }
            }
            var mesh = new Mesh()
            {
                name = "Fx Arc Tube",
                hideFlags = HideFlags.DontSave,
            };
            mesh.SetVertices(verts);
            var colours = new Color[verts.Count];
            for (var i = 0; i < colours.Length; i++) colours[i] = Color.white;
            mesh.colors = colours;
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
