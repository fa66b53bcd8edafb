using UnityEngine;

/// <summary>
/// AudioChannels.
/// 
/// Identifiers of the audio channels.
/// </summary>
public class AudioChannels
{
    #region Constants
    /// <summary>
    /// The identifier for the channel AudioChannel.ONESHOT
    /// </summary>
    public const int CHANNEL_ONESHOT = -1;

    /// <summary>
    /// The identifier for the channel AudioChannel.MASTER
    /// </summary>
    public const int CHANNEL_MASTER = 0;

    /// <summary>
    /// The identifier for the channel AudioChannel.MUSIC
    /// </summary>
    public const int CHANNEL_MUSIC = 1;

    /// <summary>
    /// The identifier for the channel AudioChannel.SFX
    /// </summary>
    public const int CHANNEL_SFX = 2;

    /// <summary>
    /// The identifier for the channel AudioChannel.LADDER
    /// </summary>
    public const int CHANNEL_LADDER = 3;

    /// <summary>
    /// The identifier for the channel AudioChannel.PLATFORM
    /// </summary>
    public const int CHANNEL_PLATFORM = 4;

    /// <summary>
    /// The identifier for the channel AudioChannel.WALKING
    /// </summary>
    public const int CHANNEL_WALKING = 5;

    /// <summary>
    /// The identifier for the channel AudioChannel.TICKING
    /// </summary>
    public const int CHANNEL_TICKING = 6;

    /// <summary>
    /// The identifier for the channel AudioChannel.LADDERPITCHUP
    /// </summary>
    public const int CHANNEL_LADDERPITCHUP = 7;
    #endregion
}
