using Core.Audio;

/// <summary>
/// The start screen: its play button starts a run on the gameplay screen.
/// </summary>
public class StartScreen : UI.Screen
{
    public void OnPlayPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, 2, 1f);
        PlankScreenManager.ReplaceScreen(ScreenID.GAMEPLAY_SCREEN);
        GameEvents.SendStartEvent();
    }
}
