using Core.Utils;

namespace UI
{
    /// <summary>
    /// A screen of the ScreenManager's stack; its UIAnimator (if any) is m_uiAnimator.
    /// </summary>
    public class Screen : BaseBehaviour
    {
        protected UIAnimator m_uiAnimator;

        protected override void Awake()
        {
            base.Awake();
            m_uiAnimator = GetComponent<UIAnimator>();
        }

        public string GetScreenID()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Called when the screen above this one was popped.
        /// </summary>
        protected virtual void OnReEnable()
        {
        }

        internal void ReEnable()
        {
            gameObject.SetActive(true);
            OnReEnable();
        }
    }
}
