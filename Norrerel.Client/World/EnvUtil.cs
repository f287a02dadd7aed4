/*
 * Helpers for building decorative scene content in code: colour parsing, child objects,
 * stripped-down renderers, named materials and a few primitive meshes. Every object they create is
 * flagged DontSave so it isn't written into scenes, and Destroy removes such objects in play mode
 * and in the editor alike. LookAtPoint finds where a camera's view meets the y = 0 plane.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.World
{
    /// <summary>Small helpers shared by the built decorative elements.</summary>
    public static class EnvUtil
    {
        /// <summary>Parses an HTML colour; logs a warning and returns magenta when it can't.</summary>
        public static Color Hex(string hex)
        {
            if (!string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex, out var c)) return c;
            Debug.LogWarning("[env] bad colour \"" + hex + "\"");
            return Color.magenta;
        }

        public static Color Hex(int rgb)
        {
            // Reads 0xRRGGBB, ignoring higher bits and always giving alpha 1; for example 0x336699
            // gives (0.2, 0.4, 0.6).
            return new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, 1f);
        }

        public static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.hideFlags = HideFlags.DontSave;
            // false keeps the new object's local transform at identity under the parent.
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A mesh renderer with no shadows, probes or dynamic occlusion.</summary>
        public static MeshRenderer AddRenderer(GameObject go, Mesh mesh, Material material)
        {
            // The mesh is assigned as shared, so it remains a separate object the caller has to
            // destroy.
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = material;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            mr.lightProbeUsage = LightProbeUsage.Off;
            mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
            mr.allowOcclusionWhenDynamic = false;
            return mr;
        }

        public static Material NewMaterial(Shader shader, string name)
        {
            // Throws at once, so a missing shader shows up where the material is made.
            if (shader == null) throw new System.Exception("[env] shader missing for " + name + " (EnvironmentLibrary not set up?)");
            var m = new Material(shader);
            m.name = name;
            m.hideFlags = HideFlags.DontSave;
            return m;
        }

        public static void Destroy(Object o)
        {
            // Unity's null check is also true for objects already destroyed, so a second call just
            // returns.
            if (o == null) return;
            // Object.Destroy is deferred and only allowed while playing; edit mode needs
            // DestroyImmediate.
            if (Application.isPlaying) Object.Destroy(o);
            else Object.DestroyImmediate(o);
        }

        /// <summary>The unit XZ plane (1×1 on X/Z) with 0..1 UVs and upward normals.</summary>
        public static Mesh UnitPlaneXZ(string name)
        {
            var m = new Mesh();
            m.name = name;
            m.hideFlags = HideFlags.DontSave;
            m.SetVertices(new List<Vector3> {
                new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f),
                new Vector3(0.5f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0.5f) });
            m.SetUVs(0, new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
            m.SetNormals(new List<Vector3> { Vector3.up, Vector3.up, Vector3.up, Vector3.up });
            // Wound so that Cross(b − a, c − a) points up, matching the normals.
            m.SetTriangles(new[]
            {
                0, 2, 1,
                0, 3, 2,
            }, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>A full UV sphere whose triangles are all wound to face outwards.</summary>
        public static Mesh Sphere(string name, float radius, int widthSegments, int heightSegments)
        {
            var vertices = new List<Vector3>();
            // Rows run from the top pole (v = 0, y = radius) to the bottom; each row repeats its
            // first vertex at u = 1 for the seam, giving (w + 1)(h + 1) vertices.
            for (int y = 0; y <= heightSegments; y++)
            {
                float v = y / (float)heightSegments;
                for (int x = 0; x <= widthSegments; x++)
                {
                    float u = x / (float)widthSegments;
                    vertices.Add(new Vector3(
                        -radius * Mathf.Cos(u * Mathf.PI * 2f) * Mathf.Sin(v * Mathf.PI),
                        radius * Mathf.Cos(v * Mathf.PI),
                        radius * Mathf.Sin(u * Mathf.PI * 2f) * Mathf.Sin(v * Mathf.PI)));
                }
            }

            var triangles = new List<int>();
            int row = widthSegments + 1;
            for (int y = 0; y < heightSegments; y++)
                for (int x = 0; x < widthSegments; x++)
                {
                    // a and b are the upper edge of the cell, c and d the lower edge one row
                    // below.
                    int a = y * row + x + 1, b = y * row + x, c = (y + 1) * row + x, d = (y + 1) * row + x + 1;
                    // At the top pole a and b coincide, so that triangle would be degenerate and
                    // is skipped; likewise c and d practically coincide at the bottom pole.
                    if (y != 0) AddOriented(vertices, triangles, a, b, d);
                    if (y != heightSegments - 1) AddOriented(vertices, triangles, b, c, d);
                }

            var m = new Mesh();
            m.name = name;
            m.hideFlags = HideFlags.DontSave;
            m.SetVertices(vertices);
            m.SetTriangles(triangles, 0);
            // Bounds are set directly as the cube enclosing the sphere.
            m.bounds = new Bounds(Vector3.zero, Vector3.one * radius * 2f);
            return m;
        }

        private static void AddOriented(List<Vector3> v, List<int> tris, int a, int b, int c)
        {
            var normal = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
            // Because the sphere is centred at the origin, a normal along the sum of the corners
            // points outwards; otherwise b and c swap to reverse it.
            if (Vector3.Dot(normal, v[a] + v[b] + v[c]) < 0f) { int swap = c; c = b; b = swap; }
            tris.Add(a); tris.Add(b); tris.Add(c);
        }

        /// <summary>An annulus in the XZ plane, or a disc when inner is 0.</summary>
        public static Mesh Ring(string name, float inner, float outer, int segments)
        {
            var v = new List<Vector3>();
            var tris = new List<int>();
            if (inner <= 0f)
            {
                // A disc, fan-triangulated from the centre.
                v.Add(Vector3.zero);
                // Vertex 0 is the centre; rim vertices 1 to segments + 1 close the loop with a
                // copy of the first.
                for (int i = 0; i <= segments; i++)
                {
                    float angle = i / (float)segments * Mathf.PI * 2f;
                    v.Add(new Vector3(Mathf.Cos(angle) * outer, 0f, Mathf.Sin(angle) * outer));
                    // Each fan triangle faces +y.
                    if (i > 0) { tris.Add(0); tris.Add(i + 1); tris.Add(i); }
                }
            }
            else
            {
                for (int i = 0; i <= segments; i++)
                {
                    float angle = i / (float)segments * Mathf.PI * 2f;
                    var dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                    // Inner vertices sit at even indices, outer ones at odd.
                    v.Add(dir * inner);
                    v.Add(dir * outer);
                    if (i > 0)
                    {
                        int a = (i - 1) * 2, b = i * 2;
                        // Two triangles per segment, both facing +y like the disc.
                        tris.Add(a); tris.Add(b + 1); tris.Add(a + 1);
                        tris.Add(a); tris.Add(b); tris.Add(b + 1);
                    }
                }
            }

            var m = new Mesh();
            m.name = name;
            m.hideFlags = HideFlags.DontSave;
            m.SetVertices(v);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Where the camera's forward ray meets the y=0 plane; false when the camera doesn't look down.</summary>
        public static bool LookAtPoint(Transform cam, out Vector3 point)
        {
            var forward = cam.forward;
            point = default(Vector3);
            // Level or upward views never reach the plane; this also keeps the division below from
            // dividing by zero.
            if (forward.y >= 0f) return false;
            // Ray parameter at which the height reaches 0: a camera at y = 10 with forward.y =
            // −0.5 gives step 20.
            float step = -cam.position.y / forward.y;
            point = cam.position + forward * step;
            return true;
        }
    }
}
