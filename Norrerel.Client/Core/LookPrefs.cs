using UnityEngine;

namespace Norrerel.Client.Core
{
    /// <summary>
    /// The player's chosen look of the star portal, per device, in PlayerPrefs.
    /// Empty = no request.
    /// </summary>
    public static class LookPrefs
    {
        public const string Key = "norrerel.look";

        /// <summary>
        /// Every read goes to PlayerPrefs; nothing is cached.
        /// </summary>
        public static string Chosen
        {
            get => PlayerPrefs.GetString(Key, "");
            // Null is stored as empty, which Wire reports as no preference.
            set { PlayerPrefs.SetString(Key, value ?? ""); PlayerPrefs.Save(); }
        }

        /// <summary>The wire value to request, or null for no preference.</summary>
        public static string Wire => string.IsNullOrEmpty(Chosen) ? null : Chosen;
    }
}
