/*
 * Draws a flat ground quad at a fixed height beneath sectors that have a ground, and renders a
 * top-down map thumbnail of it. The constructor builds the object hidden, SetBounds resizes it,
 * and SetPalette pushes the ground colours into the material and is the call that makes it
 * visible. SetPalette also stores the plate size, and RenderThumbnail later uses it to size the
 * area it captures. RenderThumbnail draws the same mesh and material with its own orthographic
 * camera into a temporary texture and copies the result into a new Texture2D.
 */
using UnityEngine;

namespace Norrerel.Client.World
{
    /// <summary>Flat ground drawn beneath sectors that have one.</summary>
    public sealed class PlanetGround : System.IDisposable
    {
        /// <summary>Initial size of the ground mesh.</summary>
        public const float Extent = 2600f;
        /// <summary>Extra ground beyond the sector bounds on each side.</summary>
        public const float Margin = 600f;

        public const float Height = -40f;

        /// <summary>Plate periods spanned by half the thumbnail's long side.</summary>
        public const int PlatesAcross = 10;
        const int ThumbnailPass = 1;

        readonly GameObject go;
        readonly Material material;
        readonly MeshRenderer renderer;
        readonly Mesh quad;
        /// <summary>
        /// Plate size from the last SetPalette. Only RenderThumbnail reads it, and until a palette
        /// is set it keeps the same default that GroundLook uses.
        /// </summary>
        float plate = 26f;

        public PlanetGround(Transform parent, Shader shader)
        {
            go = EnvUtil.Child(parent, "PlanetGround");
            material = EnvUtil.NewMaterial(shader, "PlanetGround");
            quad = EnvUtil.UnitPlaneXZ("GroundSlab");
            renderer = EnvUtil.AddRenderer(go, quad, material);
            go.transform.position = new Vector3(0f, Height, 0f);
            go.transform.localScale = new Vector3(Extent, 1f, Extent);
            // Starts hidden. SetPalette turns the renderer on and Hide turns it off, and Visible
            // reports that state to callers.
            renderer.enabled = false;
        }

        public bool Visible => renderer.enabled;
        public Material Material => material;

        /// <summary>Sizes the ground to the sector bounds plus the margin.</summary>
        public void SetBounds(float halfX, float halfZ)
        {
            // The margin is added on both sides of each axis. For example, halfX 1000 and halfZ
            // 500 give a scale of 3200 by 2200.
            go.transform.localScale = new Vector3(halfX * 2f + Margin * 2f, 1f, halfZ * 2f + Margin * 2f);
        }

        public void SetPalette(SectorLook.GroundLook palette)
        {
            material.SetColor("_Base", palette.Base);
            material.SetColor("_High", palette.High);
            material.SetColor("_Vein", palette.Vein);
            material.SetColor("_Fleck", palette.Fleck);
            material.SetFloat("_VeinAmount", palette.VeinAmount);
            material.SetFloat("_Plate", palette.Plate);
            // Cached so that RenderThumbnail tiles the pattern at the same plate size the material
            // uses.
            plate = palette.Plate;
            // Mean ground colour, published for other shaders.
            var mean = Color.Lerp(palette.Base.linear, palette.High.linear, 0.45f) * 0.93f;
            // The blend is done in linear space at 45% toward High, darkened by 0.93, and
            // converted back to gamma before it is published.
            Shader.SetGlobalVector("_VsGroundMean", mean.gamma);
            renderer.enabled = true;
        }

        public void Hide() => renderer.enabled = false;

        /// <summary>Off-screen top-down render of the ground for the map.</summary>
        public Texture2D RenderThumbnail(float halfX, float halfZ, int width, int height)
        {
            // The thumbnail shows a patch of ten plate periods either side of the centre, not the
            // whole sector. Plate 26, halfX 1000 and halfZ 500 give a period of 260, which is
            // wide, so halfU is 260 and halfV is 130. The plate size is floored at 1 to keep the
            // window from collapsing.
            var platePeriod = Mathf.Max(plate, 1f) * PlatesAcross;
            bool wide = halfX >= halfZ;
            float halfU = wide ? platePeriod : platePeriod * halfX / halfZ;
            float halfV = wide ? platePeriod * halfZ / halfX : platePeriod;

            var target = RenderTexture.GetTemporary(new RenderTextureDescriptor
                (width, height, RenderTextureFormat.ARGB32, 0) { sRGB = true });
            var previous = RenderTexture.active;
            try
            {
                var eye = new Vector3(0f, 500f, 0f);
                var cam = Quaternion.LookRotation(Vector3.down, Vector3.forward);
                // The camera sits 500 above the origin, looks straight down, and has +Z as image
                // up. The Z flip turns its inverse transform into the view convention that Unity's
                // view matrices use, where the camera looks down -Z.
                var view = Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) *
                           Matrix4x4.TRS(eye, cam, Vector3.one).inverse;
                // The mesh is drawn at y 0 with only its current scale, so it sits 500 from the
                // eye, inside this near and far range.
                float near = 0.1f, far = 2000f;
                var proj = Matrix4x4.Ortho(-halfU, halfU, -halfV, halfV, near, far);

                var commands = new UnityEngine.Rendering.CommandBuffer { name = "Norrerel ground thumbnail" };
                commands.SetRenderTarget(target);
                commands.ClearRenderTarget(true, true, Color.black);
                commands.SetViewProjectionMatrices(view, proj);
                commands.DrawMesh(quad, Matrix4x4.Scale(go.transform.localScale),
                                  material, 0, ThumbnailPass);
                Graphics.ExecuteCommandBuffer(commands);
                commands.Release();

                // ReadPixels copies from the active render texture, so the target must be made
                // active before the copy.
                RenderTexture.active = target;
                var thumb = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
                thumb.name = "GroundThumbnail";
                thumb.wrapMode = TextureWrapMode.Clamp;
                thumb.hideFlags = HideFlags.DontSave;
                thumb.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
                thumb.Apply(false);
                return thumb;
            }
            catch (System.Exception e)
            {
                // Any failure is logged and yields null, and the finally block still restores the
                // previous target and releases the temporary texture.
                Debug.LogWarning($"[env] ground thumbnail failed: {e.Message}");
                return null;
            }
            finally
            {
                // Restoring the previous active target before the release leaves no released
                // texture bound.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }

        public void Dispose()
        {
            EnvUtil.Destroy(quad);
            EnvUtil.Destroy(material);
            EnvUtil.Destroy(go);
        }
    }
}
