using System;
using UnityEngine;

namespace Core.Audio
{
    /// <summary>
    /// A clip of the AudioManager's list: its slot and the clip itself.
    /// </summary>
    [Serializable]
    public class AudioClipReference
    {
        public int index;
        public AudioClip audioClip;

        public AudioClipReference(int index, AudioClip audioClip)
        {
            this.index = index;
            this.audioClip = audioClip;
        }
    }
}
