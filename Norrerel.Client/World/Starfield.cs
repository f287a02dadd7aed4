using UnityEngine;

namespace Norrerel.Client.World;

/// <summary>
/// The far stars: a fixed field of star points deep under the scene, carried along under the
/// followed transform so it reads as infinitely far. Dimmed while a backdrop fills the sky.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public sealed class Starfield : MonoBehaviour
{
    /// <summary>
    /// The star count, horizontal spread and base depth that Build draws from.
    /// </summary>
    public const int Count = 1400;
    public const float Extent = 2600f;
    public const float Depth = -420f;

    /// <summary>What the field centres on (the camera's target); null leaves it in place.</summary>
    public Transform follow;

    private static readonly int IntensityId = Shader.PropertyToID("_Intensity");
    private Material material;
    private float intensity = 1f;

    /// <summary>
    /// Awake builds the mesh so it exists before Start and before any renderer draws it.
    /// </summary>
    void Awake() => GetComponent<MeshFilter>().sharedMesh = Build();

    void Start()
    {
        var r = GetComponent<MeshRenderer>();
        // A material already assigned is kept. A new one is made only when none is set.
        if (r.sharedMaterial == null)
            r.sharedMaterial = EnvUtil.NewMaterial(EnvironmentLibrary.Active != null ? EnvironmentLibrary.Active.starSprite : null, "Starfield");
        material = r.sharedMaterial;
        // Applies any value stored by SetIntensity before Start, when material was still null.
        SetIntensity(intensity);
    }

    /// <summary>1 on open space, less under a backdrop.</summary>
    public void SetIntensity(float value)
    {
        intensity = value;
        if (material != null) material.SetFloat(IntensityId, value);
    }

    void LateUpdate()
    {
        if (follow == null) return;
        var p = follow.position;
        // Only x and z follow. The field keeps its own height, so Depth stays under the target.
        transform.position = new Vector3(p.x, transform.position.y, p.z);
    }

    /// <summary>Star quads (corner in UV0, size and twinkle in UV1) for the star sprite shader to open.</summary>
    private static Mesh Build()
    {
        // The fixed seed gives the same field on every run.
        var random = new System.Random(7919);
        float R() => (float)random.NextDouble();
        var kinds = new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
        var positions = new Vector3[Count * 4];
        var corners = new Vector2[Count * 4];
        var sizes = new Vector2[Count * 4];
        var colours = new Color[Count * 4];
        var tris = new int[Count * 6];
        for (int i = 0; i < Count; i++)
        {
            // Heights fall between Depth and 0.6·Depth, that is -420 to -252.
            var at = new Vector3((R() - 0.5f) * Extent, Depth * (0.6f + R() * 0.4f), (R() - 0.5f) * Extent);
            // b spans 0.35 to 1. Multiplying two uniforms skews the result toward the low end.
            float b = 0.35f + R() * R() * 0.65f;   // mostly faint, a few bright
            var colour = new Color(b * (0.9f + R() * 0.1f), b * 0.95f, b, 1f);
            // About 8% of stars are large (size 3 to 5); the rest are 1.2 to 2.4. The second
            // component is the twinkle value, 0 to 1.
            var size = new Vector2(R() < 0.08f ? 3f + R() * 2f : 1.2f + R() * 1.2f, R());
            for (int v = 0; v < 4; v++)
            {
                // All four vertices of a star share one point. The shader spreads them by the
                // corner in UV0.
                positions[i * 4 + v] = at;
                corners[i * 4 + v] = kinds[v];
                sizes[i * 4 + v] = size;
                colours[i * 4 + v] = colour;
            }
            // The winding follows the order of kinds; reordering one means reordering the other.
            tris[i * 6] = i * 4;
            tris[i * 6 + 1] = i * 4 + 2;
            tris[i * 6 + 2] = i * 4 + 1;
            tris[i * 6 + 3] = i * 4;
            tris[i * 6 + 4] = i * 4 + 3;
            tris[i * 6 + 5] = i * 4 + 2;
        }
        var mesh = new Mesh { name = "Starfield", hideFlags = HideFlags.DontSave };
        mesh.SetVertices(positions);
        mesh.SetUVs(0, corners);
        mesh.SetUVs(1, sizes);
        mesh.SetColors(colours);
        mesh.SetTriangles(tris, 0);
        // Each star's vertices sit on a single point, so computed bounds would miss the drawn
        // quads. The huge box keeps the field from being culled.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
        return mesh;
    }
}
