using System.Collections.Generic;
using Norrerel.Client.Core;
using Norrerel.Client.Fx;
using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.World
{
    /// <summary>
    /// Builds the gate as a root with one child per kit and material slot. The root's MeshOwner
    /// destroys the generated meshes when the root goes.
    /// </summary>
    public static class GateMachine
    {
        public const string Name       = "Gate Machine";

        private const int Hull  = 0;
        private const int Dark  = 1;
        private const int Glow  = 3;

        private const float Ring     = 39f;      // radius of the gate-ring
        private const float Depth    = 7f;       // radial width of the frame band
        private const float Height   = 3f;       // extrusion
        private const int   Segments = 24;       // one per 15°
        private const int   Pods     = 3;

        public static GameObject Build(EnvironmentLibrary library)
        {
            // Hull and dark materials are required. A missing glow material only drops the glowing
            // children, because Commit skips a null material.
            if (library == null || library.stationHull == null || library.stationDark == null)
                return null;

            GameObject go = new GameObject(Name);
            MeshOwner owner = go.AddComponent<MeshOwner>();

            StationKit rail   = new StationKit();   // golden band on top, the ring's walkable edge
            StationKit frame  = new StationKit();   // meshes in the frame's own colour
            StationKit trim   = new StationKit();   // glowing parts
            StationKit[] throat = new StationKit[Pods];
            StationKit[] lamps  = new StationKit[Pods];
            for (int i = 0; i < Pods; i++) { throat[i] = new StationKit(); lamps[i] = new StationKit(); }

            // One segment's arc is 2π·39/24, about 10.2, so halfChord is about 5.1. A frame strip
            // at 1.8 times that is about 9.2 long, leaving about 1 at each joint where the rib
            // sits.
            float halfChord = Mathf.PI * Ring / Segments;   // half the arc of one 15° span
            // Half the extrusion, which is the top face of a frame strip centred at y 0. This is
            // the same level as Top().
            float height    = Height * 0.5f;

            for (int s = 0; s < Segments; s++)
            {
                // Strips face the middle of their segment, at (s + 0.5) · 15°. Joint parts use the
                // joint itself, at s · 15°.
                Quaternion outward = Quaternion.Euler(0f, (s + 0.5f) * 360f / Segments, 0f);
                Quaternion tangent = Quaternion.Euler(0f, s * 360f / Segments, 0f);

                // r runs along the rotated local x, and z runs along the ring's tangent.
                Vector3 At(float r, float y, float z, Quaternion rot) => rot * new Vector3(r, y, z);

                // ---- the frame: one flat strip per segment ------
                frame.Box(Dark, Matrix4x4.TRS(At(Ring, 0f, 0f, outward), outward,
                    new Vector3(Depth, Height, halfChord * 1.8f)));

                // ---- the walkable edge: narrower than the strip, so the outer face higher up is open
                rail.Box(0, Matrix4x4.TRS(At(Ring + 0.4f, height + 0.18f, 0, outward), outward,
                    new Vector3(Depth * 0.72f, 0.36f, halfChord * 1.56f)));
                rail.Box(0, Matrix4x4.TRS(At(Ring + 1.4f, height + 0.5f, 0, outward), outward,
                    new Vector3(Depth * 0.22f, 0.3f, halfChord * 1.0f)));

                // a rib at every segment joint
                frame.Box(Dark, Matrix4x4.TRS(At(Ring, 0.15f, 0, tangent), tangent,
                    new Vector3(Depth + 0.8f, 3.5f, halfChord * 0.28f)));

                // ---- the inner face: a wall, a light at each joint and a glowing strip along its top
                frame.Box(Dark, Matrix4x4.TRS(At(Ring - Depth * 0.5f - 0.4f, -0.2f, 0, outward), outward,
                    new Vector3(0.8f, 2.1f, halfChord * 1.6f)));
                trim.Box(Glow, Matrix4x4.TRS(At(Ring - Depth * 0.5f - 0.9f, 0.1f, 0, tangent), tangent,
                    new Vector3(1.2f, 0.5f, 0.5f)));
                trim.Box(Glow, Matrix4x4.TRS(At(Ring - Depth * 0.5f + 0.25f, height + 0.05f, 0, outward), outward,
                    new Vector3(0.22f, 0.08f, halfChord * 1.52f)));
                frame.Box(Dark, Matrix4x4.TRS(At(Ring + Depth * 0.5f + 0.35f, -0.4f, 0, outward), outward,
                    new Vector3(0.7f, 0.7f, halfChord * 1.92f)));

                // ---- a pair of inlays on the band of every second segment ----------------
                if (s % 2 == 0)
                    for (int side = -1; side <= 1; side += 2)
                        frame.Box(Dark, Matrix4x4.TRS(At(Ring - 1.2f, height + 0.28f, side * halfChord * 0.48f, outward), outward,
                            new Vector3(1.6f, 0.16f, 0.9f)));
            }

            trim.Torus(Glow, new Vector3(0, -0.6f, 0), Ring - Depth * 0.5f - 0.85f, 0.18f, 144, 4, 0.6f);  // base seam

            // ---- three pods ------------------------
            for (int p = 0; p < Pods; p++)
            {
                // Pods start at -90° and step by 120°. For pod 0, cos is 0 and sin is -1, so dir
                // is (0, 0, -1).
                float angle = -Mathf.PI * 0.5f + p * Mathf.PI * 2f / Pods;
                Vector3 dir = new Vector3(-Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                // Pod builds along local +x, and this rotation turns +x onto the pod's direction.
                Quaternion rot = Quaternion.FromToRotation(Vector3.right, dir);
                Pod(rail, frame, throat[p], lamps[p], rot);
            }

            // ---- three bridges, each between two pods
            for (int p = 0; p < Pods; p++)
            {
                // Each bridge is half a step, 60°, past its pod, so it sits midway between two
                // pods.
                float angle = -Mathf.PI * 0.5f + (p + 0.5f) * Mathf.PI * 2f / Pods;
                Vector3 dir = new Vector3(-Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                Quaternion rot = Quaternion.FromToRotation(Vector3.right, dir);

                // Bridge parts reach from about 42 to 51, outside the frame band of 35.5 to 42.5.
                frame.Box(Dark, Matrix4x4.TRS(rot * new Vector3(45.5f, -0.6f, 0), rot,
                    new Vector3(7f, 1.6f, 2.2f)));                                           // haunch and lip
                rail.Box(0, Matrix4x4.TRS(rot * new Vector3(49.5f, -0.4f, 0), rot,
                    new Vector3(3f, 2.6f, 3.4f)));                                           // the step
                frame.Box(Glow, Matrix4x4.TRS(rot * new Vector3(49.5f, 1.05f, 0), rot,
                    new Vector3(0.7f, 0.3f, 0.7f)));                                         // and its light
                for (int side = -1; side <= 1; side += 2)
                    frame.Beam(Dark,
                        rot * new Vector3(42.6f, -1.2f, side * 2.6f),
                        rot * new Vector3(48.6f, -1.2f, side * 0.9f), 0.35f);                // braces to the rail
            }

            // Each Commit pulls one slot out of a kit. The frame kit is committed three times, so
            // its Dark, slot 0 and Glow boxes each become a separate child with its own material
            // and shadow setting.
            Commit(owner, go.transform, "Rail",        rail,  Hull, library.stationHull,  true);
            Commit(owner, go.transform, "Frame",       frame, Dark, library.stationDark,  true);
            Commit(owner, go.transform, "Frame Hull",  frame, Hull, library.stationHull,  true);
            Commit(owner, go.transform, "Frame Glow",  frame, Glow, library.stationGlow,  false);
            Commit(owner, go.transform, "Trim",        trim,  Glow, library.stationGlow,  false);
            for (int p = 0; p < Pods; p++)
            {
                // Throat and lamps are kept per pod, so each pod's glow is a separately named
                // child.
                Commit(owner, go.transform, "Throat_" + p, throat[p], Glow, library.stationGlow, false);
                Commit(owner, go.transform, "Lamp_"   + p, lamps[p],  Glow, library.stationGlow,  false);
            }

            return go;
        }

        /// <summary>A disc, round below three sides and otherwise a polygon with that many sides: a
        /// bevelled body, a lip of glowing plates round its rim and carriers under its edge.</summary>
        public static GameObject BuildPlatform(EnvironmentLibrary library, int sides, float plate)
        {
            if (library == null || library.stationHull == null || library.stationDark == null)
                return null;

            GameObject go = new GameObject("Star Platform");
            MeshOwner owner = go.AddComponent<MeshOwner>();

            StationKit frame = new StationKit();
            StationKit trim  = new StationKit();
            // Fewer than three sides means a round disc, with 36 outline corners and 72 faces for
            // the frustums.
            bool round = sides < 3;
            int n      = round ? 36 : sides;
            float step = Mathf.PI * 2f / n;

            // a corner of the outline at radius r
            Vector3 Corner(int k, float r) {
                // On polygons the outline is turned half a step, so an edge rather than a corner
                // is centred on +z.
                float a = (round ? 0f : step * 0.5f) + k * step;
                return new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * r;
            }

            // the top just outside the edge, and the body out past the rim
            float rim   = plate * 1.01f;     // the top's edge: a sliver past the screen, so the geometry
            float outer = plate * 1.08f;     // is hidden behind it as well as beneath it
            float body  = plate * 1.17f;
            float yaw = round ? 0f : (step * 0.5f - Mathf.PI * 0.5f) * Mathf.Rad2Deg;

            Quaternion spin = Quaternion.Euler(0f, yaw, 0f);
            int faces = round ? 72 : n;

            // the disc: a cap, the tapering body under it and a glow at its foot
            frame.Frustum(Dark, Matrix4x4.TRS(new Vector3(0, -0.9f, 0), spin, Vector3.one),
                rim * 1.04f, rim * 1.04f, faces, 0);
            frame.Frustum(Dark, Matrix4x4.TRS(new Vector3(0, -5.0f, 0), spin, new Vector3(1, 7.2f, 1)),
                plate * 0.55f, rim * 1.02f, faces, -1);
            trim.Frustum(Glow, Matrix4x4.TRS(new Vector3(0, -8.7f, 0), spin, new Vector3(1, 0.3f, 1)),
                plate * 0.5f, plate * 0.5f, faces, -1);

            // round the rim: a side, a lip and a light on every face
            for (int k = 0; k < n; k++)
            {
                // Corners lie on the unit circle, and mid.magnitude is cos(step / 2). A hexagon
                // gives 0.866 and a unit chord of 1, which outer then scales into edgeLength.
                Vector3 o = Corner(k, 1f), no = Corner(k + 1, 1f);
                Vector3 mid = (o + no) * 0.5f;
                Vector3 outward = mid.normalized;
                Vector3 along = (no - o).normalized;
                float edgeLength = Vector3.Distance(o, no) * outer;
                Quaternion face = Quaternion.LookRotation(along, Vector3.up);
                Vector3 edgeCentre = outward * (outer * mid.magnitude);

                // On round discs each side is 1.02 of its edge, so neighbours overlap; on polygons
                // it is 0.84 of its edge.
                frame.Box(Dark, 0, Matrix4x4.TRS(edgeCentre + Vector3.up * 0.6f, face,
                    new Vector3(plate * 0.12f, 2.6f, edgeLength * (round ? 1.02f : 0.84f))));       // the side
                frame.Box(0, Matrix4x4.TRS(edgeCentre + outward * 0.5f + Vector3.up * 2.05f, face,
                    new Vector3(plate * 0.06f, 0.3f, edgeLength * (round ? 0.8f : 0.6f))));         // the lip
                trim.Box(Glow, Matrix4x4.TRS(outward * (rim * mid.magnitude + 0.25f) + Vector3.up * 1.95f,
                    face, new Vector3(0.25f, 0.1f, edgeLength * (round ? 0.9f : 0.74f))));          // its light

                // a carrier at every corner, or at every third on a round disc: a block with its cap,
                // lamp and lip, and a chord down to a foot
                if (!round || k % 3 == 0)
                {
                    Vector3 cap = Corner(k, outer);
                    Quaternion f = Quaternion.LookRotation(cap.normalized, Vector3.up);
                    frame.Box(0, 1, Matrix4x4.TRS(cap + Vector3.up * 0.8f, f, new Vector3(5.2f, 3.4f, 5.2f)));
                    frame.Box(Dark, Matrix4x4.TRS(cap + Vector3.up * 2.65f, f, new Vector3(3.4f, 0.4f, 3.4f)));
                    frame.Frustum(Dark, Matrix4x4.TRS(cap + Vector3.up * 2.9f, f, new Vector3(1, 0.6f, 1)), 0.9f, 0.6f, 12, -1);
                    trim.Box(Glow, Matrix4x4.TRS(cap + Vector3.up * 3.3f, f, new Vector3(0.8f, 0.35f, 0.8f)));
                    trim.Box(Glow, Matrix4x4.TRS(cap - cap.normalized * 2.62f + Vector3.up * 0.8f, f,
                        new Vector3(2.4f, 0.4f, 0.12f)));                                            // the lip

                    // The foot sits further out than the cap (1.17 against 1.08 of plate) and 3.2
                    // lower, so the chord slopes outward and down.
                    Vector3 foot = Corner(k, body) + Vector3.up * -3.2f;
                    frame.Beam(Dark, cap + Vector3.up * -0.4f, foot, 1.1f);                          // its chord
                    frame.Box(0, Matrix4x4.TRS(foot, f, new Vector3(2.2f, 1.2f, 2.2f)));
                    trim.Box(Glow, Matrix4x4.TRS(foot + Vector3.up * 0.65f, f, new Vector3(0.6f, 0.15f, 0.6f)));
                }
            }

            // As in Build, one kit committed under two slots gives two children with different
            // materials.
            Commit(owner, go.transform, "Frame", frame, Dark, library.stationDark, true);
            Commit(owner, go.transform, "Plates", frame, Hull, library.stationHull, true);
            Commit(owner, go.transform, "Trim",  trim,  Glow, library.stationGlow, false);
            return go;
        }

        // ==== PODS =============================================================================

        // One pod: a hull block with its rail, a ridge with fins, a glowing throat and its lamps.
        private static void Pod(StationKit rail, StationKit frame, StationKit throat, StationKit lamps,
                                Quaternion rot)
        {
            // r is radial from the gate's centre, y is height, and t runs across the pod.
            Vector3 P(float r, float y, float t) { return rot * new Vector3(r, y, t); }

            // ---- the hull: the block, the rail on top of it and the finned ridge along its middle
            frame.Box(Dark, Matrix4x4.TRS(P(40.5f, 0.2f, 0f), rot, new Vector3(12f, 4.6f, 11f)));
            // Top() + 1 = 2.5 is the block's top face (0.2 + 4.6 / 2), so this rail is centred on
            // it.
            rail.Box(0, Matrix4x4.TRS(P(40.5f, Top() + 1.0f, 0f), rot, new Vector3(10.4f, 0.4f, 9.4f)));
            rail.Box(0, Matrix4x4.TRS(P(43.6f, Top() + 1.4f, 0f), rot, new Vector3(3.2f, 0.4f, 6f)));   // outer edge + shoulder
            // The 90° turn about z lays the local y axis, which carries the scale of 9, along the
            // radial line.
            frame.Frustum(Dark, Matrix4x4.TRS(P(40.2f, Top() + 1.75f, 0f),
                rot * Quaternion.Euler(0, 0, 90), new Vector3(1f, 9f, 1f)), 1.5f, 1.5f, 20, -1);          // the ridge
            // Five fins from 36.8 to 43.6, spaced 1.7 apart.
            for (int i = 0; i < 5; i++)
                frame.Frustum(0, Matrix4x4.TRS(P(36.8f + i * 1.7f, Top() + 1.75f, 0f),
                    rot * Quaternion.Euler(0, 0, 90), new Vector3(1f, 0.55f, 1f)), 2.05f, 2.05f, 20, -1); // fins on it

            // ---- the throat: a lit opening in the front and the ridge's glow, then the lamps
            throat.Box(Glow, Matrix4x4.TRS(P(34.1f, 0.1f, 0f), rot, new Vector3(0.5f, 3.6f, 8f)));
            throat.Box(Glow, Matrix4x4.TRS(P(35.4f, 0.1f, 0f), rot, new Vector3(2.2f, 2.6f, 6.4f)));
            throat.Frustum(Glow, Matrix4x4.TRS(P(35.6f, Top() + 1.75f, 0f),
                rot * Quaternion.Euler(0, 0, 90), new Vector3(1f, 0.3f, 1f)), 1.6f, 1.6f, 20, -1);
            // The first offset is radial, not a height. This puts lamps at radii 36.7 and 44.3, at
            // ±4.2 across.
            foreach (float y in new[] { -3.8f, 3.8f })
                foreach (float t in new[] { -4.2f, 4.2f })
                    lamps.Box(Glow, Matrix4x4.TRS(P(40.5f + y, Top() + 1.3f, t), rot, new Vector3(0.6f, 0.25f, 0.6f)));
            foreach (float t in new[] { -5.55f, 5.55f })
                lamps.Box(Glow, Matrix4x4.TRS(P(40.5f, 0.2f, t), rot, new Vector3(9f, 0.3f, 0.12f)));  // the fret front and back
        }

        /// <summary>
        /// 1.5, which is the same level as height in Build.
        /// </summary>
        private static float Top() { return Height * 0.5f; }   // the deck, level with the ring's rail

        // ==== MESHES ===========================================================================

        private static void Commit(MeshOwner owner, Transform parent, string name, StationKit kit,
            int slot, Material material, bool solid)
        {
            // A null mesh leaves no child, and a mesh joins the owner only when a child will use
            // it.
            Mesh mesh = kit.Build(slot, "Gate " + name);
            if (mesh == null || material == null) return;
            owner.Meshes.Add(mesh);

            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = child.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            // Only solid parts cast and receive shadows; glow parts do neither.
            renderer.shadowCastingMode = solid ? ShadowCastingMode.On : ShadowCastingMode.Off;
            renderer.receiveShadows = solid;
        }

        private sealed class MeshOwner : MonoBehaviour
        {
            public readonly List<Mesh> Meshes = new List<Mesh>();
            /// <summary>
            /// Runs when the gate root is destroyed. Meshes already destroyed elsewhere compare as
            /// null and are skipped.
            /// </summary>
            private void OnDestroy() { foreach (Mesh mesh in Meshes) if (mesh != null) Destroy(mesh); Meshes.Clear(); }
        }
    }

    /// <summary>The band outside the playable field, with the zone's title stamped round the field's
    /// edge.</summary>
    public sealed class MagicZone : System.IDisposable
    {
        public const float Height = -9f;
        public const float Inset  = 3.5f;
        public const float Reach  = 1600f;
        private const float LabelSize    = 18f;
        private const float LabelSpacing = 0.32f;
        private const float LabelOut     = 62f;
        private const float LabelEvery   = 720f;
        private const int   GlyphSize    = 48;

        public static string Title { get { return Loc.T("world.magicZone", "BÜYÜLÜ ALAN"); } }

        private static readonly Color LabelColour = new Color(0.95f, 0.55f, 0.32f);

        private readonly GameObject go, labelGo;
        private readonly Material material, labelMaterial;
        private readonly Mesh mesh, labelMesh;

        private float halfX = WorldSpace.SectorHalfSize;
        private float halfZ = WorldSpace.SectorHalfSize;

        public MagicZone(Transform parent, Shader shader, Shader labelShader)
        {
            go = EnvUtil.Child(parent, "MagicZone");
            go.transform.position = new Vector3(0f, Height, 0f);
            material = EnvUtil.NewMaterial(shader, "MagicZone");
            mesh = new Mesh { name = "MagicZone", hideFlags = HideFlags.DontSave };
            EnvUtil.AddRenderer(go, mesh, material);

            labelGo = EnvUtil.Child(parent, "MagicZoneLabels");
            // 0.05 above the band, so the text is not drawn in the band's plane.
            labelGo.transform.position = new Vector3(0f, Height + 0.05f, 0f);
            labelMaterial = EnvUtil.NewMaterial(labelShader, "MagicZoneLabel");
            labelMesh = new Mesh { name = "MagicZoneLabels", hideFlags = HideFlags.DontSave };
            EnvUtil.AddRenderer(labelGo, labelMesh, labelMaterial);
            // This is a static event, so Dispose has to unsubscribe. Otherwise the font keeps this
            // object alive and calls back into it after its meshes are destroyed.
            Font.textureRebuilt += OnFontRebuilt;

            SetBounds(halfX, halfZ);
        }

        /// <summary>Half-extents of the playable field, for when the maps grow or resize.</summary>
        public void SetBounds(float hx, float hz)
        {
            halfX = hx;
            halfZ = hz;
            // xy are the outer edge including the inset, and zw are the field itself.
            material.SetVector("_Bounds", new Vector4(hx + Inset, hz + Inset, hx, hz));
            // The corner radius is at most 60 and never more than the shorter half extent. For
            // example, 40 by 500 gives 40.
            float rad = Mathf.Min(60f, Mathf.Min(hx, hz));
            material.SetFloat("_Radius", rad);

            float cx = hx + Inset, cz = hz + Inset;
            float fx = cx + Reach, fz = cz + Reach;
            // 8 quads of 4 vertices each.
            var v = new List<Vector3>(32);
            void Quad(float x0, float z0, float x1, float z1)
            {
                v.Add(new Vector3(x0, 0, z0)); v.Add(new Vector3(x1, 0, z0));
                v.Add(new Vector3(x1, 0, z1)); v.Add(new Vector3(x0, 0, z1));
            }
            // four strips out to the far edge, then the four corners of the field
            Quad(-fx, cz, fx, fz); Quad(-fx, -fz, fx, -cz);
            Quad(-fx, -cz, -cx, cz); Quad(cx, -cz, fx, cz);
            Quad(hx - rad, hz - rad, cx, cz);   Quad(-cx, hz - rad, -(hx - rad), cz);
            Quad(-cx, -cz, -(hx - rad), -(hz - rad)); Quad(hx - rad, -cz, cx, -(hz - rad));

            int n = v.Count / 4;
            var t = new int[n * 6];
            // Two triangles per quad, both sharing its first vertex. 8 quads give 48 indices.
            for (int i = 0; i < n; i++) { int b = i * 4; t[i * 6] = b; t[i * 6 + 1] = b + 2; t[i * 6 + 2] = b + 1;
                                          t[i * 6 + 3] = b; t[i * 6 + 4] = b + 3; t[i * 6 + 5] = b + 2; }
            mesh.Clear(); mesh.SetVertices(v); mesh.SetTriangles(t, 0); mesh.RecalculateBounds();
            // Labels are placed from halfX and halfZ, so a resize has to rebuild them.
            BuildLabels();
        }

        // The atlas is rebuilt whenever it gains a glyph it has not seen, which empties it
        // first — so the labels have to be rebuilt against the new texture.
        private void OnFontRebuilt(Font f)
        {
            if (f == WorldText.Font) BuildLabels();
        }

        private void BuildLabels()
        {
            // The font WorldText uses, at a fixed grid size and in bold.
            Font font = WorldText.Font;
            // The request may rebuild the atlas, so its texture is fetched only afterwards.
            // GetCharacterInfo finds only glyphs already in the atlas.
            font.RequestCharactersInTexture(Title, GlyphSize, FontStyle.Bold);
            labelMaterial.SetTexture("_MainTex", font.material.mainTexture);

            var verts  = new List<Vector3>();
            var uvs    = new List<Vector2>();
            var colours = new List<Color>();
            var tris   = new List<int>();
            // 18 / 48 = 0.375 world units per glyph pixel.
            float scale = LabelSize / GlyphSize;
            float width = 0f;
            foreach (char c in Title)
                if (font.GetCharacterInfo(c, out CharacterInfo ch, GlyphSize, FontStyle.Bold))
                    width += ch.advance * scale + LabelSpacing * LabelSize;
            // Spacing goes only between glyphs, so the last glyph's spacing is taken off.
            width -= LabelSpacing * LabelSize;
            // Shifts the glyphs down by 6.48, bringing the text line near the label's centre.
            float yMid = LabelSize * 0.36f;

            int n = 0;
            void Label(Vector3 centre, Vector3 right, Vector3 up)
            {
                // Alpha differs per label, stepping by 0.37 and wrapping at 1: 0, 0.37, 0.74, 0.11
                // and so on. n restarts at 0 on every rebuild.
                Color c = new Color(LabelColour.r, LabelColour.g, LabelColour.b, (n++ * 0.37f) % 1f);
                float x = -width * 0.5f;
                foreach (char ch in Title)
                    if (font.GetCharacterInfo(ch, out CharacterInfo info, GlyphSize, FontStyle.Bold))
                    {
                        float x0 = x + info.minX * scale, x1 = x + info.maxX * scale;
                        float y0 = info.minY * scale - yMid, y1 = info.maxY * scale - yMid;
                        int i = verts.Count;
                        verts.Add(centre + right * x0 + up * y0);
                        verts.Add(centre + right * x1 + up * y0);
                        verts.Add(centre + right * x1 + up * y1);
                        verts.Add(centre + right * x0 + up * y1);
                        uvs.Add(info.uvBottomLeft);  uvs.Add(info.uvBottomRight);
                        uvs.Add(info.uvTopRight);    uvs.Add(info.uvTopLeft);
                        for (int k = 0; k < 4; k++) colours.Add(c);
                        tris.Add(i); tris.Add(i + 2); tris.Add(i + 1);
                        tris.Add(i); tris.Add(i + 3); tris.Add(i + 2);
                        x += info.advance * scale + LabelSpacing * LabelSize;
                    }
            }

            // one per 720 along each side of the field, set out past its edge
            int ax = Mathf.Max(1, Mathf.RoundToInt(halfX * 2f / LabelEvery));
            for (int i = 0; i < ax; i++)
            {
                float x = -halfX + (i + 0.5f) * halfX * 2f / ax;
                Label(new Vector3(x, 0, halfZ + LabelOut), Vector3.right, Vector3.forward);
                Label(new Vector3(x, 0, -halfZ - LabelOut), Vector3.right, Vector3.forward);
            }
            int ay = Mathf.Max(1, Mathf.RoundToInt(halfZ * 2f / LabelEvery));
            for (int i = 0; i < ay; i++)
            {
                float z = -halfZ + (i + 0.5f) * halfZ * 2f / ay;
                // On both of these sides, up points away from the field, so the tops of the
                // letters face outward.
                Label(new Vector3(-halfX - LabelOut, 0, z), Vector3.forward, Vector3.left);
                Label(new Vector3(halfX + LabelOut, 0, z), Vector3.back, Vector3.right);
            }

            labelMesh.Clear();
            labelMesh.SetVertices(verts);
            labelMesh.SetUVs(0, uvs);
            labelMesh.SetColors(colours);
            labelMesh.SetTriangles(tris, 0);
            labelMesh.RecalculateBounds();
        }

        public void Dispose()
        {
            // Unsubscribe first, so no rebuild runs while the meshes are being destroyed.
            Font.textureRebuilt -= OnFontRebuilt;
            EnvUtil.Destroy(mesh); EnvUtil.Destroy(labelMesh);
            EnvUtil.Destroy(material); EnvUtil.Destroy(labelMaterial);
            EnvUtil.Destroy(go); EnvUtil.Destroy(labelGo);
        }
    }

    /// <summary>Derives the scene's colours from the tones of a backdrop image.</summary>
    public static class PictureHarmony
    {
        public const float StarTintMix = 0.35f;
        public const float RockTintMix = 0.55f;
        public const float StarGainEmpty = 1f;
        public const float StarGainBusy  = 0.45f;
        public const float BusyFull = 0.12f;
        public const float EdgeFade = 0.07f;
        public const float WallMix  = 0.75f;

        public struct Look
        {
            public Color Deep, Cool, Warm, Wall, StarTint, RockTint, EdgeTone;
            public float StarGain;
        }

        /// <summary>Hue only, full brightness.</summary>
        public static Color Hue(Color c)
        {
            float peak = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
            // Divides by the largest channel, so (0.2, 0.4, 0.1) becomes (0.5, 1, 0.25). Black has
            // no hue and gives white.
            return peak > 0.0001f ? new Color(c.r / peak, c.g / peak, c.b / peak, 1f) : Color.white;
        }

        public static Look From(EnvironmentLibrary.BackdropEntry tones, Color oldWall)
        {
            Color hue = Hue(tones.accentColour);
            // busy counts as full at 0.12. A value of 0.06 gives 0.5 and a StarGain of 0.725;
            // busier images dim the stars down to 0.45.
            float busy = Mathf.Clamp01(tones.busy / BusyFull);
            // Wall keeps a quarter of the old wall and takes three quarters of the hue lightened
            // 20% toward white. RockTint uses the mean colour's hue, not the accent's.
            return new Look
            {
                Deep  = tones.darkColour,
                Cool  = tones.meanColour,
                // the accent is the loudest colour in the image, not its average; drawing the warm
                // tone from the mean alone washes it out to grey
                Warm  = Color.Lerp(tones.meanColour, tones.accentColour, 0.6f),
                Wall  = Color.Lerp(oldWall, Color.Lerp(hue, Color.white, 0.2f), WallMix),
                StarTint = Color.Lerp(Color.white, hue, StarTintMix),
                RockTint = Hue(tones.meanColour),
                StarGain = Mathf.Lerp(StarGainEmpty, StarGainBusy, busy),
                // the deep tone of the image
                EdgeTone = tones.darkColour,
            };
        }
    }
}
