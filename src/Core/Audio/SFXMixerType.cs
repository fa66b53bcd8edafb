namespace Core.Audio
{
    /// <summary>
    /// Sound-effect groups; each value is the channel that plays the group.
    /// </summary>
    public enum SFXMixerType
    {
        UI = AudioChannels.CHANNEL_SFX,
    }
}
