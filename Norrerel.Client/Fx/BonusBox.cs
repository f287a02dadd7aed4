using System.Collections.Generic;
using UnityEngine;
using Norrerel.Shared;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// The bonus box, built from scaled cubes. `Kristal` is the default design: a dark glass cube
    /// with glowing cyan edges and inset aqua windows, under a soft glow that pulses as it floats.
    /// </summary>
    public sealed class BonusBox
    {
        /// <summary>
        /// Any BonusBoxDesign value the switch below does not name is also built as Kristal.
        /// </summary>
        public const BonusBoxDesign Design = BonusBoxDesign.Kristal;

        public const float Size = 5.5f;
        /// <summary>
        /// The body's centre rests at 4.95 = 0.9 × Size. The bob's ±0.5 gives a range of 4.45 to
        /// 5.45, so the cube's underside (centre − 2.75) never drops below 1.7.
        /// </summary>
        public const float Lift = 4.95f;

        public readonly GameObject Root;
        public readonly Transform Body;
        readonly FxSprite halo;
        /// <summary>
        /// The static fields are built once and then shared by every box.
        /// </summary>
        static Material haloMaterial;
        static Mesh cube;
        static Mesh edges;
        static Material edgeMaterial;

        public BonusBox(Transform parent, BonusBoxDesign design = BonusBoxDesign.Kristal)
        {
            Root = new GameObject("Bonus Box");
            Root.transform.SetParent(parent, false);
            Body = new GameObject("Body").transform;
            Body.SetParent(Root.transform, false);
            // Animate overwrites this every frame, using Lift as the rest height.
            Body.localPosition = new Vector3(0, Lift, 0);

            float size = Size;

            switch (design)
            {
                case BonusBoxDesign.Klasik: Klasik(size); break;
                case BonusBoxDesign.Sandik: Sandik(size); break;
                default: Kristal(size); break;
            }

            // A single halo material is shared by all boxes. It is made on first construction.
            if (haloMaterial == null)
            {
                haloMaterial = FxMaterials.Sprite(
                    FxTextures.Glow,
                    FxBlend.Additive, 0,
                    true, true, false, false, 0.9f);
            }

            // The halo hangs on Root, not Body, so it neither bobs nor spins. For example, 5.5 ×
            // 3.2 = 17.6 wide, centred at 3.3 up.
            halo = new FxSprite("Glow", Root.transform, haloMaterial);
            halo.SetColour(FxColor.Linear(design == BonusBoxDesign.Kristal ? "#5ff3ff" : "#ffcf6a"), 0.45f);
            halo.SetScale(size * 3.2f);
            halo.Transform.localPosition = new Vector3(0, size * 0.6f, 0);
        }

        // phase decorrelates a field of boxes; bob, spin and pulse run at 1.8/0.6/2.4 rad/s
        public void Animate(float elapsed, float phase)
        {
            Body.localPosition = new Vector3(0, Lift + Mathf.Sin(elapsed * 1.8f + phase) * 0.5f, 0);
            // Euler takes degrees, so the radians are converted first. For example, 0.6 rad/s ≈
            // 34°/s. The sign is flipped to go with the mirrored z in Box.
            Body.localRotation = Quaternion.Euler(0, -(elapsed * 0.6f + phase) * Mathf.Rad2Deg, 0);

            // pulse runs from 0 to 1, so opacity runs from 0.3 to 0.55.
            float pulse = 0.5f + 0.5f * Mathf.Sin(elapsed * 2.4f + phase);
            halo.Opacity = 0.3f + pulse * 0.25f;
        }

        /// <summary>
        /// The cache is keyed by every parameter, e.g. "#24384f0.25|0.7|0.3". Boxes share it, and
        /// the shown code never empties it.
        /// </summary>
        static readonly Dictionary<string, Material> solids = new Dictionary<string, Material>();

        static Material Solid(string hex, float emissive, float metalness = 0.35f, float roughness = 0.5f)
        {
            string key = hex + emissive + "|" + metalness + "|" + roughness;

            // The null test is Unity's destroyed-object check, so a material destroyed elsewhere
            // gets rebuilt instead of returned.
            if (solids.TryGetValue(key, out Material cached) && cached != null)
            {
                return cached;
            }

            // DontSave keeps the material out of saved scenes and out of unused-asset unloading.
            // Only an explicit destroy frees it.
            var material = new Material(FxGlobals.HullLitShader)
            {
                name = "Bonus " + hex,
                hideFlags = HideFlags.DontSave
            };

            Color color = FxColor.Linear(hex);

            material.SetVector(GltfMaterials.BaseColorId, color);
            material.SetVector(GltfMaterials.EmissionId, new Vector4(
                color.r * emissive, color.g * emissive, color.b * emissive, 1f));
            material.SetFloat("_Metallic", metalness);
            material.SetFloat("_Roughness", roughness);

            solids[key] = material;

            return material;
        }

        /// <summary>
        /// w, h and d scale a unit cube, and x, y and z place its centre. Every piece goes under
        /// Body, so it bobs and spins with the box.
        /// </summary>
        Transform Box(float w, float h, float d, Material m, float x = 0, float y = 0, float z = 0)
        {
            var piece = new GameObject("Box");
            piece.transform.SetParent(Body, false);
            // z is negated, so +z in the layouts below lands on Unity's −z side.
            piece.transform.localPosition = new Vector3(x, y, -z);
            piece.transform.localScale = new Vector3(w, h, d);

            piece.AddComponent<MeshFilter>().sharedMesh = Cube;
            piece.AddComponent<MeshRenderer>().sharedMaterial = m;

            return piece.transform;
        }

        static Mesh Cube
        {
            get
            {
                if (cube != null)
                {
                    return cube;
                }

                // A throwaway primitive is made only to copy its mesh. The copy outlives it.
                var primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cube = Object.Instantiate(primitive.GetComponent<MeshFilter>().sharedMesh);
                cube.hideFlags = HideFlags.DontSave;

                FxGlobals.Kill(primitive);

                return cube;
            }
        }

        // Klasik: a gold crate with dark bands down its corners and round its edges, and a pale
        // gold cap on top.
        void Klasik(float s)
        {
            Box(s, s, s, Solid("#c99a3c", 0.35f, 0.35f, 0.5f));

            var gold = Solid("#6b4a1a", 0.15f, 0.35f, 0.5f);
            // For example, 5.5 × 0.14 = 0.77. Bands sit centred on the cube's edges, half outside.
            float b = s * 0.14f;

            // vertical corner bands
            foreach (int sx in new[] { -1, 1 })
            {
                foreach (int sz in new[] { -1, 1 })
                {
                    // The bands are 2% longer than the cube, so their ends cover the corners.
                    Box(b, s * 1.02f, b, gold, sx * s / 2f, 0, sz * s / 2f);
                }
            }

            // horizontal bands around top and bottom edges
            foreach (int sy in new[] { -1, 1 })
            {
                foreach (int sz in new[] { -1, 1 })
                {
                    Box(s * 1.02f, b, b, gold, 0, sy * s / 2f, sz * s / 2f);
                }

                foreach (int sx in new[] { -1, 1 })
                {
                    Box(b, b, s * 1.02f, gold, sx * s / 2f, sy * s / 2f, 0);
                }
            }

            // a gold cap
            Box(s * 0.7f, s * 0.04f, s * 0.7f, Solid("#f3d27a", 0.6f, 0.35f, 0.5f), 0, s / 2f + 0.02f);
        }

        // Kristal: a dark glass cube with thin glowing cyan bars along all twelve edges and inset
        // windows on its faces.
        void Kristal(float s)
        {
            Box(s, s, s, Solid("#24384f", 0.25f, 0.7f, 0.3f));

            if (edgeMaterial == null)
            {
                edgeMaterial = EdgeMaterial();
            }

            var m = edgeMaterial;

            // Each bar is 1% longer than the cube and centred 0.0275 outside its faces, so it
            // straddles the edge.
            float side = s * 1.01f;
            float w = 0.06f;

            // the twelve edges
            foreach (int sx in new[] { -1, 1 })
            {
                foreach (int sz in new[] { -1, 1 })
                {
                    // The two loop signs stand for different axes in each call. That gives 4
                    // vertical bars, 4 along x and 4 along z, each edge once.
                    Box(w, side, w, m, sx * side / 2f, 0, sz * side / 2f);
                    Box(side, w, w, m, 0, sx * side / 2f, sz * side / 2f);
                    Box(w, w, side, m, sx * side / 2f, sz * side / 2f, 0);
                }
            }

            KristalWindows(s);
        }

        static Material EdgeMaterial()
        {
            // One/Zero blending overwrites the target, so the bars draw opaque despite
            // FxBlend.Alpha. The Geometry queue sorts them with the solid pieces.
            var m = FxMaterials.Sprite(null, FxBlend.Alpha, 0, false, true, false, false, 0.9f);
            m.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(FxColor.Linear("#5ff3ff"), 1f));
            m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
            m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.Zero);
            m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One);
            return m;
        }

        // five glowing panes, half the cube's width, set just outside the front, back, both sides
        // and the top
        void KristalWindows(float s)
        {
            var glass = Solid("#3fd8ff", 0.8f, 0.35f, 0.5f);
            float inset = s * 0.5f;
            // The panes are centred s/2 + 0.02 out, so 0.045 of their 0.05 thickness stands proud
            // of the face.
            float shell = 0.05f;

            // front and back
            Box(inset, inset, shell, glass, 0, 0, s / 2f + 0.02f);
            Box(inset, inset, shell, glass, 0, 0, -(s / 2f + 0.02f));

            // the sides and the top
            Box(shell, inset, inset, glass, s / 2f + 0.02f, 0, 0);
            Box(shell, inset, inset, glass, -(s / 2f + 0.02f), 0, 0);
            Box(inset, shell, inset, glass, 0, s / 2f + 0.02f, 0);
        }

        // Sandik: a wooden chest with a gold lid, a red strap over it and a gold clasp on the front.
        void Sandik(float s)
        {
            // For example, 5.5 × 0.62 = 3.41. The chest spans ±1.705.
            float body = s * 0.62f;

            // the chest proper
            Box(s * 1.15f, body, s * 0.8f, Solid("#7a4a22", 0.25f, 0.35f, 0.5f));

            // the lid on top
            Box(s * 1.15f, s * 0.4f, s * 0.8f, Solid("#e0a93a", 0.45f, 0.7f, 0.3f), 0, body / 2f + s * 0.2f);

            // the red strap and the clasp
            var red = Solid("#c2262e", 0.35f, 0.35f, 0.5f);
            // The strap is 0.84·s deep against the chest's 0.8·s, so it shows on the front and
            // back.
            Box(s * 0.16f, body + s * 0.42f, s * 0.84f, red, 0, s * 0.18f);
            // z = 0.42·s centres the clasp on the strap's front face.
            Box(s * 0.22f, s * 0.24f, 0.1f, Solid("#ffd76a", 0.9f, 0.35f, 0.5f), 0, body * 0.18f, s * 0.42f);
        }

        public void Destroy()
        {
            // This destroys the pieces. The static materials and mesh stay for later boxes.
            FxGlobals.Kill(Root);
        }
    }
}
