using Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    /// <summary>
    /// Shows the last captured moment of play with the character. The pictures and name are kept
    /// until set again, and shown by the open popup.
    /// </summary>
    public class PopupShareMoment : PopupBase
    {
        [SerializeField]
        private RawImage m_screenShotImage;
        [SerializeField]
        private RawImage m_characterImage;
        [SerializeField]
        private Text m_characterNameText;

        private static Texture2D s_screenShot;
        private static Texture s_characterImage;
        private static string s_characterName;
        private static PopupShareMoment s_openPopup;

        public static void SetScreenShot(Texture2D screenShot)
        {
            s_screenShot = screenShot;
            if (s_openPopup != null)
                s_openPopup.Show();
        }

        public static void SetCharacterImageAndName(Texture characterImage, string characterName)
        {
            s_characterImage = characterImage;
            s_characterName = characterName;
            if (s_openPopup != null)
                s_openPopup.Show();
        }

        protected override void Awake()
        {
            base.Awake();
            s_openPopup = this;
            Show();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (s_openPopup == this)
                s_openPopup = null;
        }

        private void Show()
        {
            m_screenShotImage.texture = s_screenShot;
            m_characterImage.texture = s_characterImage;
            m_characterNameText.text = s_characterName;
        }
    }
}
