namespace Core.Audio
{
    public static class Tags
    {
        /// <summary>
        /// Audio tags; each value is the channel that plays the tagged sounds.
        /// </summary>
        public enum Id
        {
            UI = AudioChannels.CHANNEL_SFX,
        }
    }
}
