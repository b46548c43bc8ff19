// Stand-in for Unity's AudioClip, AudioListener and AudioSource (UnityEngine): play state and settings held, nothing sounds.
namespace UnityEngine
{
    /// <summary>
    /// Holds play state and settings only; PlayOneShot and PlayClipAtPoint do nothing, and
    /// isPlaying stays true past the clip's end, unlike Unity.
    /// </summary>
    public sealed class AudioClip : Object { }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;

        public bool isPlaying { get { return playing; } }
        public float time { get { return playing ? (Time.time - startTime) * pitch : 0f; } }

        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}
