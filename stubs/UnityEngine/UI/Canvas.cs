// Stand-in for the Unity engine (not the engine): Canvas, CanvasGroup, CanvasRenderer and the UI text enums.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    // A root canvas that is not in world space covers the screen: its RectTransform is driven to the screen
    // size divided by scaleFactor (each frame, and on ForceUpdateCanvases), as the engine does.
    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> enabledCanvases = new List<Canvas>();
        RenderMode mode = RenderMode.ScreenSpaceOverlay;
        float scale = 1f;

        public RenderMode renderMode { get => mode; set { mode = value; DriveRect(); } }
        public float scaleFactor { get => scale; set { if (value > 0f) { scale = value; DriveRect(); } } }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public int targetDisplay { get; set; }
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) return false;
                }
                return true;
            }
        }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) root = c;
                }
                return root;
            }
        }

        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        // Runs the canvas scalers, sizes the root canvases and lays out every layout group under them.
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas c in enabledCanvases.ToArray())
            {
                if (c == null || !c.isActiveAndEnabled || !c.isRootCanvas) continue;
                CanvasScaler scaler = c.GetComponent<CanvasScaler>();
                if (scaler != null && scaler.isActiveAndEnabled) scaler.Handle();
                c.DriveRect();
                if (c.transform is RectTransform rt) LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            }
            willRenderCanvases?.Invoke();
        }

        internal static void ResetState() { enabledCanvases.Clear(); }

        void OnEnable() { if (!enabledCanvases.Contains(this)) enabledCanvases.Add(this); DriveRect(); }
        void OnDisable() => enabledCanvases.Remove(this);

        internal void DriveRect()
        {
            if (!(transform is RectTransform rt) || mode == RenderMode.WorldSpace || !isActiveAndEnabled || !isRootCanvas) return;
            float w = Screen.width, h = Screen.height;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / scale, h / scale);
            rt.anchoredPosition = new Vector2(w / 2f, h / 2f);
            Camera cam = mode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            if (cam == null)
            {
                rt.position = new Vector3(w / 2f, h / 2f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(scale, scale, scale);
            }
            else
            {
                // In front of the camera at planeDistance, scaled so the canvas fills the view.
                float worldHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * (float)Math.Tan(cam.fieldOfView * Math.PI / 360.0);
                float s = worldHeight * scale / Math.Max(1f, h);
                rt.rotation = cam.transform.rotation;
                rt.position = cam.transform.position + cam.transform.forward * planeDistance;
                rt.localScale = new Vector3(s, s, s);
            }
        }
    }

    /// <summary>
    /// This stub only stores the values. In Unity, alpha fades every UI element under the group,
    /// and interactable and blocksRaycasts control input for them.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    // Keeps the colour and alpha that the UI sets on it (Toggle's checkmark fades through it); draws nothing.
    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;
        float alpha = 1f;
        public bool cull { get; set; }
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
        public void SetAlpha(float a) => alpha = a;
        public float GetAlpha() => alpha;
        /// <summary>
        /// Clear does nothing here. In Unity it removes the vertices and mesh the renderer holds.
        /// </summary>
        public void Clear() { }
    }
}
