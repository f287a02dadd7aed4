/*
 * Draws world-space text as meshes made of glyph quads from Unity's built-in legacy font.
 * WorldText loads that font on first use and prefetches a character set into its atlas. It caches
 * one material per pixel flag and render order, and lays glyphs out through shared static scratch
 * lists into a caller's Mesh. TextSprite owns a GameObject, a renderer and a dynamic mesh, keeps
 * its own copy of the characters and layout inputs, and registers with WorldText. On an atlas
 * rebuild every registered sprite reruns Build, so its UVs follow the new atlas.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Fx
{
    /// <summary>
    /// 3D world text. Meshes, not TextMeshes: one shared font and the font's own atlas,
    /// grown on demand.
    /// </summary>
    public static class WorldText
    {
        /// <summary>The point size every glyph is requested and laid out at.</summary>
        public const int AtlasSize = 48;

        /// <summary>
        /// Every atlas request and every GetCharacterInfo lookup passes AtlasSize and this style; a
        /// lookup with other values would miss the prefetched glyphs.
        /// </summary>
        public const FontStyle Style = FontStyle.Bold;

        private static readonly List<IRebuild> live = new List<IRebuild>();
        private static readonly Dictionary<long, Material> materials = new Dictionary<long, Material>();

        private static Font font;

        public static Font Font
        {
            get
            {
                if (font != null) return font;
                font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                Font.textureRebuilt += OnRebuilt;
                // Once, up front — not per glyph in Build.
                font.RequestCharactersInTexture(
                    "0123456789.,-+%/:()ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÇĞİÖŞÜçğıöşü ",
                    AtlasSize, Style);
                return font;
            }
        }

        /// <summary>
        /// Unity raises textureRebuilt for any font, and a repacked atlas moves glyph UVs, so only
        /// this font matters and every live sprite must relayout.
        /// </summary>
        private static void OnRebuilt(Font f)
        {
            if (f != font) return;
            for (int i = 0; i < live.Count; i++) live[i].Rebuild();
        }

        internal static void Register(IRebuild r)
        {
            if (!live.Contains(r)) live.Add(r);
        }

        internal static void Unregister(IRebuild r)
        {
            live.Remove(r);
        }

        /// <summary>
        /// The one material every glyph shares, memoised on the pixel flag and the render order.
        /// A colour is a per-renderer property block, not a material.
        /// </summary>
        public static Material Material(bool pixels, int renderOrder)
        {
            // Bit 0 holds the pixel flag and the higher bits hold the render order: pixels true
            // with order 3 gives 1 | 6 = 7, and pixels false gives 6.
            long key = (pixels ? 1L : 0L) | ((long)renderOrder << 1);
            // A destroyed Unity material compares equal to null, so it is built again and
            // re-cached instead of returned.
            if (materials.TryGetValue(key, out Material m) && m != null) return m;
            m = FxMaterials.Sprite(Font.material.mainTexture, FxBlend.Alpha, renderOrder,
                true, false, true, pixels, 0.92f);
            m.name = "Fx Text";
            materials[key] = m;
            return m;
        }

        /// <summary>Shared build scratch — four vertices per glyph.</summary>
        private static readonly List<Vector3> verts = new List<Vector3>(128 * 4);
        private static readonly List<Vector2> uvs = new List<Vector2>(128 * 4);
        private static readonly List<Vector2> corners = new List<Vector2>(128 * 4);
        private static readonly List<Color> colours = new List<Color>(128 * 4);
        private static readonly List<int> tris = new List<int>(128 * 6);

        /// <summary>
        /// Returns the laid-out width in world units.
        /// <para>
        /// The glyph corners live in <see cref="corners"/> (UV channel 1), local to the text;
        /// the vertex positions themselves are left at zero.
        /// </para>
        /// </summary>
        public static float Build(Mesh mesh, char[] text, int length, float fontSize, Color colour,
            TextHalo haloA = default, TextHalo haloB = default, float spacing = 0f)
        {
            Font f = Font;
            // One missing glyph requests the whole string in a single call, then the scan stops.
            for (int i = 0; i < length; i++)
                if (!f.GetCharacterInfo(text[i], out _, AtlasSize, Style))
                {
                    f.RequestCharactersInTexture(new string(text, 0, length), AtlasSize, Style);
                    break;
                }
            // k turns atlas-size pixel metrics into world units: fontSize 1.2 gives k = 0.025, so
            // an advance of 24 becomes 0.6.
            float k = fontSize / AtlasSize;
            float width = 0f;
            for (int i = 0; i < length; i++)
                if (f.GetCharacterInfo(text[i], out CharacterInfo c, AtlasSize, Style))
                    width += c.advance * k + spacing * fontSize;
            // Three glyphs of advance 0.6 with spacing 0.1 at fontSize 1 sum to 2.1, trimmed here
            // to 2.0.
            if (length > 0) width -= spacing * fontSize;   // trailing gap counts for nothing
            float yMid = fontSize * 0.36f;          // about a capital letter's height, not the em

            // The scratch lists are static, so two Build calls must not overlap.
            verts.Clear(); uvs.Clear(); corners.Clear(); colours.Clear(); tris.Clear();
            // Halo B, then halo A, then the main glyphs are appended, so the main text comes last
            // in the index list.
            AddHalo(f, text, length, k, width, yMid, fontSize, spacing, haloB);
            AddHalo(f, text, length, k, width, yMid, fontSize, spacing, haloA);
            AddGlyphs(f, text, length, k, width, yMid, fontSize, spacing, 0f, 0f, colour);

            // Clear drops the old triangles first; assigning fewer vertices while old indices
            // still point past them would be rejected.
            mesh.Clear();
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetUVs(1, corners);
            mesh.SetColors(colours);
            mesh.SetTriangles(tris, 0);
            // The fixed shape must cover every scale the text is drawn at.
            float span = Mathf.Max(width, fontSize) * 4f;
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(span, span, span));
            return width;
        }

        /// <summary>The same glyphs, offset on a ring and dropped by the halo's own amount.</summary>
        private static void AddHalo(Font f, char[] text, int length, float k, float width, float yMid, float size, float spacing, TextHalo halo)
        {
            // No copies or a fully transparent colour adds nothing, so a default TextHalo costs no
            // quads.
            if (halo.Copies <= 0 || halo.Colour.a <= 0f) return;
            for (int i = 0; i < halo.Copies; i++)
            {
                // Copies are spread evenly round the ring: with 4 copies the offsets are (R,0),
                // (0,R), (-R,0) and (0,-R), each lowered by DropY.
                float a = i * Mathf.PI * 2f / halo.Copies;
                AddGlyphs(f, text, length, k, width, yMid, size, spacing,
                    Mathf.Cos(a) * halo.Radius, Mathf.Sin(a) * halo.Radius - halo.DropY, halo.Colour);
            }
        }

        private static void AddGlyphs(Font f, char[] text, int length, float k, float width, float yMid,
            float size, float spacing, float ox, float oy, Color colour)
        {
            // Starting at minus half the width centres the string on x = 0; ox and oy shift the
            // whole copy.
            float x0 = -width * 0.5f + ox;
            for (int i = 0; i < length; i++)
            {
                if (!f.GetCharacterInfo(text[i], out CharacterInfo c, AtlasSize, Style)) continue;
                float l = x0 + c.minX * k;
                float r = x0 + c.maxX * k;
                float b = c.minY * k - yMid + oy;
                float t = c.maxY * k - yMid + oy;
                int v = verts.Count;
                verts.Add(Vector3.zero); verts.Add(Vector3.zero);
                verts.Add(Vector3.zero); verts.Add(Vector3.zero);
                // Corners and UVs are added in the same order, bottom-left, bottom-right,
                // top-right, top-left, so each quad's texture lines up.
                corners.Add(new Vector2(l, b)); corners.Add(new Vector2(r, b));
                corners.Add(new Vector2(r, t)); corners.Add(new Vector2(l, t));
                uvs.Add(c.uvBottomLeft); uvs.Add(c.uvBottomRight);
                uvs.Add(c.uvTopRight); uvs.Add(c.uvTopLeft);
                colours.Add(colour); colours.Add(colour); colours.Add(colour); colours.Add(colour);
                tris.Add(v); tris.Add(v + 2); tris.Add(v + 1);
                tris.Add(v); tris.Add(v + 3); tris.Add(v + 2);
                // The pen advances by the same formula as the width loop, and skipped glyphs
                // advance in neither, so the centring matches the measured width.
                x0 += c.advance * k + spacing * size;
            }
        }

        internal interface IRebuild { void Rebuild(); }
    }

    /// <summary>
    /// One mesh holding a string's glyph quads. Built with fixed bounds; shape and colour are
    /// rewritten after.
    /// </summary>
    public sealed class TextSprite : WorldText.IRebuild
    {
        public readonly GameObject GameObject;
        public readonly Transform Transform;
        public readonly MeshRenderer Renderer;
        private readonly Mesh mesh;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        /// <summary>
        /// Private copy of the text, so an atlas rebuild can lay it out again after the caller's
        /// buffer changes.
        /// </summary>
        private char[] chars = new char[32];
        private int length;
        private float fontSize;
        private float spacing;
        private Color colour;
        private TextHalo haloA, haloB;
        private float opacity = 1f;

        public float Width { get; private set; }

        public TextSprite(string name, Transform parent, bool pixels, int renderOrder)
        {
            GameObject = new GameObject(name);
            Transform = GameObject.transform;
            Transform.SetParent(parent, false);

            mesh = new Mesh { name = name, hideFlags = HideFlags.DontSave };
            mesh.MarkDynamic();
            GameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            Renderer = GameObject.AddComponent<MeshRenderer>();
            Renderer.sharedMaterial = WorldText.Material(pixels, renderOrder);
            Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Renderer.receiveShadows = false;
            Renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            Renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // Registered before the first Set, so an atlas rebuild in between lays out an empty
            // string.
            WorldText.Register(this);
            SetOpacity(1f);
        }

        public void Set(string text, float size, Color linearColour,
            TextHalo a = default, TextHalo b = default, float letterSpacing = 0f)
        {
            // Grows to twice the need: a 40-character string allocates 80 slots.
            if (chars.Length < text.Length) chars = new char[text.Length * 2];
            text.CopyTo(0, chars, 0, text.Length);
            Set(chars, text.Length, size, linearColour, a, b, letterSpacing);
        }

        /// <summary>Fill, then Set, without the string.</summary>
        public void Set(char[] buffer, int count, float size, Color linearColour,
            TextHalo a = default, TextHalo b = default, float letterSpacing = 0f)
        {
            // chars is private, so equality here means the string overload has already filled it.
            if (buffer != chars)
            {
                if (chars.Length < count) chars = new char[count * 2];
                System.Array.Copy(buffer, chars, count);
            }
            // Every input is kept so that Rebuild, also run on an atlas change, reproduces the
            // same layout.
            length = count; fontSize = size; colour = linearColour;
            haloA = a; haloB = b; spacing = letterSpacing;
            Rebuild();
        }

        public void Rebuild()
        {
            Width = WorldText.Build(mesh, chars, length, fontSize, colour, haloA, haloB, spacing);
        }

        public void SetOpacity(float alpha)
        {
            opacity = alpha;
            // Opacity rides in a white tint on the property block while glyph colours stay in the
            // vertex colours, so the shared material is never changed.
            block.SetVector(FxMaterials.ColorId, new Vector4(1f, 1f, 1f, alpha));
            Renderer.SetPropertyBlock(block);
        }

        public float Opacity => opacity;

        public bool Visible
        {
            get => GameObject.activeSelf;
            set { if (GameObject.activeSelf != value) GameObject.SetActive(value); }
        }

        public void Destroy()
        {
            // Unregistering first keeps an atlas rebuild from reaching this sprite once its mesh
            // is gone.
            WorldText.Unregister(this);
            FxGlobals.Kill(mesh);
            FxGlobals.Kill(GameObject);
        }
    }
}
