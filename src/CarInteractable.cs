/*
 * Rocks the car in place when clicked: it yaws to each angle in turn, then to its negative, about
 * local Y, pausing waitTime after every pose, so the swings shrink from 8 degrees down to 1.
 */
using System.Collections;
using UnityEngine;

public class CarInteractable : InteractableElement
{
    [SerializeField] float [] angles = new float[] { 8, 5.5f, 2, 1};
    [SerializeField] float waitTime = 0.085f;
    Coroutine rockingCoroutine = null;

    Quaternion startRotation;

    private void Start()
    {
        startRotation = transform.localRotation;
    }

    public override void HoverUpdate()
    {
    }

    public override void OnClick()
    {
        // A click during rocking is ignored, because the coroutine clears its handle only after
        // its last pose.
        if (rockingCoroutine == null)
            rockingCoroutine = StartCoroutine(RockCar());
    }

    IEnumerator RockCar()
    {
        for (int i = 0; i < angles.Length; i++)
        {
            // Each pose multiplies onto the rotation captured in Start, so it is an offset from
            // rest and does not build on the previous pose.
            transform.localRotation = startRotation*Quaternion.Euler(0, angles[i], 0);
            yield return new WaitForSeconds(waitTime);
            transform.localRotation = startRotation*Quaternion.Euler(0, -angles[i], 0);
            yield return new WaitForSeconds(waitTime);
        }
        rockingCoroutine = null;
    }
}
