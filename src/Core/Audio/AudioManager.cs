using System;
using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace Core.Audio
{
    /// <summary>
    /// Plays the game's clips (slot i of the list is AudioClips' index i) on numbered channels. Each
    /// channel is an AudioSource on this object, added the first time the channel is used.
    /// </summary>
    public class AudioManager : MonoSingleton<AudioManager>
    {
        [SerializeField]
        private List<AudioClip> m_clips = new List<AudioClip>();

        private readonly Dictionary<int, AudioSource> m_channels = new Dictionary<int, AudioSource>();
        /// <summary>
        /// The objects that own what their channel plays: a channel stops when its owner is gone.
        /// </summary>
        private readonly Dictionary<int, GameObject> m_owners = new Dictionary<int, GameObject>();

        protected override void Init()
        {
            if (PlayerPrefs.GetInt("mute", 0) == 1)
                AudioListener.volume = 0f;
        }

        protected override void Update()
        {
            base.Update();

            foreach (int channel in new List<int>(m_owners.Keys))
            {
                if (m_owners[channel] == null)
                    Stop(channel);
            }
        }

        public AudioClipReference GetClipAtIndex(int index)
        {
            return new AudioClipReference(index, m_clips[index]);
        }

        public AudioSource GetAudioSourceForChannel(int channel)
        {
            AudioSource source;
            if (!m_channels.TryGetValue(channel, out source))
            {
                source = gameObject.AddComponent<AudioSource>();
                m_channels[channel] = source;
            }
            return source;
        }

        public void PlayOneShot(AudioClipReference clip, int channel = AudioChannels.CHANNEL_ONESHOT, float volume = 1f)
        {
            GetAudioSourceForChannel(channel).PlayOneShot(clip.audioClip, volume);
        }

        public void PlayOneShot(AudioClipReference clip, Tags.Id tag, float volume = 1f)
        {
            PlayOneShot(clip, (int)tag, volume);
        }

        public void PlayOneShot(AudioClipReference clip, SFXMixerType mixerType, float volume = 1f)
        {
            PlayOneShot(clip, (int)mixerType, volume);
        }

        /// <summary>
        /// Plays the clip of the list with this name.
        /// </summary>
        public void PlayOneShot(string clipName, int channel, float volume = 1f)
        {
            AudioClip clip = m_clips.Find(c => c != null && c.name == clipName);
            GetAudioSourceForChannel(channel).PlayOneShot(clip, volume);
        }

        /// <summary>
        /// Plays the clip on the channel after delay seconds. replace stops what the channel is
        /// playing; without it a busy channel keeps its sound. onComplete runs when a clip that does
        /// not loop has played. The channel stops when owner is destroyed.
        /// </summary>
        public void Play(AudioClipReference clip, int channel, float delay = 0f, bool loop = false, bool replace = true, Action onComplete = null, GameObject owner = null)
        {
            AudioSource source = GetAudioSourceForChannel(channel);
            if (source.isPlaying && !replace)
                return;

            source.Stop();
            source.clip = clip.audioClip;
            source.loop = loop;
            source.PlayDelayed(delay);

            if (owner != null)
                m_owners[channel] = owner;
            else
                m_owners.Remove(channel);

            if (onComplete != null && !loop)
                StartCoroutine(CallAfter(delay + clip.audioClip.length, onComplete));
        }

        public void Stop(int channel)
        {
            GetAudioSourceForChannel(channel).Stop();
            m_owners.Remove(channel);
        }

        private IEnumerator CallAfter(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
