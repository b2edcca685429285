/*
 * Tracks the collider under the pointer and the InteractableElement it carries, calling OnClick
 * and OnRelease around a left click. Configure must run first to cache the main camera; until then
 * Update does nothing. While an element is held, AllowOrbit reports false.
 */
using UnityEngine;

public static class InteractableObjectManager
{
    static Camera mainCamera;
    static GameObject hoverTarget;
    static InteractableElement hoveredInteractableElement = null;
    static InteractableElement clickedInteractableElement = null;

    static Vector2 clickStart;
    static float OrbitThreshold = 0.01f;

    public static void Configure()
    {
        mainCamera = Camera.main;
    }

    public static void Update()
    {
        if (mainCamera == null)
        {
            return;
        }

        CheckForHover();
        HandleClicks();
    }

    public static void CheckForHover()
    {
        Vector3 pointerPosition = Input.mousePosition;

        Ray ray = mainCamera.ScreenPointToRay(pointerPosition);

        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            GameObject newTarget = hit.collider.gameObject;

            // Returns before HoverUpdate, so HoverUpdate runs only on frames where the hit
            // collider changes.
            if (newTarget == hoverTarget)
            {
                return;
            }

            hoverTarget = newTarget;
            // Sets the hovered element to null when the new collider has no InteractableElement.
            newTarget.TryGetComponent<InteractableElement>(out hoveredInteractableElement);
        }
        else
        {
            hoverTarget = null;
            hoveredInteractableElement = null;
        }

        if (hoveredInteractableElement == null) return;
        hoveredInteractableElement.HoverUpdate();
    }

    public static void HandleClicks()
    {
        Vector2 pointerPosition = Input.mousePosition;

        if (hoveredInteractableElement != null && InputInfo.MouseLeftClick())
        {
            clickStart = pointerPosition;
            clickedInteractableElement = hoveredInteractableElement;
            clickedInteractableElement.OnClick();
        }

        if (clickedInteractableElement != null)
        {
            if (InputInfo.MouseLeftUp())
            {
                clickedInteractableElement.OnRelease();
                clickedInteractableElement = null;
            }

            // Distance is in screen pixels from the click point; moving more than 0.01 drops the
            // element without calling OnRelease, which lets orbiting resume.
            if ((clickStart - pointerPosition).magnitude > OrbitThreshold)
            {
                clickedInteractableElement = null;
            }
        }
    }

    public static bool AllowOrbit()
    {
        return clickedInteractableElement == null; //Can orbit when not clicked
    }

}
