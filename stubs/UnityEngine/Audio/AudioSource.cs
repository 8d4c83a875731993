// Stand-in for Unity's AudioSource: not the engine; only what the game calls.
namespace UnityEngine
{
    // Plays nothing aloud: it keeps what is playing and for how long, on unscaled time as audio does.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        float vol = 1f;
        [System.NonSerialized] bool playing;   // a clone starts silent
        [System.NonSerialized] float played;

        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public bool isPlaying => playing;

        // Stand-in only: the last PlayOneShot clip, its volume scale, and how many one-shots played.
        [field: System.NonSerialized] public AudioClip lastOneShot { get; private set; }
        [field: System.NonSerialized] public float lastOneShotVolume { get; private set; }
        [field: System.NonSerialized] public int oneShotCount { get; private set; }

        bool Active => enabled && gameObject.activeInHierarchy;

        public void Play()
        {
            if (clip == null || !Active) return;
            playing = true;
            played = 0f;
        }

        public void Stop() { playing = false; played = 0f; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !Active) return;
            lastOneShot = clip;
            lastOneShotVolume = volumeScale;
            oneShotCount++;
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }

        void Update()
        {
            if (!playing) return;
            if (clip == null) { Stop(); return; }
            played += Time.unscaledDeltaTime;
            if (played < clip.length) return;
            if (loop && clip.length > 0f) played %= clip.length;
            else Stop();
        }
    }
}
