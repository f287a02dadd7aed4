/*
 * Builds two decorative meshes once, a field of star and dust quads and a set of lumpy rock
 * copies, and then drives them only through material values and one global shader vector. The
 * constructor takes every random placement from one seeded stream, stars first and rocks after. So
 * any change to the star or dust counts, or to the order of draws, moves the rocks as well; the
 * rock shapes themselves come from separate seeds. Update publishes the look-at point and
 * accumulated time each frame, while SetGround, SetVisible and SetHarmony switch renderers and
 * material values. Dispose releases the meshes, materials and child objects the constructor made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Norrerel.Shared;

namespace Norrerel.Client.World
{
    /// <summary>A procedural field of stars and layered drifting rock strata, tiled around the local player. In ground mode the rocks use the ground column and the stars are hidden.</summary>
    public sealed class DepthField : IDisposable
    {
        /// <summary>Per-stratum drag; nearer layers sweep past faster.</summary>
        public static readonly float[] LayerDrag = { 0.45f, 0.25f, 0.05f };

        /// <summary>The settings that make one depth field distinct.</summary>
        public sealed class Profile
        {
            /// <summary>
            /// Shared default used when the constructor gets no profile; it has no dust, and its
            /// Drags is the LayerDrag array itself, so it has three bands.
            /// </summary>
            public static readonly Profile Standard = new Profile();
            /// <summary>
            /// A denser variant with its own seed, five drag bands, 160 dust motes, and stars that
            /// shrink and dim more towards the bottom.
            /// </summary>
            public static readonly Profile Deep = new Profile { Stars = 520, Rocks = 70, Drags = new float[] { 0.72f, 0.55f, 0.38f, 0.2f, 0.04f }, SizeTop = 1.15f, SizeBottom = 0.6f, DimDeep = 0.45f, Dust = 160, Seed = 388823 };
            /// <summary>
            /// Counts of depth stars, rocks and dust motes; Dust defaults to 0, and BuildRocks
            /// rounds Rocks up to a multiple of four.
            /// </summary>
            public int Stars = 350, Rocks = 55, Dust;
            /// <summary>
            /// One drag value per depth band; the array's length is the band count passed to Band,
            /// so it needs at least one entry.
            /// </summary>
            public float[] Drags = LayerDrag;
            /// <summary>Star size factor at the top and the bottom of the depth range.</summary>
            public float SizeTop = 1f, SizeBottom = 1f;
            /// <summary>How much stars dim towards the bottom of the depth range.</summary>
            public float DimDeep = 0.2f;
            /// <summary>
            /// Seeds the shared placement stream and, offset per shape, each rock shape.
            /// </summary>
            public int Seed = 53751;
        }

        /// <summary>
        /// Star and rock positions are scattered from 0 up to Tile in x and in the third
        /// coordinate.
        /// </summary>
        public const float Tile = 900f;
        /// <summary>
        /// Star heights run from Top at band position 0 down to Bottom at 1; the rock material gets
        /// Top, Bottom and GroundBottom as its open and ground limits.
        /// </summary>
        public const float Top = -14f;
        public const float Bottom = -112f;
        public const float GroundBottom = -34f;
        public const int StarCount = 350;
        public const int RockCount = 55;
        /// <summary>
        /// Number of distinct rock meshes generated; every rock is a copy of one of them.
        /// </summary>
        private const int Shapes = 4;
        /// <summary>How far a value spreads around its band's centre.</summary>
        private const float BandSpread = 0.35f;
        /// <summary>Height range of the dust motes.</summary>
        public const float DustLow = 14f, DustHigh = 34f;

        /// <summary>Squeezes a depth towards the centre of its band and returns the band's drag layer (the deepest band maps to the last layer index first).</summary>
        private static int Band(float depth, int bands, out float banded)
        {
            // With bands = 3 and depth 0.9: layer = floor(2.7) = 2, center = 2.5/3 ≈ 0.833, banded
            // ≈ 0.833 + 0.067 × 0.35 ≈ 0.857, and the result is 3 − 1 − 2 = 0, so the deepest band
            // reads Drags[0]; depth 0.1 gives banded ≈ 0.143 and index 2. The clamp keeps depth
            // 1.0 in the last layer.
            int layer = Mathf.Clamp(Mathf.FloorToInt(depth * bands), 0, bands - 1);
            float center = (layer + 0.5f) / bands;
            banded = center + (depth - center) * BandSpread;
            return bands - 1 - layer;
        }

        // S = 1/tan(fov/2) for a vertical fov of 114°.
        private static readonly float Slant = 1f / Mathf.Tan(0.5f * (114f * Mathf.Deg2Rad));
        /// <summary>
        /// A global property, so one call in Update sets it for every material at once instead of
        /// per material.
        /// </summary>
        private static readonly int CentreId = Shader.PropertyToID("_VsDepthCentre");

        /// <summary>
        /// Created by the constructor and destroyed again in Dispose.
        /// </summary>
        private readonly GameObject starGo, rockGo;
        private readonly Material starMaterial, rockMaterial;
        private readonly MeshRenderer starRenderer, rockRenderer;
        private readonly Profile profile;
        /// <summary>
        /// Ground mode; whether stars show depends on both this and Visible.
        /// </summary>
        private bool ground;
        /// <summary>
        /// Seconds accumulated by Update and packed into the global centre vector.
        /// </summary>
        private float time;

        public DepthField(Transform parent, Shader starShader, Shader rockShader, Profile profile = null)
        {
            // A null profile falls back to the shared Standard instance.
            this.profile = profile ?? Profile.Standard;
            int seed = this.profile.Seed;
            // One stream feeds BuildStars and then BuildRocks, so rock placements depend on how
            // many draws the stars used.
            Func<double> random = Rules.Mulberry32(seed);

            starMaterial = EnvUtil.NewMaterial(starShader, "DepthStars");
            starMaterial.SetFloat("_Tile", Tile);
            starMaterial.SetFloat("_Slant", Slant);
            starGo = EnvUtil.Child(parent, "DepthStars");
            starRenderer = EnvUtil.AddRenderer(starGo, BuildStars(() => (float)random()), starMaterial);

            rockMaterial = EnvUtil.NewMaterial(rockShader, "DepthRocks");
            rockMaterial.SetFloat("_Tile", Tile);
            rockMaterial.SetFloat("_Slant", Slant);
            rockMaterial.SetFloat("_Top", Top);
            rockMaterial.SetFloat("_BottomOpen", Bottom);
            rockMaterial.SetFloat("_BottomGround", GroundBottom);
            rockGo = EnvUtil.Child(parent, "DepthRocks");
            rockRenderer = EnvUtil.AddRenderer(rockGo, BuildRocks(() => (float)random(), seed), rockMaterial);

            // Enables the star renderer, since Visible already starts true, and writes _Ground = 0
            // so the material has a defined value from the start.
            SetGround(false);
        }

        /// <summary>Switches the rocks to the ground column and hides the stars while on the ground.</summary>
        public void SetGround(bool ground)
        {
            this.ground = ground;
            // Stars stay off while hidden even when leaving ground mode; the rock renderer is left
            // to SetVisible.
            starRenderer.enabled = Visible && !ground;
            rockMaterial.SetFloat("_Ground", ground ? 1f : 0f);
        }

        /// <summary>Shows or hides both fields by toggling their renderers.</summary>
        public void SetVisible(bool on)
        {
            Visible = on;
            // Stars need both visibility and open mode; rocks follow visibility alone.
            starRenderer.enabled = on && !ground;
            rockRenderer.enabled = on;
        }

        /// <summary>
        /// Already true before the constructor body runs, so the initial SetGround(false) turns the
        /// stars on.
        /// </summary>
        public bool Visible { get; private set; } = true;

        /// <summary>Sets the tint and gain of the stars and the tint and tint mix of the rocks.</summary>
        public void SetHarmony(Color starTint, float starGain, Color rockTint, float rockMix)
        {
            // .linear converts the gamma-space colours to linear space before they reach the
            // materials.
            starMaterial.SetColor("_Tint", starTint.linear);
            starMaterial.SetFloat("_Gain", starGain);
            rockMaterial.SetColor("_Tint", rockTint.linear);
            rockMaterial.SetFloat("_TintMix", rockMix);
        }

        /// <summary>Time fed to the shaders. Accumulated in Update; can be overridden.</summary>
        public float Time { get => time; set => time = value; }

        public void Update(Transform cam, float dt)
        {
            // Time advances on every call, even when the camera looks level or up and the global
            // vector keeps its previous centre and time.
            time += dt;
            // The field is centred where the camera's forward ray meets y = 0; nothing is updated when the camera doesn't look down.
            Vector3 look;
            if (EnvUtil.LookAtPoint(cam, out look))
                Shader.SetGlobalVector(CentreId, new Vector4(look.x, -look.z, time, 0f));
        }

        /// <summary>
        /// Every star or mote is a quad of four vertices sharing one position; UV0 holds the corner
        /// signs, UV1 the size and a twinkle value, UV2 the drag, and the vertex colour the
        /// brightness-scaled tint.
        /// </summary>
        private Mesh BuildStars(Func<float> R)
        {
            Color[] palette = { EnvUtil.Hex(0xffffff).linear, EnvUtil.Hex(0xdce9ff).linear, EnvUtil.Hex(0xb8d4ff).linear, EnvUtil.Hex(0xffe6c4).linear };
            // Stars fill the buffers first, then dust motes; with the Standard profile Dust is 0,
            // so only stars are built.
            int total = profile.Stars + profile.Dust, bands = profile.Drags.Length;
            var positions = new Vector3[total * 4];
            var quads = new Vector2[total * 4];
            var widths = new Vector2[total * 4];
            var colors = new Color[total * 4];
            var drags = new Vector2[total * 4];
            var tris = new int[total * 6];
            // Corner signs, indexed in the same order the triangles below use.
            var kinds = new Vector2[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
            for (int i = 0; i < total; i++)
            {
                float depth, corner, y, size, brightness, drag;
                Color tint;
                if (i < profile.Stars)
                {
                    // Band uses one draw and returns the drag index; banded, in 0..1, then places
                    // the star between Top and Bottom.
                    int band = Band(R(), bands, out float banded);
                    y = Mathf.Lerp(Top, Bottom, banded);
                    depth = R() * Tile;
                    corner = R() * Tile;
                    // Picks one of the four palette entries.
                    tint = palette[Mathf.FloorToInt(R() * palette.Length)];
                    // Brightness 0.75 to 1.25, reduced with depth: with DimDeep 0.2 and banded
                    // 0.857 the factor is about 0.83.
                    brightness = (0.75f + R() * 0.5f) * (1f - banded * profile.DimDeep);
                    // About one star in ten is large, 5 to 8, the rest 2.2 to 4.2, scaled from
                    // SizeTop at the top to SizeBottom at the bottom.
                    size = (R() < 0.1f ? 5f + R() * 3f : 2.2f + R() * 2f) * Mathf.Lerp(profile.SizeTop, profile.SizeBottom, banded);
                    drag = profile.Drags[band];
                }
                else
                {
                    // Dust motes sit between DustLow and DustHigh, above the stars' negative
                    // heights, and get zero drag.
                    y = Mathf.Lerp(DustLow, DustHigh, R());
                    depth = R() * Tile;
                    corner = R() * Tile;
                    // Dust uses only palette entries 1 or 2.
                    tint = palette[1 + Mathf.FloorToInt(R() * 2f)];
                    brightness = 0.18f + R() * 0.22f;
                    size = 0.25f + R() * 0.3f;
                    drag = 0f;
                }
                // One twinkle value per element, shared by its four vertices.
                float twinkle = R();
                // Brightness is baked into RGB; alpha stays 1.
                var color = new Color(tint.r * brightness, tint.g * brightness, tint.b * brightness, 1f);

                for (int v = 0; v < 4; v++)
                {
                    positions[i * 4 + v] = new Vector3(depth, y, corner);
                    quads[i * 4 + v] = kinds[v];
                    widths[i * 4 + v] = new Vector2(size, twinkle);
                    colors[i * 4 + v] = color;
                    drags[i * 4 + v] = new Vector2(drag, 0f);
                }
                // Two triangles per quad, (0,2,1) and (0,3,2), the same winding as
                // EnvUtil.UnitPlaneXZ.
                tris[i * 6] = i * 4;
                tris[i * 6 + 1] = i * 4 + 2;
                tris[i * 6 + 2] = i * 4 + 1;
                tris[i * 6 + 3] = i * 4;
                tris[i * 6 + 4] = i * 4 + 3;
                tris[i * 6 + 5] = i * 4 + 2;
            }

            var mesh = new Mesh();
            mesh.name = "DepthStars";
            mesh.hideFlags = HideFlags.DontSave;
            mesh.SetVertices(positions);
            mesh.SetUVs(0, quads);
            mesh.SetUVs(1, widths);
            mesh.SetUVs(2, drags);
            mesh.SetColors(colors);
            mesh.SetTriangles(tris, 0);
            // The field wraps at Tile, so the mesh gets huge bounds and is never culled.
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
            return mesh;
        }

        private Mesh BuildRocks(Func<float> R, int seed)
        {
            // Rocks are split evenly over the shapes and rounded up: 55 rocks give rings = 14, so
            // 56 are built, with sway = 5 per shape; 70 give 18 and 6.
            int rings = Mathf.CeilToInt(profile.Rocks / (float)Shapes), sway = Mathf.CeilToInt(rings / 3f);
            Color[] palette = { EnvUtil.Hex(0x9a8e82).linear, EnvUtil.Hex(0x858b94).linear, EnvUtil.Hex(0xa39484).linear, EnvUtil.Hex(0x7a828e).linear };
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var shape = new List<Vector4>();
            var rotation = new List<Vector4>();
            var quad = new List<Vector2>();
            var drag = new List<Vector2>();
            var colors = new List<Color>();
            var tris = new List<int>();
            for (int draw = 0; draw < Shapes; draw++)
            {
                // Each shape has its own seed derived from the profile seed, so the shapes don't
                // depend on the shared stream.
                RockGeometry(seed + draw * 977, out Vector3[] uvs, out Vector3[] normal);
                for (int i = 0; i < rings; i++)
                {
                    float depth = R() * Tile;
                    int band;
                    float banded;
                    // The drag index and banded come from the same draw, as for the stars.
                    band = Band(R(), profile.Drags.Length, out banded);
                    float y = R() * Tile;
                    // About 15 % of rocks are large, 3 to 6; the rest are 0.8 to 2.6.
                    float size = R() < 0.15f ? 3f + R() * 3f : 0.8f + R() * 1.8f;
                    // A random rotation axis with strength 0.05 to 0.3 and a phase, stored per
                    // vertex in UV1 and UV2.
                    var axis = new Vector3(R() - 0.5f, R() - 0.5f, R() - 0.5f).normalized;
                    float strength = 0.05f + R() * 0.25f;
                    float phase = R() * Mathf.PI * 2f;
                    // Tints cycle through the palette by shape and index.
                    Color tint = palette[(draw + i) % palette.Length];
                    // Index of this copy's first vertex, used to offset its triangles.
                    int offset = positions.Count;
                    // Every vertex of the copy repeats the same instance values in UV0 to UV3 and
                    // colour; positions stay in the shape's local space.
                    for (int v = 0; v < uvs.Length; v++)
                    {
                        positions.Add(uvs[v]);
                        normals.Add(normal[v]);
                        shape.Add(new Vector4(depth, banded, y, size));
                        rotation.Add(new Vector4(axis.x, axis.y, axis.z, strength));
                        // The first sway copies of each shape get flag 1 in UV2.y, the rest 0.
                        quad.Add(new Vector2(phase, i < sway ? 1f : 0f));
                        drag.Add(new Vector2(profile.Drags[band], 0f));
                        colors.Add(tint);
                    }
                    // Each triangle's winding is chosen by checking it through the z mirror against its mirrored normal.
                    for (int t = 0; t < uvs.Length; t += 3)
                    {
                        var first = Mirror(uvs[t]);
                        var second = Mirror(uvs[t + 1]);
                        var third = Mirror(uvs[t + 2]);
                        // counter is true when the mirrored triangle, in stored order, faces along
                        // the mirrored normal; then the order is kept, otherwise the last two
                        // indices swap.
                        bool counter = Vector3.Dot(Vector3.Cross(second - first, third - first), Mirror(normal[t])) >= 0f;
                        tris.Add(offset + t);
                        tris.Add(offset + (counter ? t + 1 : t + 2));
                        tris.Add(offset + (counter ? t + 2 : t + 1));
                    }
                }
            }

            var mesh = new Mesh();
            mesh.name = "DepthRocks";
            mesh.hideFlags = HideFlags.DontSave;
            // Each copy adds 240 vertices (20 faces × 4 × 3), so 32-bit indices start once rings
            // reaches 68, that is from 269 rocks.
            mesh.indexFormat = positions.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(positions);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, shape);
            mesh.SetUVs(1, rotation);
            mesh.SetUVs(2, quad);
            mesh.SetUVs(3, drag);
            mesh.SetColors(colors);
            mesh.SetTriangles(tris, 0);
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
            return mesh;
        }

        /// <summary>Reflection in z.</summary>
        private static Vector3 Mirror(Vector3 v) { return new Vector3(v.x, v.y, -v.z); }

        /// <summary>
        /// Builds one rock as an unindexed list of 240 vertices, three per triangle, by scaling the
        /// subdivided icosahedron with noise and three random bumps, then flattening it; normals
        /// are flat per triangle.
        /// </summary>
        private static void RockGeometry(int seed, out Vector3[] positions, out Vector3[] normals)
        {
            Func<double> noise = Rules.Mulberry32(seed);
            var vertices = new Vector3[3];
            for (int v = 0; v < 3; v++)
            {
                // Three random directions, normalized to unit length; surface points near them
                // bulge outwards.
                double a = noise() * 2 - 1, b = noise() * 2 - 1, c = noise() * 2 - 1;
                vertices[v] = new Vector3((float)a, (float)b, (float)c).normalized;
            }
            var unit = Icosahedron();
            // Each corner is repeated in every triangle that shares it, so the factor is cached
            // per rounded position; otherwise each copy would get its own noise and the surface
            // would split apart.
            var cache = new Dictionary<(long, long, long), float>();
            positions = new Vector3[unit.Count];
            for (int i = 0; i < unit.Count; i++)
            {
                var v = unit[i];
                var key = (Key(v.x), Key(v.y), Key(v.z));
                if (!cache.TryGetValue(key, out float factor))
                {
                    // Base factor 0.78 to 1.0, plus up to 0.22 per bump from the squared positive
                    // dot product with its direction.
                    factor = 0.78f + (float)noise() * 0.22f;
                    foreach (var vertex in vertices)
                        factor += 0.22f * Mathf.Pow(Mathf.Max(0f, Vector3.Dot(v, vertex)), 2f);
                    cache[key] = factor;
                }
                v *= factor;
                // Height is scaled by 0.72, flattening the rock.
                positions[i] = new Vector3(v.x, v.y * 0.72f, v.z);
            }

            normals = new Vector3[positions.Length];
            for (int i = 0; i < positions.Length; i += 3)
            {
                var a = positions[i]; var b = positions[i + 1]; var c = positions[i + 2];
                // Flat normal from the triangle's own corners, written to all three vertices.
                var n = Vector3.Cross(c - b, a - b).normalized;
                normals[i] = normals[i + 1] = normals[i + 2] = n;
            }
        }

        /// <summary>
        /// Rounds to four decimals so repeated corners with tiny float differences share a cache
        /// key; for example 0.52573 becomes 5257.
        /// </summary>
        static long Key(float v) { return (long)Math.Round(v * 10000.0, MidpointRounding.AwayFromZero); }

        /// <summary>Unit icosahedron with each face split into four triangles, every vertex pushed onto the unit sphere.</summary>
        private static List<Vector3> Icosahedron()
        {
            // Golden ratio; the twelve points (±1, ±f, 0) and their cyclic permutations are the
            // icosahedron's corners, not yet of unit length.
            double f = (1.0 + Math.Sqrt(5.0)) / 2.0;
            double[] raw = {
                -1, f, 0,  1, f, 0,  -1, -f, 0,  1, -f, 0,
                0, -1, f,  0, 1, f,  0, -1, -f,  0, 1, -f,
                f, 0, -1,  f, 0, 1,  -f, 0, -1,  -f, 0, 1,
            };
            System.Numerics.Vector3 V(int k) { return new System.Numerics.Vector3((float)raw[k * 3], (float)raw[k * 3 + 1], (float)raw[k * 3 + 2]); }
            int[] indices = {
                0,11,5,  0,5,1,  0,1,7,   0,7,10,  0,10,11,
                1,5,9,   5,11,4, 11,10,2, 10,7,6,  7,1,8,
                3,9,4,   3,4,2,  3,2,6,   3,6,8,   3,8,9,
                4,9,5,   2,4,11, 6,2,10,  8,6,7,   9,8,1,
            };
            var buffer = new List<Vector3>();
            for (int t = 0; t < indices.Length; t += 3)
            {
                var a = V(indices[t]); var b = V(indices[t + 1]); var c = V(indices[t + 2]);
                var rows = new System.Numerics.Vector3[3][];
                for (int i = 0; i <= 2; i++)
                {
                    // Row i holds 3 − i points between the edges a–c and b–c; row 2 is the single
                    // apex c.
                    rows[i] = new System.Numerics.Vector3[2 - i + 1];
                    var left = System.Numerics.Vector3.Lerp(a, c, i / 2f);
                    var right = System.Numerics.Vector3.Lerp(b, c, i / 2f);
                    int segments = 2 - i;
                    for (int j = 0; j <= segments; j++)
                        rows[i][j] = j == 0 && i == 2 ? left : System.Numerics.Vector3.Lerp(left, right, j / (float)segments);
                }
                // Row 0 yields three triangles and row 1 one, four per face.
                for (int row = 0; row < 2; row++)
                    for (int col = 0; col < 2 * (2 - row) - 1; col++)
                    {
                        int k = col / 2;
                        // Even columns are the upright triangles, odd ones the inverted triangles
                        // between them.
                        if (col % 2 == 0)
                        {
                            Push(buffer, rows[row][k + 1]);
                            Push(buffer, rows[row + 1][k]);
                            Push(buffer, rows[row][k]);
                        }
                        else
                        {
                            Push(buffer, rows[row][k + 1]);
                            Push(buffer, rows[row + 1][k + 1]);
                            Push(buffer, rows[row + 1][k]);
                        }
                    }
            }
            return buffer;
        }

        private static void Push(List<Vector3> buffer, System.Numerics.Vector3 v)
        {
            // Projects every pushed point onto the unit sphere and converts it to a Unity vector.
            var n = System.Numerics.Vector3.Normalize(v);
            buffer.Add(new Vector3(n.X, n.Y, n.Z));
        }

        public void Dispose()
        {
            // Meshes and materials are separate objects that destroying the GameObjects would not
            // remove; the meshes are read from the MeshFilters first because in edit mode
            // DestroyImmediate removes the components at once.
            EnvUtil.Destroy(starGo.GetComponent<MeshFilter>().sharedMesh);
            EnvUtil.Destroy(rockGo.GetComponent<MeshFilter>().sharedMesh);
            EnvUtil.Destroy(starMaterial);
            EnvUtil.Destroy(rockMaterial);
            EnvUtil.Destroy(starGo);
            EnvUtil.Destroy(rockGo);
        }
    }
}
