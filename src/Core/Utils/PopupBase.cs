using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Base of the popups: ShowPopup loads a popup prefab from Resources and opens it over the
    /// screens, on the screen manager's canvas. A popup counts as open until it is destroyed.
    /// </summary>
    public abstract class PopupBase : BaseBehaviour
    {
        private static readonly List<PopupBase> s_openPopups = new List<PopupBase>();

        /// <summary>
        /// Called with the index of the button that closed the popup; may be null.
        /// </summary>
        protected Action<int> m_callback;

        public static T ShowPopup<T>(string resourcePath, Action<int> onClose = null) where T : PopupBase
        {
            GameObject prefab = Resources.Load<GameObject>(resourcePath);
            Canvas canvas = MonoSingleton<UI.ScreenManager>.Instance.GetCanvas();
            T popup = Instantiate(prefab, canvas.transform, false).GetComponent<T>();
            popup.m_callback = onClose;
            s_openPopups.Add(popup);
            return popup;
        }

        public static bool IsTherePopupActive()
        {
            return s_openPopups.Count > 0;
        }

        /// <summary>
        /// Reports the button to the callback, then closes.
        /// </summary>
        protected void Close(int button)
        {
            if (m_callback != null)
                m_callback(button);

            Close();
        }

        protected void Close()
        {
            Destroy(gameObject);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            s_openPopups.Remove(this);
        }
    }
}
