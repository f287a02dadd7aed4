using UnityEngine;
using Norrerel.Shared;

namespace Norrerel.Client.Net
{
    /// <summary>Wires NativeWebSocket and Unity's logging into the engine.</summary>
    public static class NetUnity
    {
        /// <summary>Runs at subsystem registration, before any scene loads, so a Session made in any
        /// scene's Awake already has its socket transport and its channel to the log.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Install()
        {
            // A factory, not an instance, so each connection gets its own fresh transport.
            Connection.DefaultTransport = () => new NativeWebSocketTransport();
            NetLog.Warn = message => Debug.LogWarning("[net] " + message);
        }

        /// <summary>The one way a scene connects to the world. Null offline — see ServerAddress.Resolve.</summary>
        /// <param name="url">Where to connect. Defaults to the resolved address.</param>
        public static Session CreateSession(MovementConfig config, string url = null)
        {
            url = url ?? ServerAddress.Resolve();
            // Offline: no session at all, so every caller must handle null.
            if (url == null) return null;
            // Install only reassigns the same two hooks, so running it again costs nothing and
            // sets them even if the load-time call did not run.
            Install();

            // The protocol freshness check before the account screen, and the page's visibility
            // for reconnects.
            return new Session(url, config, new PlayerPrefsSessionStore())
            {
                ProtocolProbe = Freshness.CheckProtocol,
                Hidden = PageVisibility.Hidden,
            };
        }
    }
}
