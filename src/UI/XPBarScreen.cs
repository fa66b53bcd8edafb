using Core.XP;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// A screen that shows the XP bar it holds (hidden in the prefab) once it starts.
    /// </summary>
    public class XPBarScreen : Screen
    {
        [SerializeField]
        private XPBar m_xpBar;

        protected override void Start()
        {
            base.Start();
            m_xpBar.gameObject.SetActive(true);
        }
    }
}
