namespace Core.Audio
{
    /// <summary>
    /// Channels of the player's sounds, beside the ones in AudioChannels.
    /// </summary>
    public enum AudioChannelList
    {
        PLAYER_FOOTSTEPS_CHANNEL = AudioChannels.CHANNEL_WALKING,
        PLAYER_TURNING_CHANNEL = 8,
    }
}
