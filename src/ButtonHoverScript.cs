/*
 * Tracks whether the pointer is over this UI element and, each frame while it is, requests the
 * hand_point cursor from CursorManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonHoverScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool pointerHovering;

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerHovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerHovering = false;
    }

    private void Update()
    {
        if (pointerHovering)
        {
            CursorManager.RequestCursor("hand_point");
        }
    }
}
