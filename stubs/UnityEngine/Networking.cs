// Stand-in for the Unity engine API (UnityEngine.Networking): UnityWebRequest handed on to HttpClient (file:// URLs
// read from disk); the request completes on the frame loop, as in Unity. Asset bundles cannot be read here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbHEAD = "HEAD", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient http = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(10) }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation op;
        long received;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        internal UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer());

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public void Dispose()
        {
            cancel.Cancel();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            var task = Task.Run(Perform);
            op.ready = () => task.IsCompleted;
            Loop.Track(op);
            return op;
        }

        async Task Perform()
        {
            try
            {
                var target = new Uri(url, UriKind.RelativeOrAbsolute);
                if (!target.IsAbsoluteUri || target.IsFile) { ReadFile(target.IsAbsoluteUri ? target.LocalPath : url); return; }
                using var timer = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                using var both = CancellationTokenSource.CreateLinkedTokenSource(timer.Token, cancel.Token);
                using var req = new HttpRequestMessage(new HttpMethod(method), target);
                foreach (var h in headers)
                    req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                try
                {
                    using var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, both.Token).ConfigureAwait(false);
                    responseCode = (long)resp.StatusCode;
                    var heads = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers) heads[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) heads[h.Key] = string.Join(", ", h.Value);
                    responseHeaders = heads;
                    downloadHandler?.Begin();
                    using (var body = await resp.Content.ReadAsStreamAsync(both.Token).ConfigureAwait(false))
                    {
                        var buf = new byte[81920];
                        int n;
                        while ((n = await body.ReadAsync(buf, both.Token).ConfigureAwait(false)) > 0)
                        {
                            downloadHandler?.Receive(buf, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    downloadHandler?.Complete(true);
                    if (responseCode >= 400) Finish(Result.ProtocolError, $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}");
                    else Finish(Result.Success, null);
                }
                catch (OperationCanceledException) when (timer.IsCancellationRequested) { downloadHandler?.Complete(false); Finish(Result.ConnectionError, "Request timeout"); }
                catch (OperationCanceledException) { downloadHandler?.Complete(false); Finish(Result.ConnectionError, "Request aborted"); }
                catch (HttpRequestException e) { downloadHandler?.Complete(false); Finish(Result.ConnectionError, e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host"); }
                catch (IOException) { downloadHandler?.Complete(false); Finish(Result.ConnectionError, "Cannot connect to destination host"); }
            }
            catch (Exception e) { Finish(Result.DataProcessingError, e.Message); }
        }

        void ReadFile(string path)
        {
            if (!File.Exists(path)) { responseCode = 0; Finish(Result.ConnectionError, "Cannot connect to destination host"); return; }
            var bytes = File.ReadAllBytes(path);
            downloadHandler?.Begin();
            downloadHandler?.Receive(bytes, bytes.Length);
            Interlocked.Add(ref received, bytes.Length);
            downloadHandler?.Complete(true);
            responseCode = 200;
            Finish(Result.Success, null);
        }

        void Finish(Result r, string err) { error = err; result = r; isDone = true; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }
        public virtual byte[] data => null;
        public virtual string text { get { var d = data; return d == null ? null : System.Text.Encoding.UTF8.GetString(d); } }
        public string error { get; protected set; }
        internal virtual void Begin() { }
        internal abstract void Receive(byte[] buffer, int count);
        internal virtual void Complete(bool ok) { isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();
        internal override void Receive(byte[] b, int count) { lock (buffer) buffer.Write(b, 0, count); }
        public override byte[] data { get { lock (buffer) return buffer.ToArray(); } }
        public static string GetContent(UnityWebRequest www) => www.downloadHandler.text;
    }

    /// <summary>Writes the body to a file; an aborted or failed download leaves no file when removeFileOnAbort.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        public DownloadHandlerFile(string path) { this.path = path; }
        /// <summary>
        /// The append flag is ignored in this stub: Begin always opens the file with
        /// FileMode.Create, so an existing file is overwritten. In Unity, passing true appends the
        /// downloaded body to the end of the existing file.
        /// </summary>
        public DownloadHandlerFile(string path, bool append) { this.path = path; }
        public bool removeFileOnAbort { get; set; }
        internal override void Begin() { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); file = new FileStream(path, FileMode.Create, FileAccess.Write); }
        internal override void Receive(byte[] b, int count) => file.Write(b, 0, count);
        internal override void Complete(bool ok)
        {
            file?.Dispose(); file = null;
            if (!ok && removeFileOnAbort && File.Exists(path)) File.Delete(path);
            base.Complete(ok);
        }
        public override byte[] data => null;
        public override string text => null;
        public override void Dispose() { file?.Dispose(); }
    }

    public struct DownloadedTextureParams
    {
        public bool readable, mipmapChain, linearColorSpace;
        public static DownloadedTextureParams Default => new DownloadedTextureParams { readable = true, mipmapChain = true };
    }

    /// <summary>The picture's size is read from its header; the pixels stay blank (see Texture2D.LoadImage).</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();
        readonly DownloadedTextureParams parms;
        Texture2D made;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { parms = DownloadedTextureParams.Default; parms.readable = readable; }
        public DownloadHandlerTexture(DownloadedTextureParams p) { parms = p; }
        internal override void Receive(byte[] b, int count) { lock (buffer) buffer.Write(b, 0, count); }
        public override byte[] data { get { lock (buffer) return buffer.ToArray(); } }
        public Texture2D texture
        {
            get
            {
                if (made != null) return made;
                var t = new Texture2D(2, 2, TextureFormat.RGBA32, parms.mipmapChain, parms.linearColorSpace);
                if (!t.LoadImage(data)) { error = "Failed to decode texture"; return null; }
                return made = t;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();
        /// <summary>
        /// Both arguments are dropped in this stub, so the CRC is never checked against the
        /// downloaded data. In Unity, a nonzero crc is compared with the bundle, and a mismatch
        /// makes the request fail.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        internal override void Receive(byte[] b, int count) { lock (buffer) buffer.Write(b, 0, count); }
        public override byte[] data { get { lock (buffer) return buffer.ToArray(); } }
        /// <summary>No Unity asset bundle can be read here: always null, with the reason in error.</summary>
        public AssetBundle assetBundle { get { error = "Asset bundles are not supported by the engine stand-in"; return null; } }
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, DownloadedTextureParams.Default);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { var p = DownloadedTextureParams.Default; p.readable = !nonReadable; return GetTexture(uri, p); }
        public static UnityWebRequest GetTexture(string uri, DownloadedTextureParams parameters)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(parameters));
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc));
    }
}

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
        public Object[] allAssets { get; internal set; } = Array.Empty<Object>();
    }
    /// <summary>Never made by the stand-in (see DownloadHandlerAssetBundle); present for the callers' types.</summary>
    public sealed class AssetBundle : Object
    {
        AssetBundle() { }
        /// <summary>
        /// This stub returns a request that is already finished and holds no assets, whatever T is.
        /// In Unity, the request loads every asset of type T in the bundle.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { var r = new AssetBundleRequest(); r.Finish(); return r; }
        public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
    }
}
