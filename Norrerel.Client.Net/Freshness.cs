using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    /// Does this build speak the same protocol as the server? The server's
    /// versions are read off its /health page and compared with the client's.
    public static class Freshness
    {
        /// The key of the release number on /health.
        public const string Release = "release";

        /// The server's protocol version, off /health. Null when the server
        /// does not answer or the answer cannot be read.
        public static void CheckProtocol(string socketUrl, Action<double?> done) => AskHealth(socketUrl, ParseHealthProtocol, done);
        public static void CheckRelease(string socketUrl, Action<double?> done) => AskHealth(socketUrl, ParseHealthRelease, done);

        private static void AskHealth(string socketUrl, Func<string, double?> read, Action<double?> done)
        {
            // An address that does not parse is reported as null without a request.
            string url = HealthUrl(socketUrl);
            if (url == null) { done(null); return; }
            UnityWebRequest request;
            try { request = UnityWebRequest.Get(url); }
            catch (Exception) { done(null); return; }
            // In seconds.
            request.timeout = 3;
            // A cached /health could report a version the server no longer runs.
            request.SetRequestHeader("Cache-Control", "no-store");
            // `done` runs exactly once on every path, and the request is disposed before it runs.
            request.SendWebRequest().completed += _ =>
            {
                double? value = null;
                try { if (request.result == UnityWebRequest.Result.Success) value = read(request.downloadHandler.text); }
                finally { request.Dispose(); }
                done(value);
            };
        }

        private static readonly Regex Mismatch = new Regex(@"protocol mismatch: server speaks v(\d+)");

        /// The socket address with the page back on it: `wss://host/play` to
        /// `https://host/health`.
        public static string HealthUrl(string socketUrl)
        {
            try
            {
                var uri = new Uri(socketUrl);
                // A trailing /play or /play/ becomes /health; any other path is kept as it is, and
                // the query is dropped.
                var u = new UriBuilder(uri)
                {
                    Scheme = uri.Scheme == "wss" ? "https" : "http",
                    Path = PlaySuffix.Replace(uri.AbsolutePath, "/health"),
                    Query = ""
                };
                // A default port is dropped, so the new scheme uses its own default; an explicit
                // port is kept.
                if (uri.IsDefaultPort) u.Port = -1;
                return u.Uri.ToString();
            }
            catch (Exception) { return null; }
        }

        /// The build number a mismatch is about, reported in the readout as
        /// `theirs`; a name instead means the server is mid-roll and the right
        /// rebuild has not landed yet.
        public static string MismatchVersion(string reason)
        {
            if (reason == null) return null;
            // Returns the `Release` key rather than a number.
            if (reason == "server updating") return Release;
            var m = Mismatch.Match(reason);
            // "protocol mismatch: server speaks v41" gives "41".
            return !m.Success ? null : m.Groups[1].Value;
        }

        public static double? ParseHealthProtocol(string body) => ParseHealthNumber(body, "protocol");
        public static double? ParseHealthRelease(string body) => ParseHealthNumber(body, Release);

        private static readonly Regex PlaySuffix = new Regex("/play/?$");

        /// <summary>
        /// Null for text that is not JSON, a root that is not an object, a missing key, or a value
        /// that is not a number.
        /// </summary>
        private static double? ParseHealthNumber(string body, string key)
        {
            try
            {
                using (var doc = JsonDocument.Parse(body))
                    return doc.RootElement.ValueKind == JsonValueKind.Object
                        && doc.RootElement.TryGetProperty(key, out var el) && el.ValueKind == JsonValueKind.Number
                        ? el.GetDouble() : (double?)null;
            }
            catch (Exception) { return null; }
        }

        /// True when the server reported a protocol version other than this
        /// build's.
        public static bool IsStale(double? serverProtocol)
        {
            // No answer (null) never counts as stale.
            return serverProtocol.HasValue && serverProtocol.Value != 40.0;
        }
    }
}
