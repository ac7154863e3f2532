// Stand-in for Unity's audio (AudioClip, AudioSource, UnityEngine.Audio's mixer group): clips hold
// their samples, and a source plays for its clip's length of unscaled time. Nothing is heard.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(data, 0, this.data, offsetSamples, System.Math.Min(data.Length, this.data.Length - offsetSamples));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        // The host's side: every clip started, in order, with the source it played on.
        public static readonly System.Collections.Generic.List<(AudioSource Source, AudioClip Clip)> Started =
            new System.Collections.Generic.List<(AudioSource Source, AudioClip Clip)>();

        private float startedAt = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;

        public bool isPlaying => clip != null && Time.unscaledTime - startedAt < clip.length;

        public void Play()
        {
            startedAt = Time.unscaledTime;
            Started.Add((this, clip));
        }

        public void Stop() => startedAt = float.NegativeInfinity;
    }
}
