namespace UI
{
    public static class UIManager
    {
        /// <summary>
        /// The channel of the interface sounds.
        /// </summary>
        public const int AUDIO_CHANNEL = AudioChannels.CHANNEL_SFX;
    }
}
