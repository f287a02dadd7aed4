/*
 * Rebuilds the materials of an imported hull on the hull lit shader. Convert walks every renderer
 * beneath a root, inactive ones included, and sends each unconverted source material through ToLit
 * once, caching the result so renderers that shared a source keep sharing its replacement. ToLit
 * reads glTF importer properties when the source has baseColorFactor and otherwise hands off to
 * FromUnity, which reads Standard or URP names instead. Both paths clamp metalness and roughness
 * to the same limits and move any render queue above 2450 back to 2000. CopyTexture carries a
 * texture and its tiling across and reports whether it did, which decides whether the normal and
 * occlusion settings follow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Fx {
	/// <summary>Makes an imported glTF hull answer to our lighting: each material is rebuilt
	/// on the hull lit shader, reading either the glTF properties or, failing those, the
	/// Unity Standard/URP ones.</summary>
	public static class GltfMaterials {
		/// <summary>Metalness is only ever pulled down to this.</summary>
		public const float MaxMetalness = 0.12f;

		/// <summary>Roughness is never allowed below this.</summary>
		public const float MinRoughness = 0.42f;

		public static Material ToLit(Material source) {
			var m = new Material(FxGlobals.HullLitShader);
			m.name       = source != null ? source.name : "Fx Lit";
			// DontSave keeps the material out of saved scenes and out of UnloadUnusedAssets, so
			// whoever ends up holding it has to destroy it.
			m.hideFlags  = HideFlags.DontSave;

			// A null source yields the bare material with the shader's defaults, named "Fx Lit".
			if (source == null) return m;

			// Not a glTF material: read the Unity shader's properties instead.
			if (!source.HasProperty(BaseColorFactor))
				return FromUnity(source, m);

			// The glTF factor is converted to linear before it is written as a vector.
			var colour = source.HasProperty(BaseColorFactor) ? source.GetColor(BaseColorFactor).linear : Color.white;
			m.SetVector(BaseColorId, colour);

			CopyTexture(source, m, BaseColorTexture, BaseColorTextureSt, "_BaseMap");

			// Absent factors default as glTF does: metallic 0, roughness 1. Clamping then gives
			// metallic 0.9 → 0.12 and roughness 0.2 → 0.42, while roughness 0.7 is left as is.
			var metallic  = source.HasProperty(MetallicFactor)  ? source.GetFloat(MetallicFactor)  : 0f;
			var roughness = source.HasProperty(RoughnessFactor) ? source.GetFloat(RoughnessFactor) : 1f;
			m.SetFloat("_Metallic",  Mathf.Min(metallic, MaxMetalness));
			m.SetFloat("_Roughness", Mathf.Clamp(roughness, MinRoughness, 1f));

			CopyTexture(source, m, MrTexture, MrTextureSt, "_MetallicRoughnessMap");

			// The normal keyword is enabled only when a normal texture was actually copied;
			// without a scale property the shader's default scale stays.
			if (CopyTexture(source, m, NormalTexture, NormalTextureSt, "_NormalMap")) {
				m.EnableKeyword("_NORMALMAP");
				if (source.HasProperty(NormalScale))
					m.SetFloat("_NormalScale", source.GetFloat(NormalScale));
			}

			// With an occlusion texture but no strength property, the strength is set to 1.
			if (CopyTexture(source, m, OcclusionTexture, OcclusionTextureSt, "_OcclusionMap"))
				m.SetFloat("_OcclusionStrength",
					source.HasProperty(OcclusionStrength) ? source.GetFloat(OcclusionStrength) : 1f);

			// The factor is scaled by the per-name multiplier, so (1, 0.5, 0) on a material named
			// "Glow" becomes (2, 1, 0); unlisted names get 1. The alpha is always written as 1.
			var emissive = source.HasProperty(EmissiveFactor) ? source.GetColor(EmissiveFactor) : Color.black;
			var strength = GltfEmissiveStrength.Of(source.name);
			m.SetVector(EmissionId, new Vector4(emissive.r * strength, emissive.g * strength,
				emissive.b * strength, 1f));
			CopyTexture(source, m, EmissiveTexture, EmissiveTextureSt, "_EmissionMap");

			// Cutoff and culling are copied only when present, leaving the shader defaults
			// otherwise; glTF's _CullMode lands in the lit shader's _Cull.
			if (source.HasProperty(AlphaCutoff)) m.SetFloat("_AlphaCutoff", source.GetFloat(AlphaCutoff));
			if (source.HasProperty(CullMode))    m.SetFloat("_Cull",        source.GetFloat(CullMode));

			// Queues up to 2450 (Unity's AlphaTest) are kept; anything later, such as Transparent
			// at 3000, drops to Geometry at 2000.
			m.renderQueue = source.renderQueue <= 2450 ? source.renderQueue : 2000;
			return m;
		}

		private static Material FromUnity(Material source, Material m) {
			// URP's _BaseColor is tried before Standard's _Color, then white; either way the
			// colour is linearised as on the glTF path.
			var colour = source.HasProperty(UnityBaseColor) ? source.GetColor(UnityBaseColor)
			             : source.HasProperty(UnityColor)   ? source.GetColor(UnityColor)
			             : Color.white;
			m.SetVector(BaseColorId, colour.linear);

			// _MainTex is used only when _BaseMap is missing or empty.
			if (!CopyTexture(source, m, UnityBaseMap, UnityBaseMapSt, "_BaseMap"))
				CopyTexture(source, m, UnityMainTex, UnityMainTexSt, "_BaseMap");

			var metallic   = source.HasProperty(UnityMetallic)   ? source.GetFloat(UnityMetallic)   : 0f;
			// Roughness is 1 − smoothness: smoothness 0.9 → 0.1 → clamped to 0.42, 0.3 → 0.7, and
			// with neither property present → 1.
			var smoothness = source.HasProperty(UnitySmoothness) ? source.GetFloat(UnitySmoothness)
			               : source.HasProperty(UnityGlossiness) ? source.GetFloat(UnityGlossiness) : 0f;
			m.SetFloat("_Metallic",  Mathf.Min(metallic, MaxMetalness));
			m.SetFloat("_Roughness", Mathf.Clamp(1f - smoothness, MinRoughness, 1f));

			if (CopyTexture(source, m, UnityBumpMap, UnityBumpMapSt, "_NormalMap")) {
				m.EnableKeyword("_NORMALMAP");
				if (source.HasProperty(UnityBumpScale))
					m.SetFloat("_NormalScale", source.GetFloat(UnityBumpScale));
			}

			if (CopyTexture(source, m, UnityOcclusionMap, UnityOcclusionMapSt, "_OcclusionMap"))
				m.SetFloat("_OcclusionStrength",
					source.HasProperty(UnityOcclusionStrength) ? source.GetFloat(UnityOcclusionStrength) : 1f);

			// Emission counts only when the _EMISSION keyword is on; this path applies no per-name
			// multiplier.
			var emissive = source.IsKeywordEnabled("_EMISSION") && source.HasProperty(UnityEmissionColor)
				? source.GetColor(UnityEmissionColor) : Color.black;
			m.SetVector(EmissionId, new Vector4(emissive.r, emissive.g, emissive.b, 1f));
			// The emission map is copied only when some emission channel is above zero.
			if (emissive.maxColorComponent > 0f)
				CopyTexture(source, m, UnityEmissionMap, UnityEmissionMapSt, "_EmissionMap");

			if (source.HasProperty(UnityCull)) m.SetFloat("_Cull", source.GetFloat(UnityCull));
			m.renderQueue = source.renderQueue <= 2450 ? source.renderQueue : 2000;
			return m;
		}

		/// <summary>
		/// Returns false, leaving the target untouched, when the source lacks the slot or holds no
		/// texture in it. The tiling and offset vector goes across under toName + "_ST".
		/// </summary>
		private static bool CopyTexture(Material from, Material to, int texId, int stId, string toName) {
			if (!from.HasProperty(texId)) return false;
			var tex = from.GetTexture(texId);
			if (tex == null) return false;
			to.SetTexture(toName, tex);
			if (from.HasProperty(stId)) to.SetVector(toName + "_ST", from.GetVector(stId));
			return true;
		}

		/// <summary>Swaps the renderers' materials below <paramref name="root"/> for converted
		/// ones, in place; each source material converts once per call.
		/// <paramref name="dress"/>, when given, receives each freshly built material with
		/// the source material's name before it is assigned.</summary>
		public static void Convert(GameObject root, Action<string, Material> dress = null) {
			// The cache lives for one call only: sharing is kept within this root, but another
			// call builds fresh materials for its own sources.
			var map = new Dictionary<Material, Material>();
			foreach (var renderer in root.GetComponentsInChildren<Renderer>(true)) {
				// sharedMaterials hands back a copy, so edits reach the renderer only through the
				// reassignment at the end; renderers with nothing converted are not reassigned.
				var materials = renderer.sharedMaterials;
				var changed   = false;
				for (var i = 0; i < materials.Length; i++) {
					var source = materials[i];
					// Materials already on the hull lit shader are skipped, so running Convert
					// again on the same root leaves converted slots alone.
					if (source == null || source.shader == FxGlobals.HullLitShader) continue;
					Material converted;
					if (!map.TryGetValue(source, out converted)) {
						converted = ToLit(source);
						// dress runs once per source material, before any slot receives the
						// result, so its changes reach every slot sharing that source.
						if (dress != null) dress(source.name, converted);
						map[source]  = converted;
					}
					materials[i] = converted;
					changed      = true;
				}
				if (changed) renderer.sharedMaterials = materials;
			}
		}

		/// <summary>
		/// glTF importer names, read only from the source material.
		/// </summary>
		private static readonly int BaseColorFactor       = Shader.PropertyToID("baseColorFactor");
		private static readonly int BaseColorTexture      = Shader.PropertyToID("baseColorTexture");
		private static readonly int BaseColorTextureSt    = Shader.PropertyToID("baseColorTexture_ST");
		private static readonly int MetallicFactor        = Shader.PropertyToID("metallicFactor");
		private static readonly int RoughnessFactor       = Shader.PropertyToID("roughnessFactor");
		private static readonly int MrTexture             = Shader.PropertyToID("metallicRoughnessTexture");
		private static readonly int MrTextureSt           = Shader.PropertyToID("metallicRoughnessTexture_ST");
		private static readonly int NormalTexture         = Shader.PropertyToID("normalTexture");
		private static readonly int NormalTextureSt       = Shader.PropertyToID("normalTexture_ST");
		private static readonly int NormalScale           = Shader.PropertyToID("normalTexture_scale");
		private static readonly int OcclusionTexture      = Shader.PropertyToID("occlusionTexture");
		private static readonly int OcclusionTextureSt    = Shader.PropertyToID("occlusionTexture_ST");
		private static readonly int OcclusionStrength     = Shader.PropertyToID("occlusionTexture_strength");
		private static readonly int EmissiveFactor        = Shader.PropertyToID("emissiveFactor");
		private static readonly int EmissiveTexture       = Shader.PropertyToID("emissiveTexture");
		private static readonly int EmissiveTextureSt     = Shader.PropertyToID("emissiveTexture_ST");
		private static readonly int AlphaCutoff           = Shader.PropertyToID("alphaCutoff");
		private static readonly int CullMode              = Shader.PropertyToID("_CullMode");
		/// <summary>
		/// Target-side IDs; BaseColorId and UnityBaseColor resolve to the same ID since both name
		/// _BaseColor.
		/// </summary>
		public  static readonly int BaseColorId           = Shader.PropertyToID("_BaseColor");
		public  static readonly int EmissionId            = Shader.PropertyToID("_Emission");
		public  static readonly int RimColourId           = Shader.PropertyToID("_RimColour");
		public  static readonly int RimStrengthId         = Shader.PropertyToID("_RimStrength");
		public  static readonly int RimPowerId            = Shader.PropertyToID("_RimPower");
		public  static readonly int BodyLiftId            = Shader.PropertyToID("_BodyLift");
		public  static readonly int RimSectorId           = Shader.PropertyToID("_RimSector");
		/// <summary>
		/// Standard and URP names, read by FromUnity.
		/// </summary>
		private static readonly int UnityColor            = Shader.PropertyToID("_Color");
		private static readonly int UnityBaseColor        = Shader.PropertyToID("_BaseColor");
		private static readonly int UnityMainTex          = Shader.PropertyToID("_MainTex");
		private static readonly int UnityMainTexSt        = Shader.PropertyToID("_MainTex_ST");
		private static readonly int UnityBaseMap          = Shader.PropertyToID("_BaseMap");
		private static readonly int UnityBaseMapSt        = Shader.PropertyToID("_BaseMap_ST");
		private static readonly int UnityMetallic         = Shader.PropertyToID("_Metallic");
		private static readonly int UnityGlossiness       = Shader.PropertyToID("_Glossiness");
		private static readonly int UnitySmoothness       = Shader.PropertyToID("_Smoothness");
		private static readonly int UnityBumpMap          = Shader.PropertyToID("_BumpMap");
		private static readonly int UnityBumpMapSt        = Shader.PropertyToID("_BumpMap_ST");
		private static readonly int UnityBumpScale        = Shader.PropertyToID("_BumpScale");
		private static readonly int UnityOcclusionMap     = Shader.PropertyToID("_OcclusionMap");
		private static readonly int UnityOcclusionMapSt   = Shader.PropertyToID("_OcclusionMap_ST");
		private static readonly int UnityOcclusionStrength = Shader.PropertyToID("_OcclusionStrength");
		private static readonly int UnityEmissionColor    = Shader.PropertyToID("_EmissionColor");
		private static readonly int UnityEmissionMap      = Shader.PropertyToID("_EmissionMap");
		private static readonly int UnityEmissionMapSt    = Shader.PropertyToID("_EmissionMap_ST");
		private static readonly int UnityCull             = Shader.PropertyToID("_Cull");
	}
}
