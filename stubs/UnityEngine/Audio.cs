// Stand-in for the Unity engine API (audio): sources keep their settings and play silently; no clip assets exist
// here, so Resources.Load<AudioClip> gives null.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public float length { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public int samples => (int)(length * frequency);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        float started = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        /// <summary>True from Play until Stop, or until the clip's length has passed when not looping.</summary>
        public bool isPlaying => started >= 0f && clip != null && (loop || Time.time - started < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        public float time => started >= 0f && clip != null && clip.length > 0f ? (Time.time - started) % clip.length : 0f;
        public void Play() { started = Time.time; }
        public void Stop() { started = -1f; }
        public void Pause() { started = -1f; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

}
