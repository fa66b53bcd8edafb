/*
 * Static hub that broadcasts press-down and press-up input to its subscribers; sending with no
 * subscribers does nothing.
 */
using UnityEngine;

public class InputEvents
{
    public delegate void InputEvent(PressType press);
    public static event InputEvent Input;

    public enum PressType
    {
        DOWN,
        UP
    }

    public static void SendInputEvent(PressType press)
    {
        if (Input != null)
            Input(press);
    }
}
