using UnityEngine;
using UnityEngine.Rendering;

namespace Norrerel.Client.Fx {
	/// <summary>A single quad rendered with one of Fx's materials. The colour travels per
	/// renderer through a MaterialPropertyBlock, so many sprites can share one material.</summary>
	public sealed class FxSprite {
		public readonly GameObject GameObject;
		public readonly Transform  Transform;
		public readonly MeshRenderer Renderer;

		private readonly bool            useBlock;
		/// <summary>
		/// One block per sprite, so the colour stays per renderer while the material is shared.
		/// </summary>
		private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
		private          Color               colour  = Color.white;
		private          float               opacity = 1f;

		/// <summary>Builds the quad under <paramref name="parent"/>.</summary>
		public FxSprite(string name, Transform parent, Material material,
				Mesh mesh = null, bool useBlock = true) {
			// With useBlock false, colour and opacity are stored but never pushed, and the
			// renderer shows the material's own colour.
			this.useBlock = useBlock;

			GameObject          = new GameObject(name);
			Transform           = GameObject.transform;
			Transform.SetParent(parent, false);

			// With no mesh given, the sprite uses the shared billboard quad.
			GameObject.AddComponent<MeshFilter>().sharedMesh  = mesh != null ? mesh : FxMeshes.BillboardQuad;
			Renderer = GameObject.AddComponent<MeshRenderer>();
			Renderer.sharedMaterial = material;
			// Shadows and probes are off, so the effects neither cast nor pick up lighting.
			Renderer.shadowCastingMode    = ShadowCastingMode.Off;
			Renderer.receiveShadows       = false;
			Renderer.lightProbeUsage      = LightProbeUsage.Off;
			Renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

			// Pushes white at full opacity at once, so the block is set from the first frame.
			Apply();
		}

		public bool Visible {
			get { return GameObject.activeSelf; }
			set {
				// SetActive runs only on a real change.
				if (GameObject.activeSelf != value)
					GameObject.SetActive(value);
			}
		}

		public float Opacity {
			get { return opacity; }
			set {
				if (opacity != value) {
					opacity = value;
					Apply();
				}
			}
		}

		public Color Colour {
			get { return colour; }
			set {
				// Unity's Color equality is approximate, so a very small change skips the push.
				if (colour != value) {
					colour = value;
					Apply();
				}
			}
		}

		/// <summary>Colour and opacity in one write – for effects that change both every frame
		/// and would otherwise push the same block twice.</summary>
		public void SetColour(Color linear, float alpha) {
			if (colour == linear && opacity == alpha) return;
			colour  = linear;
			opacity = alpha;
			Apply();
		}

		public void SetScale(float s) {
			Transform.localScale = new Vector3(s, s, s);
		}

		public void SetScale(float x, float y) {
			Transform.localScale = new Vector3(x, y, 1f);
		}

		/// <summary>The opacity is folded into the colour pushed through the property block.</summary>
		private void Apply() {
			if (!useBlock) return;
			// Opacity is multiplied into the colour here, so the material's own alpha plays no
			// part in it.
			block.SetVector(FxMaterials.ColorId, FxColor.WithOpacity(colour, opacity));
			Renderer.SetPropertyBlock(block);
		}
	}

	/// <summary>The soft round falloff textures the effects are built from. Built once and kept.</summary>
	public static class FxTextures {
		/// <summary>
		/// Each texture is 128 × 128 single-byte alpha, which is 16 KB.
		/// </summary>
		private const int Size = 128;

		private static Texture2D glow;
		private static Texture2D shadow;
		private static Texture2D nozzle;

		public static Texture2D Glow {
			get {
				// Built lazily. Unity's null check is also true after the texture is destroyed, so
				// it would be rebuilt.
				if (glow == null)
					glow = Radial("Fx Glow",
						stops:  new[] { 0f,   0.18f, 0.45f, 1f  },
						alphas: new[] { 1f,   0.68f, 0.18f, 0f  });
				return glow;
			}
		}

		public static Texture2D Shadow {
			get {
				if (shadow == null)
					shadow = Radial("Fx Shadow",
						stops:  new[] { 0f,  0.5f, 0.78f, 1f },
						alphas: new[] { 1f,  0.9f, 0.35f, 0f });
				return shadow;
			}
		}

		/// <summary>Hot core with a brighter ring around it – the flame of a thruster.</summary>
		public static Texture2D Nozzle {
			get {
				if (nozzle == null)
					nozzle = Radial("Fx Nozzle",
						stops:  new[] { 0f,   0.16f, 0.36f, 0.50f, 0.60f, 0.80f, 1f },
						alphas: new[] { 1f,   0.75f, 0.35f, 0.95f, 0.40f, 0.10f, 0f });
				return nozzle;
			}
		}

		/// <summary>An alpha-only disc whose falloff from the centre follows the given
		/// stops and alphas, interpolated linearly between them.</summary>
		private static Texture2D Radial(string name, float[] stops, float[] alphas) {
			// Linear, so the stored bytes are the alphas exactly as computed, without sRGB
			// decoding.
			var tex = new Texture2D(Size, Size, TextureFormat.Alpha8, mipChain: false, linear: true);
			tex.name       = name;
			tex.wrapMode   = TextureWrapMode.Clamp;
			tex.filterMode = FilterMode.Bilinear;
			tex.hideFlags  = HideFlags.DontSave;

			var pixels  = new byte[Size * Size];
			var centre  = Size * 0.5f;
			for (var y = 0; y < Size; y++)
			for (var x = 0; x < Size; x++) {
				var dx = x + 0.5f - centre;
				var dy = y + 0.5f - centre;
				// t is 0 at the centre and 1 at the middle of each edge. Corners reach about 1.41,
				// past the last stop, so they are 0.
				var t  = Mathf.Sqrt(dx * dx + dy * dy) / centre;
				pixels[y * Size + x] = (byte) Mathf.RoundToInt(Mathf.Clamp01(Sample(stops, alphas, t)) * 255f);
			}

			tex.SetPixelData(pixels, 0);
			// Frees the CPU copy; the pixels cannot be read back afterwards.
			tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			return tex;
		}

		/// <summary>
		/// Stops must be ascending and paired one to one with values. Any t past the last stop
		/// returns the last value.
		/// </summary>
		private static float Sample(float[] stops, float[] values, float t) {
			if (t <= stops[0]) return values[0];
			for (var i = 1; i < stops.Length; i++) {
				if (t > stops[i]) continue;
				// For example, Glow at t = 0.3 lies between stops 0.18 and 0.45. k is 0.444, so
				// the alpha is 0.68 − 0.5 × 0.444 ≈ 0.458.
				var k = (t - stops[i - 1]) / (stops[i] - stops[i - 1]);
				return values[i - 1] + (values[i] - values[i - 1]) * k;
			}
			return values[values.Length - 1];
		}
	}
}
