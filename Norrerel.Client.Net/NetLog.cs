using System;

namespace Norrerel.Client.Net
{
    /// <summary>The transport's diagnostic channel, replaced by the engine at startup and called from
    /// anywhere the transport has to swallow an error. Standard output by default.</summary>
    public static class NetLog
    {
        /// <summary>
        /// A plain field so the engine can reassign it; the prefix marks messages from the
        /// transport.
        /// </summary>
        public static Action<string> Warn = message => Console.WriteLine("[net] " + message);
    }
}
