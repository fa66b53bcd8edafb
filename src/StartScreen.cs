using Core.Audio;

/// <summary>
/// The start screen: its play button starts a run on the gameplay screen; its customise button
/// opens the characters over it, and its AR button the AR lobby.
/// </summary>
public class StartScreen : UI.Screen
{
    public void OnPlayPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioChannels.CHANNEL_SFX, 1f);
        PlankScreenManager.ReplaceScreen(ScreenID.GAMEPLAY_SCREEN);
        GameEvents.SendStartEvent();
    }

    public void OnCustomisePressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioChannels.CHANNEL_SFX, 1f);
        PlankScreenManager.PushScreen(ScreenID.CUSTOMISE_SCREEN, false);
    }

    public void OnARPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioChannels.CHANNEL_SFX, 1f);
        PlankScreenManager.ReplaceScreen(ScreenID.LOBBY_SCREEN);
    }
}
