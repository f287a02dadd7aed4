/*
 * Draws one cell of a shared sprite atlas as a single quad, shown by Set and hidden by Hide. The
 * atlas is split into Cells equal horizontal strips, and the rank picks which strip is sampled.
 * Every vertex position stays at the origin, and the quad's corner offsets travel in the second UV
 * channel for the badge shader. Materials are built lazily and shared per render order in a static
 * cache, which is rebuilt whenever Atlas is swapped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.Fx {

public sealed class RankBadge {
    public static Texture Atlas;
    /// <summary>
    /// Number of atlas strips; with the default of 1, only rank 0 can be shown.
    /// </summary>
    public static int Cells = 1;
    private static readonly Vector3[] Zero = new Vector3[4];
    private static readonly int[] Tris = { 0, 1, 2, 0, 2, 3 };
    private static readonly Color[] White = { Color.white, Color.white, Color.white, Color.white };

    private static Shader shader;
    /// <summary>
    /// Shared by every badge with the same render order; an entry is replaced once its texture no
    /// longer matches Atlas.
    /// </summary>
    private static readonly Dictionary<int, Material> materials = new Dictionary<int, Material>();

    private readonly GameObject gameObject;
    private readonly Mesh mesh;
    private readonly MeshRenderer renderer;
    private readonly int renderOrder;
    private readonly Vector2[] uvs = new Vector2[4];
    private readonly Vector2[] corners = new Vector2[4];

    // Nothing is assigned until the badge is first shown.
    private int rank = -1;
    private float size;
    private float right;

    public RankBadge(Transform parent, int renderOrder) {
        gameObject = new GameObject("Rank Badge");
        gameObject.transform.SetParent(parent, false);

        mesh = new Mesh { name = "Rank Badge", hideFlags = HideFlags.DontSave };
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        renderer = gameObject.AddComponent<MeshRenderer>();
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.lightProbeUsage = LightProbeUsage.Off;
        renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        this.renderOrder = renderOrder;

        gameObject.SetActive(false);
    }

    public Transform Transform => gameObject.transform;

    public void Set(int newRank, float newSize, float rightEdge) {
        // The badge is hidden when no material can be prepared or when the rank falls outside 0 to
        // Cells - 1.
        if (!Ready() || newRank < 0 || newRank >= Cells) { gameObject.SetActive(false); return; }

        // The mesh is rebuilt only when rank, size or right edge has changed since the last call.
        if (newRank != rank || newSize != size || rightEdge != right) {
            rank = newRank;
            size = newSize;
            right = rightEdge;

            // Example: with Cells 4 and rank 2, the quad samples u from 0.5 to 0.75.
            float u0 = rank / (float) Cells;
            float u1 = (rank + 1) / (float) Cells;
            uvs[0] = new Vector2(u0, 0);
            uvs[1] = new Vector2(u0, 1);
            uvs[2] = new Vector2(u1, 1);
            uvs[3] = new Vector2(u1, 0);

            // The quad extends size units left of rightEdge and is centred vertically; size 2 at
            // right 3 gives corners from (1, -1) to (3, 1).
            float left = right - size;
            float halfV = size / 2;
            corners[0] = new Vector2(left, -halfV);
            corners[1] = new Vector2(left, halfV);
            corners[2] = new Vector2(right, halfV);
            corners[3] = new Vector2(right, -halfV);

            mesh.Clear();
            mesh.vertices = Zero;
            mesh.uv = uvs;
            mesh.uv2 = corners;
            mesh.colors = White;
            mesh.triangles = Tris;
            // Explicit bounds are needed because every vertex sits at the origin; right 3 and size
            // 2 give a cube of side 20.
            float bound = (Mathf.Abs(right) + size) * 4;
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(bound, bound, bound));
        }
        gameObject.SetActive(true);
    }

    public void Hide() => gameObject.SetActive(false);

    /// <summary>
    /// Reuses or builds the cached material for this render order and assigns it, returning false
    /// while Atlas is unset or the FxBadge shader can't be loaded.
    /// </summary>
    private bool Ready() {
        if (Atlas == null) return false;
        materials.TryGetValue(renderOrder, out Material material);
        if (material == null || material.mainTexture != Atlas) {
            if (shader == null) shader = Resources.Load<Shader>("FxBadge");
            if (shader == null) return false;
            material = new Material(shader) {
                name = "Fx Rank Badge",
                hideFlags = HideFlags.DontSave,
                mainTexture = Atlas
            };
            material.renderQueue = FxGlobals.Queue(renderOrder);
            materials[renderOrder] = material;
        }
        if (renderer.sharedMaterial != material) renderer.sharedMaterial = material;
        return true;
    }

    public void Destroy() {
        FxGlobals.Kill(mesh);
        FxGlobals.Kill(gameObject);
    }
}

}
