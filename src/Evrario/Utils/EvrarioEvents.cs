using System;

namespace Evrario.Utils
{
    public class EvrarioEvents
    {
        /// <summary>
        /// Raised when the game settings have been loaded or replaced.
        /// </summary>
        public static event Action GameSettingsUpdated;
        public static void SendGameSettingsUpdated()
        {
            if (GameSettingsUpdated != null)
            {
                GameSettingsUpdated();
            }
        }
    }
}
