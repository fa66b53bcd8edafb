using UnityEngine;

namespace Core.Debugging
{
    public static class Debugger
    {
        private static bool s_imGuiDebugOn;

        public static void TurnOnImGuiDebug(bool on)
        {
            s_imGuiDebugOn = on;
            Debug.Log("IMGUI debugger " + (on ? "on" : "off"));
        }
    }
}
