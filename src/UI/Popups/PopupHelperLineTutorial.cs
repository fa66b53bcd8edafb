using Core.Utils;

namespace UI.Popups
{
    /// <summary>
    /// Introduces the tape measure; closing it turns the tape measure on.
    /// </summary>
    public class PopupHelperLineTutorial : PopupBase
    {
        private const int BUTTON_CLOSE = 0;

        public void OnClosePressed()
        {
            GameEvents.SendShowTapeMeasureEvent();
            Close(BUTTON_CLOSE);
        }
    }
}
