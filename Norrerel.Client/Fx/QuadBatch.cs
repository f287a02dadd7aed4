using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.Fx
{
	/// <summary>One mesh of colour quads, uploaded only where something changed.</summary>
	public sealed class QuadBatch
	{
		public readonly GameObject GameObject;
		public readonly MeshRenderer Renderer;
		public readonly int Capacity;

		/// <summary>
		/// CornerUv and CornerOffset share one corner order, which the index pattern and the
		/// SetFlat corners also follow.
		/// </summary>
		private static readonly Vector2[] CornerUv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		private static readonly Vector2[] CornerOffset = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		private readonly Mesh mesh;
		private readonly Vector3[] positions;
		private readonly Vector2[] uv0;
		private readonly Vector2[] uv1;
		private readonly Color[] colours;
		/// <summary>
		/// Set by each writer for the streams it touches, cleared by Upload.
		/// </summary>
		private bool dirtyPositions;
		private bool dirtyUv1;
		private bool dirtyColours;

		public QuadBatch(string name, Transform parent, Material material, int capacity)
		{
			Capacity = capacity;

			GameObject = new GameObject(name);
			GameObject.transform.SetParent(parent, false);

			mesh = new Mesh { name = name, hideFlags = HideFlags.DontSave };
			mesh.MarkDynamic();

			var vertices = capacity * 4;
			positions = new Vector3[vertices];
			uv0 = new Vector2[vertices];
			uv1 = new Vector2[vertices];
			colours = new Color[vertices];
			var indices = new int[capacity * 6];

			for (var i = 0; i < capacity; i++)
			{
				for (var c = 0; c < 4; c++)
					uv0[i * 4 + c] = CornerUv[c];

				var v = i * 4;
				var t = i * 6;
				// Each quad is two triangles wound clockwise seen from +Y, with corners in
				// CornerUv order, so flat quads face up.
				indices[t] = v;
				indices[t + 1] = v + 2;
				indices[t + 2] = v + 1;
				indices[t + 3] = v;
				indices[t + 4] = v + 3;
				indices[t + 5] = v + 2;
			}

			// Sixteen-bit indices reach only vertex 65535, so from 16384 quads (65536 vertices)
			// on, 32-bit indices are needed; this must be set before the triangles are assigned
			// below.
			if (vertices > 65535)
				mesh.indexFormat = IndexFormat.UInt32;

			mesh.vertices = positions;
			mesh.uv = uv0;
			mesh.SetUVs(1, uv1);
			mesh.colors = colours;
			mesh.triangles = indices;
			/* Fixed, not recomputed: the quads move every frame and may be anywhere in the world. */
			mesh.bounds = new Bounds(Vector3.zero, new Vector3(1e5f, 1e4f, 1e5f));

			GameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			Renderer = GameObject.AddComponent<MeshRenderer>();
			Renderer.sharedMaterial = material;
			Renderer.shadowCastingMode = ShadowCastingMode.Off;
			Renderer.receiveShadows = false;
			Renderer.lightProbeUsage = LightProbeUsage.Off;
			Renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
		}

		/// <summary>A quad on the XZ plane: <paramref name="dirXZ"/> is the long axis, which for a
		/// shot runs back along its heading so the head leads.</summary>
		public void SetFlat(int slot, Vector3 centre, Vector2 dirXZ, float width, float length, Color colour, Vector2 extra = default, bool flipV = false)
		{
			// slot must be in [0, Capacity); anything else throws when the arrays are indexed.
			var v = slot * 4;
			var hw = width * 0.5f;
			var hl = length * 0.5f;
			// The width axis is dirXZ turned a quarter turn. Both sizes scale with dirXZ's
			// magnitude, so it should be unit length. Example: dirXZ (1,0), width 2, length 4 puts
			// corner 0 at centre + (-2, 0, +1).
			var lx = dirXZ.x * hl;
			var lz = dirXZ.y * hl;
			var wx = dirXZ.y * hw;
			var wz = -dirXZ.x * hw;
			/* Flipping swaps which end of the long axis the texture's top lands on. */
			var fl = flipV ? -1f : 1f;

			positions[v + 0] = new Vector3(centre.x - wx - lx * fl, centre.y, centre.z - wz - lz * fl);
			positions[v + 1] = new Vector3(centre.x + wx - lx * fl, centre.y, centre.z + wz - lz * fl);
			positions[v + 2] = new Vector3(centre.x + wx + lx * fl, centre.y, centre.z + wz + lz * fl);
			positions[v + 3] = new Vector3(centre.x - wx + lx * fl, centre.y, centre.z - wz + lz * fl);

			for (var c = 0; c < 4; c++)
			{
				colours[v + c] = colour;
				uv1[v + c] = extra;
			}
			dirtyPositions = dirtyColours = dirtyUv1 = true;
		}

		/// <summary>An axis-aligned square on the XZ plane around <paramref name="centre"/>.</summary>
		public void SetFlatSquare(int slot, Vector3 centre, float size, Color colour)
		{
			var v = slot * 4;
			var h = size * 0.5f;
			positions[v + 0] = new Vector3(centre.x - h, centre.y, centre.z - h);
			positions[v + 1] = new Vector3(centre.x + h, centre.y, centre.z - h);
			positions[v + 2] = new Vector3(centre.x + h, centre.y, centre.z + h);
			positions[v + 3] = new Vector3(centre.x - h, centre.y, centre.z + h);

			for (var c = 0; c < 4; c++)
				colours[v + c] = colour;
			dirtyPositions = dirtyColours = true;
		}

		/// <summary>All four corners sit at <paramref name="centre"/>; the second UV set carries each corner's offset,
		/// scaled by the sprite size, for the shader to expand.</summary>
		public void SetBillboard(int slot, Vector3 centre, float sizeX, float sizeY, Color colour)
		{
			var v = slot * 4;
			for (var c = 0; c < 4; c++)
			{
				positions[v + c] = centre;
				uv1[v + c] = new Vector2(CornerOffset[c].x * sizeX, CornerOffset[c].y * sizeY);
				colours[v + c] = colour;
			}
			dirtyPositions = dirtyColours = dirtyUv1 = true;
		}

		public void SetColour(int slot, Color colour)
		{
			var v = slot * 4;
			for (var c = 0; c < 4; c++)
				colours[v + c] = colour;
			dirtyColours = true;
		}

		/// <summary>Collapses the quad to a point at the origin with no colour.</summary>
		public void Hide(int slot)
		{
			var v = slot * 4;
			for (var c = 0; c < 4; c++)
			{
				// A zero-area quad draws nothing but keeps its place in the index buffer, so the
				// slot can be reused without rebuilding triangles.
				positions[v + c] = Vector3.zero;
				uv1[v + c] = Vector2.zero;
				colours[v + c] = default;
			}
			dirtyPositions = dirtyColours = dirtyUv1 = true;
		}

		public void Upload()
		{
			// Only streams flagged since the last upload are sent.
			if (dirtyPositions)
				mesh.SetVertices(positions);
			if (dirtyUv1)
				mesh.SetUVs(1, uv1);
			if (dirtyColours)
				mesh.SetColors(colours);
			dirtyPositions = dirtyUv1 = dirtyColours = false;
		}

		public void Destroy()
		{
			FxGlobals.Kill(mesh);
			FxGlobals.Kill(GameObject);
		}
	}
}
