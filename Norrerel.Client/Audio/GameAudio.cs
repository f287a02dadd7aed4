using System.Collections.Generic;
using UnityEngine;

namespace Norrerel.Client.Audio
{
    /// <summary>The game's named sounds, each a clip at Resources/Audio/&lt;name&gt;.</summary>
    public enum SoundName
    {
        UiTab,
        UiCredits,
        UiLevelUp,
        LootCollect,
        EnterCombat,
        PortalJump,
        PortalEntry,
        PortalDeny,
        WeaponPlayer,
        WeaponEnemy,
        EnemyExplosion,
    }

    /// <summary>How loud, how fast and where across the screen one sound plays.</summary>
    public sealed class PlayOptions
    {
        public float Volume = 1f;
        /// <summary>Playback speed (and so pitch); 1 when unset.</summary>
        public float? Rate;
        /// <summary>The source's sideways offset from the ship in world units; centred when unset.</summary>
        public float? Pan;

        public PlayOptions() { }

        public PlayOptions(float volume, float? rate = null, float? pan = null)
        {
            Volume = volume;
            Rate = rate;
            Pan = pan;
        }
    }

    /// <summary>
    /// Plays the game's sounds through its own AudioSources: one-shots on a small ring of
    /// voices, the engine as a loop that follows the throttle. Volume, mute and the chosen
    /// engine and laser sets are kept in PlayerPrefs. Clips load from Resources by name:
    /// Audio/&lt;SoundName&gt;, Audio/Drain, Audio/Rocket, Audio/Engines/&lt;engine&gt; and
    /// Audio/Weapons/&lt;weapon&gt;/L&lt;tier&gt;.
    /// </summary>
    public sealed class GameAudio : MonoBehaviour
    {
        const string VolumeKey = "norrerel.audio.volume";
        const string MutedKey = "norrerel.audio.muted";
        const string EngineKey = "norrerel.audio.engine";
        const string WeaponKey = "norrerel.audio.weapon";
        const int Voices = 8;
        /// <summary>
        /// Pan divides the sideways offset by this and clamps, so an offset of 60 pans halfway
        /// right (0.5) and -300 goes hard left (-1).
        /// </summary>
        const float PanSpan = 120f;     // world units from the ship to a full side
        /// <summary>
        /// This is the engine loop's loudness at full throttle and full master volume.
        /// </summary>
        const float EngineLevel = 0.25f;

        [Tooltip("The engine sounds on offer, by id; the first is the default.")]
        public string[] engines = { "drive" };

        [Tooltip("The laser sound sets on offer, by id; the first is the default.")]
        public string[] weapons = { "laser" };

        /// <summary>
        /// Every lookup is cached by path, including a clip that fails to load (stored as null), so
        /// Resources is asked only once per path.
        /// </summary>
        readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        AudioSource[] _voices;
        int _nextVoice;
        AudioSource _engine;
        float _throttle;

        /// <summary>The engine heard on its own from the settings page, or null.</summary>
        public string PreviewingEngine { get; private set; }

        /// <summary>
        /// Sounds asked for before this runs are dropped, because PlayClip returns while _voices is
        /// still null.
        /// </summary>
        void Awake()
        {
            _voices = new AudioSource[Voices];
            for (var i = 0; i < Voices; i++)
            {
                _voices[i] = gameObject.AddComponent<AudioSource>();
                _voices[i].playOnAwake = false;
            }
            _engine = gameObject.AddComponent<AudioSource>();
            _engine.playOnAwake = false;
            _engine.loop = true;
            // This applies the saved volume, mute and engine at once. With the throttle at 0 the
            // loop stays stopped.
            UpdateEngine();
        }

        public float Volume => PlayerPrefs.GetFloat(VolumeKey, 1f);

        public void SetVolume(float volume)
        {
            // The volume is stored clamped to 0..1. An unset key reads back as 1.
            PlayerPrefs.SetFloat(VolumeKey, Mathf.Clamp01(volume));
            PlayerPrefs.Save();
            // The loop's volume depends on the master level, so it is refreshed here. One-shots
            // read the master level as they play.
            UpdateEngine();
        }

        public bool IsMuted => PlayerPrefs.GetInt(MutedKey, 0) == 1;

        public void SetMuted(bool muted)
        {
            PlayerPrefs.SetInt(MutedKey, muted ? 1 : 0);
            PlayerPrefs.Save();
            UpdateEngine();
        }

        /// <summary>
        /// One-shots and the engine both scale by this. Muting zeroes it without touching the saved
        /// volume.
        /// </summary>
        float Master => IsMuted ? 0f : Volume;

        public string EngineName => Chosen(EngineKey, engines);

        public string WeaponName => Chosen(WeaponKey, weapons);

        public void SetEngine(string id)
        {
            // A null id is stored as an empty string. Any id not on offer reads back as the
            // default through Chosen.
            PlayerPrefs.SetString(EngineKey, id ?? "");
            PlayerPrefs.Save();
            UpdateEngine();
        }

