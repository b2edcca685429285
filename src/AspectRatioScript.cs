using UnityEngine;

/// Scales the rect uniformly to fit inside its parent rect and resets its anchored position.
[RequireComponent(typeof(RectTransform))]
public class AspectRatioScript : MonoBehaviour
{
    void LateUpdate()
    {
        // Recomputed every LateUpdate, so the scale follows parent resizes.
        RectTransform rt = GetComponent<RectTransform>();
        RectTransform parentRt = rt.parent as RectTransform;
        if (parentRt == null)
            return;

        Vector2 rectSize = rt.rect.size;
        Vector2 parentRectSize = parentRt.rect.size;

        // A zero-sized rect makes these ratios infinite or NaN.
        float scaleRatioX = parentRectSize.x / rectSize.x;
        float scaleRatioY = parentRectSize.y / rectSize.y;
        // The smaller ratio keeps the whole rect inside the parent; e.g. parent 800x600, rect
        // 400x400 gives 1.5.
        float scaleRatio = Mathf.Min(scaleRatioX, scaleRatioY);

        rt.localScale = new Vector3(scaleRatio, scaleRatio, 1f);
        rt.anchoredPosition = Vector2.zero;
    }

}
