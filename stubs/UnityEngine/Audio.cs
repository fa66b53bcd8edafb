// Part of the stand-in for the Unity engine: audio clips, sources and the listener; nothing is heard, but what plays is reported.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        // A blank clip of lengthSamples / frequency seconds.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] bool m_playing;
        [NonSerialized] float m_time, m_delay;

        // Raised whenever a clip starts: by Play (also on enable with playOnAwake), after PlayDelayed's delay, and by PlayOneShot.
        public static event Action<AudioSource, AudioClip> Played;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying => m_playing;

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled || clip == null) return;
            m_playing = true;
            m_time = 0f;
            m_delay = delay;
            if (delay <= 0f) Played?.Invoke(this, clip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null && isActiveAndEnabled) Played?.Invoke(this, clip);
        }

        public void Stop()
        {
            m_playing = false;
            m_time = m_delay = 0f;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        internal override void EngineDisable() => Stop();

        // A clip ends after its length (at this pitch) unless it loops; a clip of no length ends on the next frame.
        internal override void EngineTick(float deltaTime)
        {
            if (!isPlaying) return;
            if (m_delay > 0f)
            {
                m_delay -= deltaTime;
                if (m_delay <= 0f && clip != null) Played?.Invoke(this, clip);
                return;
            }
            m_time += deltaTime * Math.Abs(pitch);
            float length = clip != null ? clip.length : 0f;
            if (loop)
            {
                if (length > 0f) m_time %= length;
            }
            else if (m_time >= length) Stop();
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
