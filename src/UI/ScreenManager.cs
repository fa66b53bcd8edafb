using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// A stack of screens on the canvas; the top one is the current screen.
    /// </summary>
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        [SerializeField]
        private Canvas m_canvas;

        private readonly List<Screen> m_screens = new List<Screen>();

        protected override void Init()
        {
        }

        public Canvas GetCanvas()
        {
            return m_canvas;
        }

        public Screen GetCurrentScreen()
        {
            return m_screens.Count > 0 ? m_screens[m_screens.Count - 1] : null;
        }

        /// <summary>
        /// Opens an instance of the prefab on top. hideCurrent deactivates the screen below until
        /// the new one is popped; otherwise it stays shown beneath.
        /// </summary>
        public Screen PushScreen(Screen screenPrefab, bool hideCurrent = true)
        {
            Screen current = GetCurrentScreen();
            if (current != null && hideCurrent)
                current.gameObject.SetActive(false);

            Screen screen = Instantiate(screenPrefab, m_canvas.transform, false);
            m_screens.Add(screen);
            return screen;
        }

        /// <summary>
        /// Destroys the top screen and shows the one below again.
        /// </summary>
        public void PopScreen()
        {
            RemoveTop();

            Screen below = GetCurrentScreen();
            if (below != null)
                below.ReEnable();
        }

        /// <summary>
        /// Closes every screen and opens the prefab as the only one.
        /// </summary>
        public Screen ReplaceScreen(Screen screenPrefab, bool hideCurrent = true)
        {
            while (GetCurrentScreen() != null)
                RemoveTop();
            return PushScreen(screenPrefab, hideCurrent);
        }

        private void RemoveTop()
        {
            Screen top = GetCurrentScreen();
            if (top != null)
            {
                m_screens.Remove(top);
                Destroy(top.gameObject);
            }
        }
    }
}
