/*
 * Renders the nebula sky on a large sphere and bakes a square map of it that other shaders read
 * globally. Palette changes only set a dirty flag. The next Update then redraws the map with the
 * material's second pass and republishes it. SetCentre keeps the sphere on the ground plane under
 * a given position and publishes that centre with the radius.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.World
{
    public sealed class Nebula : System.IDisposable
    {
        public const float Radius = 4800f;

        private static readonly int OctId    = Shader.PropertyToID("_VsNebulaOct");
        private static readonly int CentreId = Shader.PropertyToID("_VsNebulaCentre");

        private readonly GameObject go;
        private readonly Material material;
        private readonly MeshRenderer renderer;
        private readonly int octSize;
        private RenderTexture oct;
        /// <summary>
        /// Starts true, so the first Update bakes even though the constructor's palette call also
        /// sets it.
        /// </summary>
        private bool dirty = true;

        public Nebula(Transform parent, Shader shader, int octSize)
        {
            this.octSize = octSize;
            go = EnvUtil.Child(parent, "Nebula");
            material = EnvUtil.NewMaterial(shader, "Nebula");
            renderer = EnvUtil.AddRenderer(go, EnvUtil.Sphere("NebulaSphere", Radius, 48, 32), material);

            SetPalette(EnvUtil.Hex(0x060a15), EnvUtil.Hex(0x1f6d8a), EnvUtil.Hex(0x54205f));
        }

        public bool SkyVisible { get { return renderer.enabled; } set { renderer.enabled = value; } }

        public void SetPalette(Color deep, Color cool, Color warm)
        {
            material.SetColor("_Deep", deep);
            material.SetColor("_Cool", cool);
            material.SetColor("_Warm", warm);
            dirty = true;
        }

        public void SetCentre(Vector3 position)
        {
            // Follows the given position on the ground plane; the shader gets the centre and the radius.
            position.y = 0f;
            go.transform.position = position;
            // The w component carries Radius, so shaders get the centre and the extent in one
            // vector; y is always zero here.
            Shader.SetGlobalVector(CentreId, new Vector4(position.x, position.y, position.z, Radius));
        }

        /// <summary>Called every frame; re-bakes only when the palette has changed or the map is missing.</summary>
        public void Update()
        {
            // IsCreated also catches a texture whose GPU resource was lost, so the map is rebuilt
            // without any palette change.
            if (oct == null || !oct.IsCreated() || dirty) Bake();
        }

        private void Bake()
        {
            if (oct == null)
            {
                oct = new RenderTexture(octSize, octSize, 0, RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.Linear)
                {
                    name = "VsNebulaOct", filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp, useMipMap = false,
                    hideFlags = HideFlags.DontSave,
                };
            }
            if (!oct.IsCreated()) oct.Create();

            var cb = new CommandBuffer { name = "Norrerel nebula bake" };
            cb.SetRenderTarget(oct);
            // Draws three vertices with no mesh, so pass 1 of the shader alone decides what fills
            // the map.
            cb.DrawProcedural(Matrix4x4.identity, material, shaderPass: 1,
                topology: MeshTopology.Triangles, vertexCount: 3);
            Graphics.ExecuteCommandBuffer(cb);
            cb.Release();

            // Published globally so any shader can sample the map; dirty is cleared only after a
            // completed draw.
            Shader.SetGlobalTexture(OctId, oct);
            dirty = false;
        }

        public bool Live { set { if (value) material.EnableKeyword("VS_NEBULA_LIVE"); else material.DisableKeyword("VS_NEBULA_LIVE"); } }

        public void Dispose()
        {
            if (oct != null) { oct.Release(); EnvUtil.Destroy(oct); }
            // Destroys the sphere mesh built in the constructor, which nothing else owns.
            EnvUtil.Destroy(go.GetComponent<MeshFilter>().sharedMesh);
            EnvUtil.Destroy(material); EnvUtil.Destroy(go);
        }
    }
}
