using Core.Audio;

/// <summary>
/// Shown when a run fails: continue from the platform where the player fell, or end the run
/// (GameOver) and play again from the start screen.
/// </summary>
public class GameOverScreen : UI.Screen
{
    public void OnContinuePressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioChannels.CHANNEL_SFX, 1f);
        UI.ScreenManager.Instance.PopScreen();
        GameEvents.SendContinueEvent();
    }

    public void OnPlayAgainPressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioChannels.CHANNEL_SFX, 1f);
        GameEvents.SendGameOverEvent();
        GameEvents.SendResetEvent();
        PlankScreenManager.ReplaceScreen(ScreenID.START_SCREEN);
    }
}
