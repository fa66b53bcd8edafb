/// <summary>
/// The screens PlankScreenManager opens by id.
/// </summary>
public enum ScreenID
{
    START_SCREEN,
    GAMEPLAY_SCREEN,
    XP_REWARD_SCREEN,
    MULTIPLAYER_GAMEPLAY_SCREEN,
    MULTIPLAYER_GAMEOVER_SCREEN,
    GAMEOVER_SCREEN,
    LEVEL_COMPLETE_SCREEN,
    CUSTOMISE_SCREEN,
    LOBBY_SCREEN,
}
