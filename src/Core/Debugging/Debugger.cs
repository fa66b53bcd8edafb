/*
 * Only logs whether the IMGUI debugger is turned on or off.
 */
using UnityEngine;

namespace Core.Debugging
{
    public static class Debugger
    {
        public static void TurnOnImGuiDebug(bool on)
        {
            Debug.Log("IMGUI debugger " + (on ? "on" : "off"));
        }
    }
}
