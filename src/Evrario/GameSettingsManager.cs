using Core.Utils;

namespace Evrario
{
    /// <summary>
    /// The A/B view of the settings: the group ABGameSettings gave this player.
    /// </summary>
    public class GameSettingsManager : MonoSingleton<GameSettingsManager>
    {
        private GameSettings m_settings;

        protected override void Init()
        {
            m_settings = new GameSettings { abGroup = ABGameSettings.Instance.GetCurrentGroupID() };
        }

        public GameSettings GetGameSettings()
        {
            return m_settings;
        }
    }
}
