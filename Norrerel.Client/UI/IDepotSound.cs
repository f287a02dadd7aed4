using System.Collections.Generic;

namespace Norrerel.Client.UI
{
    /// <summary>What the depot's sound settings page reads and sets: the volume, the mute,
    /// and which engine and laser sound play, each one heard before it is chosen.</summary>
    public interface IDepotSound
    {
        float Volume { get; }
        void SetVolume(float volume);
        bool IsMuted { get; }
        void SetMuted(bool muted);

        IReadOnlyList<SoundChoice> EngineOptions { get; }
        string EngineName { get; }
        /// <summary>The engine being previewed, or null.</summary>
        string PreviewingEngine { get; }
        /// <summary>Plays the engine on its own until called again; null stops it.</summary>
        void PreviewEngine(string id);
        void ChooseEngine(string id);

        IReadOnlyList<SoundChoice> WeaponOptions { get; }
        string WeaponName { get; }
        /// <summary>
        /// There is no weapon counterpart to PreviewingEngine, so the page cannot read back which
        /// weapon is playing.
        /// </summary>
        void PreviewWeapon(string id);
        void ChooseWeapon(string id);
    }

    /// <summary>One sound on offer; <c>Sampled</c> says whether its recording is on hand.</summary>
    public sealed class SoundChoice
    {
        /// <summary>
        /// Fields start as empty strings, so an unset label or note reads as blank rather than
        /// null.
        /// </summary>
        public string Id = "";
        public string Label = "";
        public string Note = "";
        public bool Sampled;
    }
}
