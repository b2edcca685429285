/*
 * Base for clickable scene objects; each hook is an empty virtual for subclasses to override.
 */
using UnityEngine;

public class InteractableElement : MonoBehaviour
{
    public virtual void OnHoverStart()
    {

    }

    public virtual void HoverUpdate()
    {

    }

    public virtual void OnClick()
    {

    }
    public virtual void OnRelease()
    {

    }
}
