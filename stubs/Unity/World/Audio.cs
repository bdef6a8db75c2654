// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener; clips keep their samples, nothing plays.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Samples = Array.Empty<float>();
        int m_Channels = 1;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be positive.", nameof(channels));
            if (frequency <= 0) throw new ArgumentException("Frequency must be positive.", nameof(frequency));
            // Frequency and stream are not stored here, while Unity's clip keeps its frequency;
            // this clip holds only its name, channels and zeroed samples.
            return new AudioClip
            {
                name = name,
                m_Channels = channels,
                m_Samples = new float[Math.Max(lengthSamples, 0) * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * m_Channels;
            int count = Math.Min(data.Length, m_Samples.Length - start);
            if (count <= 0) return false;
            Array.Copy(data, 0, m_Samples, start, count);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        /// <summary>There is no audio output.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public sealed class AudioListener : Behaviour { }
}
