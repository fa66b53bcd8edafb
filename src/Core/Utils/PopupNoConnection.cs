namespace Core.Utils
{
    /// <summary>
    /// Tells the player that the action needs an internet connection; its button closes it.
    /// </summary>
    public class PopupNoConnection : PopupBase
    {
        private const int BUTTON_OK = 0;

        public void OnOkPressed()
        {
            Close(BUTTON_OK);
        }
    }
}
