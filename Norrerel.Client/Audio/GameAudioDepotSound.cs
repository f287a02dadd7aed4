/*
 * Fills the depot's sound settings page by forwarding every member to the one GameAudio given at
 * construction. Volume, mute and the engine and laser choices are read from and saved to its
 * PlayerPrefs keys, and previews play through its voices and engine loop.
 */
using System.Collections.Generic;
using System.Linq;
using Norrerel.Client.UI;

namespace Norrerel.Client.Audio
{
    /// <summary>The depot's sound settings page, played and kept by <see cref="GameAudio"/>.</summary>
    public sealed class GameAudioDepotSound : IDepotSound
    {
        readonly GameAudio _audio;

        public GameAudioDepotSound(GameAudio audio) { _audio = audio; }

        public float Volume => _audio.Volume;
        public void SetVolume(float volume) => _audio.SetVolume(volume);
        public bool IsMuted => _audio.IsMuted;
        public void SetMuted(bool muted) => _audio.SetMuted(muted);

        /// <summary>
        /// Builds a new list on every read, one entry per offered id in inspector order; Sampled is
        /// true only when GameAudio can load a clip for that id.
        /// </summary>
        public IReadOnlyList<SoundChoice> EngineOptions =>
            _audio.engines.Select(id => Choice(id, _audio.HasEngine(id))).ToList();
        public string EngineName => _audio.EngineName;
        public string PreviewingEngine => _audio.PreviewingEngine;
        public void PreviewEngine(string id) => _audio.PreviewEngine(id);
        public void ChooseEngine(string id) => _audio.SetEngine(id);

        public IReadOnlyList<SoundChoice> WeaponOptions =>
            _audio.weapons.Select(id => Choice(id, _audio.HasWeapon(id))).ToList();
        public string WeaponName => _audio.WeaponName;
        public void PreviewWeapon(string id) => _audio.PreviewWeapon(id);
        public void ChooseWeapon(string id) => _audio.SetWeapon(id);

        static SoundChoice Choice(string id, bool sampled) =>
            new SoundChoice { Id = id, Label = StringsExtra.Capital(id), Note = "", Sampled = sampled };
    }
}
