/*
 * Keeps the catalogue of backdrop pictures with their colour data, plus the shaders and materials
 * assigned to this asset, and loads backdrop textures on demand from the streaming assets folder.
 * Requests for a name share one download: callers are queued per name and all get the same
 * texture, or null on failure, when it arrives. Loaded backdrops sit in a small
 * least-recently-used cache limited by picture count and total pixels. Where a device uses the
 * full-size file, a smaller phone copy can be fetched first as a preview, which is dropped once
 * the full backdrop is delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Norrerel.Client.World
{
    [CreateAssetMenu(menuName = "Norrerel/Environment Library", fileName = "EnvironmentLibrary")]
    public sealed class EnvironmentLibrary : ScriptableObject
    {
        [Serializable]
        public struct BackdropEntry
        {
            public string name;
            public string file;
            public string mobileFile;
            public int width;
            public int height;

            public string FileForDevice
            {
                get
                {
                    // Uses the phone copy only if one exists and the device is mobile or the
                    // larger side exceeds the GPU limit. For example, a 16384x8192 entry on a
                    // desktop with maxTextureSize 8192 gets mobileFile, while a 4096x2048 one gets
                    // file.
                    if (string.IsNullOrEmpty(mobileFile) ||
                        !(Application.isMobilePlatform ||
                          Mathf.Max(width, height) > SystemInfo.maxTextureSize)) return file;
                    return mobileFile;
                }
            }

            private const bool WebPhoneCopy = false;

            public Color meanColour;
            public Color darkColour;
            public Color accentColour;
            public float busy;
            public bool analysed;
            public Texture2D thumbnail;
        }

        /// <summary>
        /// Shared static reference to a library instance; nothing in this class assigns it.
        /// </summary>
        public static EnvironmentLibrary Active;

        /// <summary>
        /// Caps the cache at three backdrops; KeepPixels also evicts once more than two are held
        /// and their combined width times height exceeds 44,000,000.
        /// </summary>
        public const int KeepPictures = 3;
        public const long KeepPixels = 44000000;

        public Shader nebula;
        public Shader backdrop;
        public Shader planetGround;
        public Shader depthStars;
        public Shader depthRocks;
        public Shader sectorWall;
        public Shader groundGlow;
        public Shader magicZone;
        public Shader magicZoneLabel;
        public Shader toneInverseBuild;
        public Shader starSprite;

        public Material stationHull;
        public Material stationDark;
        public Material stationGlass;
        public Material stationGlow;
        public Material stationLit;
        public Material stationSolar;

        /// <summary>
        /// Catalogue that Find scans in order; the first entry with a matching name is the one
        /// used.
        /// </summary>
        public BackdropEntry[] backdrops = Array.Empty<BackdropEntry>();

        /// <summary>
        /// Full backdrops by name; entries are added only through Keep, which also maintains
        /// recent.
        /// </summary>
        [NonSerialized] private readonly Dictionary<string, Texture2D> loaded = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Names in least-recently-used order, oldest first, which is the order Keep evicts them.
        /// </summary>
        [NonSerialized] private readonly List<string> recent = new List<string>();
        /// <summary>
        /// Callbacks waiting on a full backdrop load, keyed by name; a key exists only while a load
        /// is in flight.
        /// </summary>
        [NonSerialized] private readonly Dictionary<string, List<Action<Texture2D>>> pending =
            new Dictionary<string, List<Action<Texture2D>>>();
        [NonSerialized] private readonly Dictionary<string, Texture2D> previews = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Callbacks waiting on a preview download, keyed by name, so one request serves several
        /// callers.
        /// </summary>
        [NonSerialized] private readonly Dictionary<string, List<Action<Texture2D>>> previewPending =
            new Dictionary<string, List<Action<Texture2D>>>();

        [NonSerialized] private readonly HashSet<string> prefetched = new HashSet<string>();
        /// <summary>
        /// Textures that came from asset bundles, which Release unloads with Resources.UnloadAsset
        /// instead of destroying.
        /// </summary>
        [NonSerialized] private readonly HashSet<Texture2D> fromBundle = new HashSet<Texture2D>();

        public void RequestPreview(string name, Action<Texture2D> done)
        {
            // Answers null when no preview is useful: unknown name, no phone copy, the device
            // already loads the phone copy as its main file, or the full backdrop is already
            // cached.
            if (!Find(name, out var entry) || string.IsNullOrEmpty(entry.mobileFile) ||
                entry.FileForDevice == entry.mobileFile || loaded.ContainsKey(name))
            {
                done?.Invoke(null);
                return;
            }

            // The null check also skips a cached preview whose Unity object has been destroyed.
            if (previews.TryGetValue(name, out var have) && have != null)
            {
                done?.Invoke(have);
                return;
            }

            if (previewPending.TryGetValue(name, out var queue))
            {
                queue.Add(done);
                return;
            }

            previewPending[name] = new List<Action<Texture2D>> {done};

            var parms = DownloadedTextureParams.Default;
            parms.mipmapChain = true;
            parms.linearColorSpace = false;
            parms.readable = false;
            var request = UnityWebRequestTexture.GetTexture(Url(entry.mobileFile), parms);
            // The preview is stored only if the full backdrop has not arrived meanwhile; otherwise
            // waiters get null.
            request.SendWebRequest().completed += _ =>
            {
                Texture2D texture = null;
                if (request.result == UnityWebRequest.Result.Success && !loaded.ContainsKey(name))
                {
                    texture = DownloadHandlerTexture.GetContent(request);
                    texture.name = "Backdrop preview " + name;
                    texture.wrapMode = TextureWrapMode.Clamp;
                    previews[name] = texture;
                }

                request.Dispose();

                // The queue is removed before callbacks run, so a callback that calls
                // RequestPreview again starts a new request instead of changing the list being
                // looped over.
                var waiting = previewPending[name];
                previewPending.Remove(name);
                foreach (var callback in waiting)
                {
                    // Each callback is guarded so one exception is logged without stopping the
                    // rest.
                    try { callback?.Invoke(texture); }
                    catch (Exception exception) { Debug.LogException(exception); }
                }
            };
        }

        /// <summary>
        /// Removes and releases the preview for a name, if one is held.
        /// </summary>
        private void DropPreview(string name)
        {
            if (!previews.TryGetValue(name, out var preview)) return;

            previews.Remove(name);
            Release(preview);
        }

        public void Prefetch(string name)
        {
            if (string.IsNullOrEmpty(name) || loaded.ContainsKey(name) || pending.ContainsKey(name) ||
                !prefetched.Add(name)) return;

            Find(name, out _);
        }

        private static string WebFormat() => null;

        /// <summary>
        /// Returns false, letting the caller fall back to RequestPicture, when there is no format
        /// or no phone copy. Once started, every failure path calls RequestPicture, which reuses
        /// the existing pending queue, so waiting callers are still answered.
        /// </summary>
        private bool RequestWebBundle(string name, BackdropEntry entry)
        {
            var format = WebFormat();
            if (format == null || string.IsNullOrEmpty(entry.mobileFile)) return false;

            var url = Url("Backdrops/web/" + format + "/" + name.ToLowerInvariant());
            var started = Time.realtimeSinceStartup;
            var request = UnityWebRequestAssetBundle.GetAssetBundle(url);
            request.SendWebRequest().completed += _ =>
            {
                AssetBundle bundle = null;
                if (request.result == UnityWebRequest.Result.Success)
                    bundle = DownloadHandlerAssetBundle.GetContent(request);
                var bytes = request.downloadedBytes;
                if (bundle == null)
                {
                    Debug.LogWarning("[env] backdrop " + name + " bundle failed: " + request.error +
                                     " (" + url + "); the phone copy instead");
                    request.Dispose();
                    RequestPicture(name, entry);
                    return;
                }

                request.Dispose();
                var load = bundle.LoadAllAssetsAsync<Texture2D>();
                load.completed += __ =>
                {
                    var texture = load.allAssets.Length > 0 ? load.allAssets[0] as Texture2D : null;
                    bundle.Unload(false);        // The texture is ours now; free the container.
                    if (texture == null)
                    {
                        Debug.LogWarning("[env] backdrop " + name + " bundle had no texture; the phone copy instead");
                        RequestPicture(name, entry);
                        return;
                    }

                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.anisoLevel = 16;
                    // Recorded so Release later frees this texture as a bundle asset.
                    fromBundle.Add(texture);
                    Keep(name, texture);
                    Debug.Log($"[env] backdrop {name} ({format}) loaded in " +
                              $"{(Time.realtimeSinceStartup - started) * 1000f:0} ms " +
                              $"({bytes / 1024ul} KB, {texture.width}x{texture.height}, {texture.format}, {texture.mipmapCount} mips)");
                    Deliver(name, texture);
                };
            };
            return true;
        }

        /// <summary>
        /// True for any catalogued name, loaded or not.
        /// </summary>
        public bool Has(string name) => Find(name, out _);

        /// <summary>
        /// Returns the entry's serialized thumbnail, or null for an unknown name.
        /// </summary>
        public Texture2D Thumbnail(string name) => Find(name, out var entry) ? entry.thumbnail : null;

        /// <summary>
        /// Succeeds only when the entry exists and its analysed flag is set, so the colour fields
        /// are meaningful.
        /// </summary>
        public bool TryGetTones(string name, out BackdropEntry tones) =>
            Find(name, out tones) && tones.analysed;

        /// <summary>
        /// On a miss the colour is the default (all zero) and the result is false.
        /// </summary>
        public bool TryGetMeanColour(string name, out Color meanColour)
        {
            var found = Find(name, out var entry);
            meanColour = entry.meanColour;
            return found;
        }

        /// <summary>
        /// Returns a cached texture and marks it recently used. In play mode an uncached backdrop
        /// gives false and is left to RequestBackdrop; in edit mode it is read from disk
        /// synchronously and cached.
        /// </summary>
        public bool TryGetBackdrop(string name, out Texture2D texture, out Color meanColour)
        {
            texture = null;
            if (!Find(name, out var entry))
            {
                meanColour = default;
                return false;
            }

            meanColour = entry.meanColour;
            if (loaded.TryGetValue(name, out texture) && texture != null)
            {
                Touch(name);
                return true;
            }

            if (!Application.isPlaying)
            {
                texture = LoadNow(entry);
                if (texture != null) Keep(name, texture);
            }

            return texture != null;
        }

        /// <summary>
        /// Calls back immediately for a cached or unknown name, joins an existing queue if a load
        /// is in flight, and otherwise creates the queue before starting the load so later callers
        /// are added to it.
        /// </summary>
        public void RequestBackdrop(string name, Action<Texture2D> done)
        {
            if (TryGetBackdrop(name, out var texture, out _))
            {
                done?.Invoke(texture);
                return;
            }

            if (!Find(name, out var entry))
            {
                done?.Invoke(null);
                return;
            }

            if (pending.TryGetValue(name, out var waiting))
            {
                waiting.Add(done);
                return;
            }

            pending[name] = new List<Action<Texture2D>> {done};

            if (RequestWebBundle(name, entry)) return;

            RequestPicture(name, entry);
        }

        /// <summary>
        /// Downloads the device-appropriate file as a mipmapped sRGB texture that is not
        /// CPU-readable, caches it on success, and delivers the texture or null to every waiter.
        /// </summary>
        private void RequestPicture(string name, BackdropEntry entry)
        {
            var parms = DownloadedTextureParams.Default;
            parms.mipmapChain = true;
            parms.linearColorSpace = false;
            parms.readable = false;
            var request = UnityWebRequestTexture.GetTexture(Url(entry.FileForDevice), parms);
            var started = Time.realtimeSinceStartup;
            request.SendWebRequest().completed += _ =>
            {
                Texture2D texture = null;
                if (request.result == UnityWebRequest.Result.Success)
                {
                    texture = DownloadHandlerTexture.GetContent(request);
                    texture.name = "Backdrop " + name;
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.anisoLevel = 16;
                    Keep(name, texture);
                    Debug.Log($"[env] backdrop {name} loaded in {(Time.realtimeSinceStartup - started) * 1000f:0} ms " +
                              $"({request.downloadedBytes / 1024ul} KB, {texture.width}x{texture.height}, {texture.mipmapCount} mips)");
                }
                else
                {
                    Debug.LogWarning("[env] backdrop " + name + " failed: " + request.error + " (" + request.url + ")");
                }

                request.Dispose();
                Deliver(name, texture);
            };
        }

        /// <summary>
        /// Empties the pending queue for the name before invoking callbacks, for the same re-entry
        /// reason as the preview queue; a failed load delivers null to all of them.
        /// </summary>
        private void Deliver(string name, Texture2D texture)
        {
            if (!pending.TryGetValue(name, out var waiting)) return;

            pending.Remove(name);
            foreach (var callback in waiting)
            {
                try { callback?.Invoke(texture); }
                catch (Exception exception) { Debug.LogException(exception); }
            }

            // The preview stays up until the backdrop itself is there.
            if (texture != null) DropPreview(name);
        }

        /// <summary>
        /// Linear scan by exact name; on a miss entry is default, so its colours are zero and
        /// thumbnail null.
        /// </summary>
        private bool Find(string name, out BackdropEntry entry)
        {
            foreach (var candidate in backdrops)
                if (candidate.name == name)
                {
                    entry = candidate;
                    return true;
                }

            entry = default;
            return false;
        }

        /// <summary>
        /// A different texture already cached under the same name is released first. The new name
        /// is touched to the end of recent, so eviction takes older names. For example, with two
        /// 4096x4096 backdrops held (33.5M pixels), adding a third gives 50.3M, over 44M with three
        /// held, so the oldest is evicted and two remain.
        /// </summary>
        private void Keep(string name, Texture2D texture)
        {
            if (loaded.TryGetValue(name, out var existing) && existing != null && existing != texture)
                Release(existing);

            loaded[name] = texture;
            Touch(name);

            while (recent.Count > KeepPictures || (recent.Count > 2 && KeptPixels() > KeepPixels))
            {
                var oldest = recent[0];
                recent.RemoveAt(0);
                if (loaded.TryGetValue(oldest, out var spent)) Release(spent);
                loaded.Remove(oldest);
            }
        }

        /// <summary>
        /// Sums width times height over cached textures as a long so large sizes cannot overflow
        /// int.
        /// </summary>
        private long KeptPixels()
        {
            long total = 0;
            foreach (var texture in loaded.Values) if (texture != null) total += (long) texture.width * texture.height;
            return total;
        }

        /// <summary>
        /// Moves the name to the end of recent, adding it if absent.
        /// </summary>
        private void Touch(string name)
        {
            recent.Remove(name);
            recent.Add(name);
        }

        /// <summary>
        /// Bundle textures are unloaded as assets. Others are destroyed, immediately in edit mode,
        /// where deferred Destroy cannot be used.
        /// </summary>
        private void Release(Texture2D texture)
        {
            if (texture == null) return;
            if (fromBundle.Remove(texture))
            {
                Resources.UnloadAsset(texture);
                return;
            }
            if (Application.isPlaying) Destroy(texture);
            else DestroyImmediate(texture);
        }

        /// <summary>
        /// Releases every cached full backdrop and resets the recency list.
        /// </summary>
        private void OnDisable()
        {
            foreach (var texture in loaded.Values) Release(texture);
            loaded.Clear();
            recent.Clear();
        }

        /// <summary>
        /// Where streamingAssetsPath is already a URL (it contains "://"), the path is used as is;
        /// a plain file path is turned into a file URI for UnityWebRequest.
        /// </summary>
        private static string Url(string file)
        {
            var path = Application.streamingAssetsPath + "/" + file;
            return path.Contains("://") ? path : new Uri(path).AbsoluteUri;
        }

        /// <summary>
        /// Used only from TryGetBackdrop in edit mode. The 2x2 size is replaced by LoadImage, the
        /// true argument leaves the texture non-readable afterwards, and DontSave keeps the editor
        /// from saving it with a scene or asset.
        /// </summary>
        private static Texture2D LoadNow(BackdropEntry entry)
        {
            var path = Path.Combine(Application.streamingAssetsPath, entry.FileForDevice);
            if (!File.Exists(path)) return null;

            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true, false);
            texture.name = "Backdrop " + entry.name;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.anisoLevel = 16;
            texture.hideFlags = HideFlags.DontSave;
            texture.LoadImage(File.ReadAllBytes(path), true);
            return texture;
        }
    }
}
