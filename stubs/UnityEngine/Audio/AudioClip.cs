// Stand-in for Unity's AudioClip: not the engine; only what the game calls.
namespace UnityEngine
{
    // No samples are kept: a clip is its name and how long it plays.
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }
}
