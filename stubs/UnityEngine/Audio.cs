// Stand-in for the Unity engine's audio: sources keep their clip, volume and play state, and play for the clip's length; nothing is heard.
namespace UnityEngine
{
    /// A silent clip with a length.
    public class AudioClip : Object
    {
        public AudioClip(float length) { this.length = length; samples = (int)(length * 44100); }
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get { return 1; } }
    }

    public class AudioSource : Behaviour
    {
        float startedAt = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get { return isPlaying ? (Time.time - startedAt) * Mathf.Abs(pitch) : 0f; } set { startedAt = Time.time - value; } }
        /// Plays until the clip's length has passed, unless it loops.
        public bool isPlaying
        {
            get { return startedAt >= 0f && clip != null && (loop || (Time.time - startedAt) * Mathf.Abs(pitch) < clip.length); }
        }
        public void Play() { startedAt = Time.time; }
        public void Play(ulong delay) { Play(); }
        public void Stop() { startedAt = -1f; }
        public void Pause() { startedAt = -1f; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

}
