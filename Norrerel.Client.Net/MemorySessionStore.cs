/*
 * Backs ISessionStore with a plain dictionary, so a missing key reads as null, which
 * SessionStorage treats as nothing stored.
 */
using System.Collections.Generic;

namespace Norrerel.Client.Net
{
    /// <summary>ISessionStore held in memory only; nothing survives the process.</summary>
    public sealed class MemorySessionStore : ISessionStore
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public void Set(string key, string value)
        {
            // Setting an existing key replaces its value.
            values[key] = value;
        }

        public void Remove(string key)
        {
            values.Remove(key);
        }
    }
}
