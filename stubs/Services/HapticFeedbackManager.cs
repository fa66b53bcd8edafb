// Stand-in for the device's haptic engine. There is nothing to vibrate: a trigger only prints.
using UnityEngine;

namespace Core.Utils
{
    public static class HapticFeedbackManager
    {
        public class Haptic
        {
            private readonly string m_name;

            public Haptic(string name)
            {
                m_name = name;
            }

            public void Trigger(bool force)
            {
                Debug.Log("[haptic] " + m_name);
            }
        }

        public static readonly Haptic HEAVY_IMPACT_HAPTIC = new Haptic("heavy_impact");
    }
}