        public void SetWeapon(string id)
        {
            PlayerPrefs.SetString(WeaponKey, id ?? "");
            PlayerPrefs.Save();
        }

        public bool HasEngine(string id) => Clip("Audio/Engines/" + id) != null;

        /// <summary>
        /// A laser set counts as present when its grade 1 clip loads. Higher grades are looked up
        /// per shot.
        /// </summary>
        public bool HasWeapon(string id) => Clip("Audio/Weapons/" + id + "/L1") != null;

        public void Play(SoundName name, PlayOptions options)
        {
            // Without options the sound plays at volume 1, normal speed, centred.
            options ??= new PlayOptions();
            PlayClip(Clip("Audio/" + name), options.Volume, options.Rate ?? 1f, options.Pan);
        }

        /// <summary>The own ship's throttle, 0..1: the engine loop's loudness and pitch.</summary>
        public void SetThrottle(float throttle)
        {
            _throttle = Mathf.Clamp01(throttle);
            UpdateEngine();
        }

        /// <summary>A laser shot of the given grade in the chosen laser set; false when the set
        /// has no clip for that grade, so the caller plays its own fallback.</summary>
        public bool PlayGrade(int tier, float volume, float rate) => PlayGrade(WeaponName, tier, volume, rate);

        public void PlayDrain(float volume, float rate) => PlayClip(Clip("Audio/Drain"), volume, rate, null);

        public void PlayRocket(float volume, float rate) => PlayClip(Clip("Audio/Rocket"), volume, rate, null);

        /// <summary>Plays an engine on its own, full throttle, until called again; null returns
        /// to the chosen engine under the ship's throttle.</summary>
        public void PreviewEngine(string id)
        {
            PreviewingEngine = id;
            UpdateEngine();
        }

        /// <summary>
        /// The preview is always grade 1 at volume 0.6 and normal speed, for any id, chosen or not.
        /// </summary>
        public void PreviewWeapon(string id) => PlayGrade(id, 1, 0.6f, 1f);

        bool PlayGrade(string weapon, int tier, float volume, float rate)
        {
            var clip = Clip("Audio/Weapons/" + weapon + "/L" + tier);
            if (clip == null) return false;
            PlayClip(clip, volume, rate, null);
            return true;
        }

        void PlayClip(AudioClip clip, float volume, float rate, float? pan)
        {
            // Nothing plays while muted or at zero volume, and no voice is used up.
            if (clip == null || _voices == null || Master <= 0f) return;
            var voice = _voices[_nextVoice];
            // The eight voices are used in turn, so the ninth sound takes the first voice again.
            // Pitch and pan apply to the whole source, so they also change anything still ringing
            // on it.
            _nextVoice = (_nextVoice + 1) % _voices.Length;
            voice.pitch = rate;
            voice.panStereo = pan.HasValue ? Mathf.Clamp(pan.Value / PanSpan, -1f, 1f) : 0f;
            // Volume is relative to the master: 0.3 at a master of 0.5 plays at 0.15.
            voice.PlayOneShot(clip, volume * Master);
        }

        void UpdateEngine()
        {
            if (_engine == null) return;
            var clip = Clip("Audio/Engines/" + (PreviewingEngine ?? EngineName));
            // A preview always runs at full throttle, whatever the ship is doing.
            var throttle = PreviewingEngine != null ? 1f : _throttle;
            // A different clip stops the old loop first. The play check below then starts the new
            // clip.
            if (_engine.clip != clip) { _engine.Stop(); _engine.clip = clip; }
            // For example, throttle 0.5 at master 1 gives 0.5 × 0.25 = 0.125.
            _engine.volume = throttle * EngineLevel * Master;
            // Pitch runs from 0.8 at idle to 1.2 at full throttle; a throttle of 0.5 gives 1.0.
            _engine.pitch = 0.8f + 0.4f * throttle;
            // At zero volume (idle or muted) the loop is stopped rather than left playing silent.
            // Nothing plays when the clip is missing.
            if (clip != null && _engine.volume > 0f && !_engine.isPlaying) _engine.Play();
            else if (_engine.volume <= 0f && _engine.isPlaying) _engine.Stop();
        }

        /// <summary>
        /// This returns the stored id while it is still on offer, otherwise the first offered id.
        /// When nothing is offered it returns an empty string.
        /// </summary>
        static string Chosen(string key, string[] offered)
        {
            var id = PlayerPrefs.GetString(key, "");
            return System.Array.IndexOf(offered, id) >= 0 ? id : offered.Length > 0 ? offered[0] : "";
        }

        AudioClip Clip(string path)
        {
            if (!_clips.TryGetValue(path, out var clip)) _clips[path] = clip = Resources.Load<AudioClip>(path);
            return clip;
        }
    }
}
