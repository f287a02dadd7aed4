using UnityEngine;

namespace Norrerel.Client.Net
{
    /// <summary>ISessionStore over PlayerPrefs, saving after every write. Failures are swallowed by
    /// SessionStorage, not here.</summary>
    public sealed class PlayerPrefsSessionStore : ISessionStore
    {
        public string Get(string key)
        {
            // HasKey comes first because GetString returns an empty string for a missing key; this
            // keeps null as the only absent answer.
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
        }

        public void Set(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            // Saving on every write means a value survives even if the process dies right after
            // Set.
            PlayerPrefs.Save();
        }

        public void Remove(string key)
        {
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }
    }
}
