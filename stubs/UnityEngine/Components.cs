// Stand-in for the Unity engine API (scene components): Mesh, MeshFilter, renderers, Camera (real projection maths),
// Light, Animator, Collider, Graphics and RenderSettings. Nothing is drawn; the data is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Meshes copy their arrays and index lists when they are set and when they are read back, and
    /// MeshFilter.mesh and Renderer.material(s) hand out private copies on the first read after the
    /// shared value is set. Camera's point and ray conversions chain worldToCameraMatrix,
    /// projectionMatrix and pixelRect from its transform and settings.
    /// </summary>
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>(), norms = Array.Empty<Vector3>();
        Vector4[] tangs = Array.Empty<Vector4>();
        Color[] cols = Array.Empty<Color>();
        readonly List<Vector4>[] uvs = new List<Vector4>[8];
        readonly List<(int[] indices, MeshTopology topology)> subMeshes = new List<(int[], MeshTopology)> { (Array.Empty<int>(), MeshTopology.Triangles) };
        public Mesh() { name = ""; }
        internal override Object CloneObject()
        {
            var m = new Mesh { verts = (Vector3[])verts.Clone(), norms = (Vector3[])norms.Clone(), tangs = (Vector4[])tangs.Clone(), cols = (Color[])cols.Clone(), bounds = bounds, indexFormat = indexFormat };
            for (int i = 0; i < 8; i++) if (uvs[i] != null) m.uvs[i] = new List<Vector4>(uvs[i]);
            m.subMeshes.Clear(); m.subMeshes.AddRange(subMeshes.Select(s => ((int[])s.indices.Clone(), s.topology)));
            return m;
        }
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add((Array.Empty<int>(), MeshTopology.Triangles)); if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }
        /// <summary>
        /// Always true here, whereas in Unity a mesh imported without Read/Write enabled reports
        /// false and its data can't be read from script.
        /// </summary>
        public bool isReadable => true;
        public void MarkDynamic() { }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            verts = Array.Empty<Vector3>(); norms = Array.Empty<Vector3>(); tangs = Array.Empty<Vector4>(); cols = Array.Empty<Color>();
            Array.Clear(uvs, 0, uvs.Length);
            subMeshes.Clear(); subMeshes.Add((Array.Empty<int>(), MeshTopology.Triangles));
        }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? Array.Empty<Color>()).Clone(); }
        public Vector2[] uv { get => GetUv2(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUv2(1); set => SetUVs(1, value); }
        Vector2[] GetUv2(int ch) => uvs[ch]?.Select(v => (Vector2)v).ToArray() ?? Array.Empty<Vector2>();
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s.indices).ToArray();
            // Any indices are accepted without checks, whereas Unity rejects a triangle array that
            // refers past vertexCount or whose length is not a multiple of three.
            set { subMeshes.Clear(); subMeshes.Add(((int[])value.Clone(), MeshTopology.Triangles)); RecalculateBounds(); }
        }

        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); }
        public void SetVertices(Vector3[] v) { verts = (Vector3[])v.Clone(); }
        public void SetVertices(List<Vector3> v, int start, int length) { verts = v.GetRange(start, length).ToArray(); }
        public void SetNormals(List<Vector3> n) { norms = n.ToArray(); }
        public void SetNormals(Vector3[] n) { norms = (Vector3[])n.Clone(); }
        public void SetColors(List<Color> c) { cols = c.ToArray(); }
        public void SetColors(Color[] c) { cols = (Color[])c.Clone(); }
        public void SetColors(List<Color32> c) { cols = c.Select(x => (Color)x).ToArray(); }
        public void SetColors(Color32[] c) { cols = c.Select(x => (Color)x).ToArray(); }
        public void SetUVs(int channel, List<Vector2> v) { uvs[channel] = v.Select(x => (Vector4)x).ToList(); }
        public void SetUVs(int channel, Vector2[] v) { uvs[channel] = (v ?? Array.Empty<Vector2>()).Select(x => (Vector4)x).ToList(); }
        public void SetUVs(int channel, List<Vector3> v) { uvs[channel] = v.Select(x => (Vector4)x).ToList(); }
        public void SetUVs(int channel, Vector3[] v) { uvs[channel] = v.Select(x => (Vector4)x).ToList(); }
        public void SetUVs(int channel, List<Vector4> v) { uvs[channel] = new List<Vector4>(v); }
        public void SetUVs(int channel, Vector4[] v) { uvs[channel] = v.ToList(); }
        public void SetTriangles(int[] t, int submesh) => SetTriangles(t, submesh, true);
        public void SetTriangles(int[] t, int submesh, bool calculateBounds) { SetIndices(t, MeshTopology.Triangles, submesh, calculateBounds); }
        public void SetTriangles(List<int> t, int submesh) => SetTriangles(t.ToArray(), submesh, true);
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds) => SetTriangles(t.ToArray(), submesh, calculateBounds);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            // A submesh index past the end makes subMeshCount grow here, whereas Unity logs an
            // out-of-bounds error and sets nothing.
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes[submesh] = ((int[])indices.Clone(), topology);
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds);

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subMeshes)
            {
                if (s.topology != MeshTopology.Triangles) continue;
                for (int i = 0; i + 2 < s.indices.Length; i += 3)
                {
                    int a = s.indices[i], b = s.indices[i + 1], c = s.indices[i + 2];
                    var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        /// <summary>
        /// Each tangent comes from the normal alone: it is perpendicular to up, or to forward near
        /// the poles, and w is fixed at 1. Unity derives tangents from the UV layout, so results on
        /// textured meshes differ.
        /// </summary>
        public void RecalculateTangents()
        {
            var t = new Vector4[verts.Length];
            for (int i = 0; i < t.Length; i++)
            {
                var nrm = i < norms.Length ? norms[i] : Vector3.up;
                var tan = Vector3.Cross(nrm, Mathf.Abs(nrm.y) > 0.99f ? Vector3.forward : Vector3.up).normalized;
                t[i] = new Vector4(tan.x, tan.y, tan.z, 1f);
            }
            tangs = t;
        }

        // Unity's built-in primitives, in their usual sizes (1 unit; Plane 10 units, Quad facing -z).
        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            var v = new List<Vector3>(); var tri = new List<int>(); var uv = new List<Vector2>();
            void Quad(Vector3 c, Vector3 a, Vector3 b)
            {
                int i = v.Count;
                v.Add(c - a - b); v.Add(c - a + b); v.Add(c + a + b); v.Add(c + a - b);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
                tri.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            switch (type)
            {
                case PrimitiveType.Quad: Quad(Vector3.zero, Vector3.right * 0.5f, Vector3.up * 0.5f); break;
                // The plane here is one quad of 4 vertices, whereas Unity's built-in plane is a
                // grid of 10 by 10 quads.
                case PrimitiveType.Plane: Quad(Vector3.zero, Vector3.right * 5f, Vector3.forward * 5f); break;
                case PrimitiveType.Cube:
                    foreach (var d in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        var a = Vector3.Cross(d, Mathf.Abs(d.y) > 0.5f ? Vector3.forward : Vector3.up) * 0.5f;
                        Quad(d * 0.5f, Vector3.Cross(a, d), a);
                    }
                    break;
                default:
                    {
                        // A UV sphere of radius 0.5 (capsules and cylinders are stretched to 2 units high).
                        int rings = 12, segs = 16; float h = type == PrimitiveType.Sphere ? 1f : 2f;
                        // Capsule and Cylinder come out as a stretched ellipsoid here, without the
                        // straight sides and round caps of Unity's capsule or the flat ends of its
                        // cylinder.
                        for (int r = 0; r <= rings; r++)
                            for (int s = 0; s <= segs; s++)
                            {
                                float th = Mathf.PI * r / rings, ph = 2f * Mathf.PI * s / segs;
                                v.Add(new Vector3(0.5f * Mathf.Sin(th) * Mathf.Cos(ph), 0.5f * h * Mathf.Cos(th), 0.5f * Mathf.Sin(th) * Mathf.Sin(ph)));
                                uv.Add(new Vector2((float)s / segs, 1f - (float)r / rings));
                            }
                        for (int r = 0; r < rings; r++)
                            for (int s = 0; s < segs; s++)
                            {
                                int a = r * (segs + 1) + s, b = a + segs + 1;
                                tri.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
                            }
                        break;
                    }
            }
            m.SetVertices(v); m.SetUVs(0, uv); m.triangles = tri.ToArray(); m.RecalculateNormals();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh own;
        internal override Object CloneObject() { var c = (MeshFilter)base.CloneObject(); c.own = null; return c; }
        public Mesh sharedMesh { get; set; }
        /// <summary>As in Unity, reading .mesh gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get { if (own == null || own != sharedMesh) { own = sharedMesh != null ? Instantiate(sharedMesh) : new Mesh(); sharedMesh = own; } return own; }
            set { own = value; sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        Material[] mats = Array.Empty<Material>();
        bool ownMaterials;
        MaterialPropertyBlock block;
        internal override Object CloneObject() { var c = (Renderer)base.CloneObject(); c.ownMaterials = false; return c; }
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public int sortingOrder { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix; var lb = mesh.bounds; var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { mats = new[] { value }; ownMaterials = false; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])(value ?? Array.Empty<Material>()).Clone(); ownMaterials = false; } }
        /// <summary>As in Unity, reading .material(s) gives this renderer its own copies.</summary>
        public Material material { get { OwnMaterials(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get { OwnMaterials(); return sharedMaterials; } set => sharedMaterials = value; }
        void OwnMaterials()
        {
            if (ownMaterials) return;
            mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            ownMaterials = true;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties == null ? null : new MaterialPropertyBlock { props = properties.props.CopyValues() }; }
        /// <summary>
        /// materialIndex is ignored and the block applies to the whole renderer, whereas Unity
        /// keeps a separate block for each material index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.props.values.Clear();
            if (block != null) foreach (var kv in block.props.values) dest.props.values[kv.Key] = kv.Value;
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }
    public class Animator : Behaviour
    {
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => true;
        /// <summary>
        /// Does nothing here, whereas Unity's manual Animator.Update advances the state machine and
        /// clips by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>
    /// Projection as Unity does it: view space is right-handed looking down -z (worldToCameraMatrix flips z of the
    /// camera's local space, which looks down +z), OpenGL clip space, screen origin bottom-left in pixels.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        public Camera() { cameras.Add(this); }
        internal override void OnDestroyed() => cameras.Remove(this);
        internal override Object CloneObject() { var c = (Camera)base.CloneObject(); cameras.Add(c); return c; }

        public static Camera main
        {
            get
            {
                foreach (var c in cameras) if (c && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        float? aspectSet;
        public float aspect { get => aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => aspectSet = value; }

        Matrix4x4? projectionSet;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projectionSet.HasValue) return projectionSet.Value;
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
            set => projectionSet = value;
        }
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(p);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p); var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        /// <summary>From the near plane through the far plane at that viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            var near = inv.MultiplyPoint(new Vector3(p.x * 2f - 1f, p.y * 2f - 1f, -1f));
            var far = inv.MultiplyPoint(new Vector3(p.x * 2f - 1f, p.y * 2f - 1f, 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));

        /// <summary>Nothing is drawn; a target texture keeps its contents.</summary>
        public void Render() { }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer.Execute();
        /// <summary>
        /// The Blit overloads leave dest unchanged, whereas Unity copies source into dest, through
        /// the material's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}
