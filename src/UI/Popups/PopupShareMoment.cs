using Core.Utils;
using UnityEngine;

namespace UI.Popups
{
    /// <summary>
    /// The share-moment popup's content: the last captured moment of play and the character, kept
    /// until set again.
    /// </summary>
    public class PopupShareMoment : PopupBase
    {
        private static Texture2D s_screenShot;
        private static Texture s_characterImage;
        private static string s_characterName;

        public static void SetScreenShot(Texture2D screenShot)
        {
            s_screenShot = screenShot;
        }

        public static void SetCharacterImageAndName(Texture characterImage, string characterName)
        {
            s_characterImage = characterImage;
            s_characterName = characterName;
        }
    }
}
