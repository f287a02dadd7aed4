/*
 * Builds the sector boundary as a flat ring mesh with rounded corners, lying at a fixed height.
 * The band runs from Glow units inside the bounds to Thickness units outside them. SetBounds
 * rebuilds the whole mesh, and the constructor starts it at the default sector size and colour.
 */
using UnityEngine;
using Norrerel.Client.Core;

namespace Norrerel.Client.World
{
    /// <summary>The sector bounds, drawn as a flat ring with rounded corners.</summary>
    public sealed class SectorWall : System.IDisposable
    {
        public const float Thickness = 5f;
        public const float Glow = 34f;
        public const float Height = -8.4f;
        public const float CornerRadius = 60f;
        const int CornerSteps = 12;

        readonly GameObject go;
        readonly Material material;
        readonly Mesh mesh;

        public SectorWall(Transform parent, Shader shader)
        {
            go = EnvUtil.Child(parent, "SectorWall");
            go.transform.position = new Vector3(0f, Height, 0f);
            material = EnvUtil.NewMaterial(shader, "SectorWall");
            mesh = new Mesh { name = "SectorWall", hideFlags = HideFlags.DontSave };
            EnvUtil.AddRenderer(go, mesh, material);
            SetBounds(WorldSpace.SectorHalfSize, WorldSpace.SectorHalfSize);
            SetColour(EnvUtil.Hex(0x47E0D0));
        }

        public void SetColour(Color colour) => material.SetColor("_Color", colour);

        public void SetBounds(float halfX, float halfZ)
        {
            float inner = -Glow;
            float outer = Thickness;
            // The corner radius is capped by the smaller half-extent so that corner centres never
            // cross the middle of the sector.
            float r = Mathf.Min(CornerRadius, Mathf.Min(halfX, halfZ));
            const int steps = CornerSteps;
            // Each corner contributes 13 points, giving 52 points, 104 vertices and 312 triangle
            // indices.
            int ring = (steps + 1) * 4;
            int verts = ring * 2;
            var v = new Vector3[verts];
            var uv = new Vector2[verts];
            var tri = new int[ring * 6];

            float[] cx = { 1f, -1f, -1f, 1f };
            float[] cz = { 1f, 1f, -1f, -1f };
            int n = 0;
            for (int c = 0; c < 4; c++)
            {
                float x0 = cx[c] * (halfX - r);
                float z0 = cz[c] * (halfZ - r);
                for (int i = 0; i <= steps; i++)
                {
                    // Corner c sweeps from c×90° to (c+1)×90°. Adjacent corners end and start at
                    // the same angle, so the quad between them forms a straight side.
                    float a = (c + i / (float)steps) * Mathf.PI * 0.5f;
                    float co = Mathf.Cos(a), si = Mathf.Sin(a);
                    // For halfX 1000, r is 60 and the corner centre is 940, so the inner edge sits
                    // at 966, which is 34 inside, and the outer edge at 1005. Sectors with r below
                    // Glow clamp the inner radius to 0.
                    float rInner = Mathf.Max(0f, r + inner), rOuter = r + outer;
                    v[n * 2]     = WorldSpace.ToUnity(x0 + co * rInner, 0f, z0 + si * rInner);
                    v[n * 2 + 1] = WorldSpace.ToUnity(x0 + co * rOuter, 0f, z0 + si * rOuter);
                    float u = n / (float)ring;
                    uv[n * 2] = new Vector2(u, 0f);
                    uv[n * 2 + 1] = new Vector2(u, 1f);
                    n++;
                }
            }

            for (int q = 0; q < ring; q++)
            {
                int b = q * 2;
                // The modulo wraps the last quad back to the first point, which closes the ring.
                int e = (q + 1) % ring * 2;
                tri[q * 6] = b; tri[q * 6 + 1] = e; tri[q * 6 + 2] = e + 1;
                tri[q * 6 + 3] = b; tri[q * 6 + 4] = e + 1; tri[q * 6 + 5] = b + 1;
            }

            // Clears the old data before the new arrays are assigned, so stale triangles are never
            // checked against the new vertices.
            mesh.Clear();
            mesh.vertices = v;
            mesh.uv = uv;
            mesh.triangles = tri;
            mesh.RecalculateBounds();
        }

        public void Dispose()
        {
            EnvUtil.Destroy(mesh);
            EnvUtil.Destroy(material);
            EnvUtil.Destroy(go);
        }
    }
}
