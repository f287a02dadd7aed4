/*
 * A ScriptableObject asset that holds prefabs and animation clips by path and texture skins by
 * key, and looks each of them up through a dictionary built on first use. Find and Clips match
 * paths without regard to case, while skin keys must match exactly. Spawn instantiates the prefab
 * Find returns under a parent, or builds a capsule placeholder without a collider. ApplySkin
 * resolves its key through TryGetSkin and then swaps the base texture on a model's materials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.World
{
    [CreateAssetMenu(menuName = "Norrerel/Model Library")]
    public sealed class ModelLibrary : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public string path;
            public GameObject prefab;
            public AnimationClip[] clips;
        }

        [Serializable]
        public struct Skin
        {
            public string key;
            public Texture2D albedo;
            public Texture2D emission;
            public Texture replaces;
        }

        public List<Entry> entries = new List<Entry>();
        public List<Skin> skins = new List<Skin>();

        /// <summary>
        /// Paths already warned about, so each missing path logs only once; a null path is stored
        /// as "".
        /// </summary>
        readonly HashSet<string> missing = new HashSet<string>();
        /// <summary>
        /// Each cache below is filled on its first lookup and never rebuilt, so later edits to
        /// entries or skins are not seen.
        /// </summary>
        Dictionary<string, Skin> skinByKey;
        Dictionary<string, GameObject> byPath;
        Dictionary<string, AnimationClip[]> clipsByPath;

        public bool TryGetSkin(string key, out Skin skin)
        {
            skin = default;
            if (string.IsNullOrEmpty(key)) return false;
            if (skinByKey == null)
            {
                // Skins without a key or an albedo are skipped; a repeated key keeps the last
                // skin.
                skinByKey = new Dictionary<string, Skin>(StringComparer.Ordinal);
                foreach (var s in skins)
                    if (!string.IsNullOrEmpty(s.key) && s.albedo != null) skinByKey[s.key] = s;
            }
            return skinByKey.TryGetValue(key, out skin);
        }

        public void ApplySkin(GameObject model, string key)
        {
            if (model == null || !TryGetSkin(key, out var skin)) return;
            foreach (var renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                // These are shared materials, so a texture swap reaches every renderer using the
                // same material.
                foreach (var material in renderer.sharedMaterials)
                {
                    if (material == null) continue;
                    // _BaseMap wins over _MainTex; a material with neither is left alone.
                    string slot = material.HasProperty("_BaseMap") ? "_BaseMap" : material.HasProperty("_MainTex") ? "_MainTex" : null;
                    if (slot == null) continue;
                    // With replaces set, only materials currently showing that texture are
                    // swapped; otherwise every one is.
                    if (skin.replaces != null && material.GetTexture(slot) != skin.replaces) continue;
                    material.SetTexture(slot, skin.albedo);
                    if (skin.emission != null && material.HasProperty("_EmissionMap"))
                        material.SetTexture("_EmissionMap", skin.emission);
                }
            }
        }

        public IReadOnlyList<AnimationClip> Clips(string path)
        {
            if (string.IsNullOrEmpty(path)) return Array.Empty<AnimationClip>();
            if (clipsByPath == null)
            {
                // A path listed twice keeps its last entry's clips.
                clipsByPath = new Dictionary<string, AnimationClip[]>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in entries)
                    if (!string.IsNullOrEmpty(entry.path) && entry.clips != null) clipsByPath[entry.path] = entry.clips;
            }
            return clipsByPath.TryGetValue(path, out var clips) ? clips : Array.Empty<AnimationClip>();
        }

        public GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (byPath == null)
            {
                byPath = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in entries)
                    if (entry.prefab != null && !string.IsNullOrEmpty(entry.path)) byPath[entry.path] = entry.prefab;
            }
            return byPath.TryGetValue(path, out var prefab) ? prefab : null;
        }

        public GameObject Spawn(string path, Transform parent)
        {
            var prefab = Find(path);
            if (prefab != null) return Instantiate(prefab, parent, false);
            if (missing.Add(path ?? "")) Debug.LogWarning($"[models] no model for \"{path}\", using a placeholder");
            var placeholder = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            Destroy(placeholder.GetComponent<Collider>());
            placeholder.transform.SetParent(parent, false);
            // The capsule's default height is 2 and its width 1, so scale (3,4,3) makes it 8 long
            // and 3 wide, laid flat by the 90° turn.
            placeholder.transform.localRotation = Quaternion.Euler(90, 0, 0);
            placeholder.transform.localScale = new Vector3(3f, 4f, 3f);
            return placeholder;
        }
    }
}
