using System;
using Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Core.XP
{
    /// <summary>
    /// Shows the player's XP, refreshed whenever it changes.
    /// </summary>
    public class XPBar : BaseBehaviour
    {
        [SerializeField] protected Text m_XPText;
        [SerializeField] protected Text m_xpBarText;

        private int m_shownXP = -1;

        protected override void Update()
        {
            base.Update();

            int xp = XPManager.Instance.GetXP();
            if (xp != m_shownXP)
            {
                m_shownXP = xp;
                SetText(xp);
            }
        }

        protected virtual void SetText(float textValue)
        {
            m_XPText.text = string.Empty + (int)textValue;
        }

        /// <summary>
        /// Stops the bar where it is and hands over to callback; the bar does not animate, so the
        /// callback runs at once.
        /// </summary>
        public void InterruptBar(Action callback, bool draggable = false)
        {
            callback();
        }
    }
}
