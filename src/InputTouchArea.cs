/*
 * Turns presses and releases on this UI element into down and up input events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InputTouchArea : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        InputEvents.SendInputEvent(InputEvents.PressType.DOWN);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        InputEvents.SendInputEvent(InputEvents.PressType.UP);
    }
}
