using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Net
{
    /// <summary>
    /// Where the game connects. The address differs per build and must be configurable rather
    /// than baked.
    /// </summary>
    public static class ServerAddress
    {
        /// <summary>The server's port for development and page-derived addresses.</summary>
        public const int DefaultPort = 8080;

        /// <summary>The hosted server a release build connects to by default.</summary>
        public const string ProductionHost = "norrerel.example";

        /// <summary>Runtime override, set by ServerSelect.</summary>
        public static string Override;

        /// <summary>
        /// Resolves where the game connects: the override first, then the command line
        /// (-offline, -net=URL / -net URL), then the VS_NET environment variable, and finally a
        /// local server for editor and development builds or the hosted one for release builds.
        /// </summary>
        public static string Resolve()
        {
            // The override beats even -offline; an empty string counts as unset.
            if (!string.IsNullOrEmpty(Override)) return Override;

            // The editor counts as development whatever the build settings say.
            bool development = Application.isEditor || Debug.isDebugBuild;
            string[] args;
            // GetCommandLineArgs throws where the platform has no command line; that is treated as
            // no arguments.
            try { args = Environment.GetCommandLineArgs(); }
            catch (Exception) { args = Array.Empty<string>(); }

            bool found;
            string fromArgs = FromArgs(args, out found);
            if (found) return fromArgs; // Null is offline, and deliberate about it.

            string envNet = Environment.GetEnvironmentVariable("VS_NET");
            // An empty VS_NET counts as unset, not as offline.
            if (!string.IsNullOrEmpty(envNet)) return envNet;

            return development ? DevelopmentUrl : ProductionUrl;
        }

        public static string ProductionUrl
        {
            get { return "wss://" + ProductionHost + "/play"; }
        }

        public static string DevelopmentUrl
        {
            get { return "ws://localhost:" + DefaultPort + "/play"; }
        }

        /// <summary>
        /// Where a game served from this page should connect. `offline` in the query means offline
        /// (null), `net=URL` names the server, and otherwise the page's own host is used, WSS for an
        /// HTTPS page and WS for any other; development builds use the default port. An unreadable
        /// page address falls back to the build default.
        /// </summary>
        public static string FromPage(string pageUrl, bool development)
        {
            Uri url;
            // A null page address ends up in the catch below, the same as any unreadable one.
            try { url = new Uri(pageUrl != null ? pageUrl : ""); }
            catch (Exception) { return development ? DevelopmentUrl : ProductionUrl; }
            Dictionary<string, string> query = ParseQuery(url.Query);

            // The key alone is enough: "?offline" with no value still means offline.
            if (query.ContainsKey("offline")) return null;
            string net;
            // An empty net= is ignored and falls through to the page's own host.
            if (query.TryGetValue("net", out net) && !string.IsNullOrEmpty(net)) return net;

            // Uri.Scheme is lower-case, so this exact comparison catches every HTTPS page.
            string scheme = url.Scheme == "https" ? "wss" : "ws";
            if (development)
            {
                // A page with no host, such as a file URI, falls back to loopback.
                string host = string.IsNullOrEmpty(url.Host) ? "127.0.0.1" : url.Host;
                return scheme + "://" + host + ":" + DefaultPort + "/play";
            }
            // Authority keeps any explicit port, so an HTTPS page on port 8443 yields wss on port
            // 8443.
            return scheme + "://" + url.Authority + "/play";
        }

        /// <summary>
        /// Command-line resolution, split out so the precedence order is testable without a process.
        /// Returns the address, or null when told to go offline; `found` says whether the command
        /// line decided at all, so a bare `-net` with no value falls through to the build default
        /// instead of meaning offline.
        /// </summary>
        public static string FromArgs(IReadOnlyList<string> args, out bool found)
        {
            found = false;
            if (args == null) return null;
            for (int i = 0; i < args.Count; i++)
            {
                string a = args[i];
                // Arguments are scanned left to right and the first deciding one wins: "-net A
                // -offline" connects to A.
                if (a == "-offline" || a == "--offline") { found = true; return null; }
                if (a == "-net" || a == "--net")
                {
                    // The next argument is taken as it stands, even if it is itself a flag such as
                    // "-offline".
                    if (i + 1 < args.Count) { found = true; return args[i + 1]; }
                    // A bare -net as the last argument decides nothing, and scanning goes on.
                    continue;
                }
                if (a.StartsWith("--net=", StringComparison.Ordinal) || a.StartsWith("-net=", StringComparison.Ordinal))
                {
                    found = true;
                    // Only the first '=' splits, so "-net=x=y" yields "x=y".
                    return a.Substring(a.IndexOf('=') + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// The page's query string, first occurrence winning. Values are percent-decoded.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            var out_ = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(query)) return out_;
            // Uri.Query keeps its leading '?', which is dropped before splitting.
            string[] pairs = (query[0] == '?' ? query.Substring(1) : query).Split('&');
            for (int i = 0; i < pairs.Length; i++)
            {
                string pair = pairs[i];
                // Skips the empty pieces left by "&&" or a trailing '&'.
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                // A name with no '=' maps to an empty value, which is enough for the "offline"
                // check in FromPage.
                string value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
                // The first occurrence wins: "net=a&net=b" gives "a".
                if (!out_.ContainsKey(name)) out_[name] = value;
            }
            return out_;
        }

        static string Unescape(string text)
        {
            // Swapping '+' before unescaping keeps "%2B" as a literal plus rather than a space.
            return Uri.UnescapeDataString(text.Replace('+', ' ')); // form data spells a space as '+'
        }
    }
}
