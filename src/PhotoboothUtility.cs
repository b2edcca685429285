using System.Collections;
using System.IO;
using UnityEngine;

// Shared helpers for Scripts/MachinePhotobooth.cs: chroma-keying a captured image's backdrop to
// alpha and tightening a subject's padding out of the captured frame.
public static class PhotoboothUtility
{
    // ------------------------------------------------------------------
    // Captured-image processing
    // ------------------------------------------------------------------

    public static void ConfigureAsSprite(string assetPath)
    {
    }

    /// <summary>
    /// Merges the bounds of all active renderers under root. With none, it returns a 1-unit box at
    /// root's position.
    /// </summary>
    public static Bounds GetVisibleBounds(GameObject root)
    {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(false);
        Bounds bounds = renderers.Length > 0 ? renderers[0].bounds : new Bounds(root.transform.position, Vector3.one);
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
        return bounds;
    }

    // Captures the camera's view into path, cropped to the central square region, downscaled to
    // outputResolution, chroma-keyed and trimmed to the subject.
    public static IEnumerator CaptureCropped(Camera camera, string path, int outputResolution, float cropFraction, float chromaKeyTolerance)
    {
        // The render texture matches the screen size so the crop maths uses screen proportions.
        int width = Screen.width;
        int height = Screen.height;

        RenderTexture fullRT = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);
        RenderTexture previousTarget = camera.targetTexture;
        camera.targetTexture = fullRT;
        // Waits for the end of the frame so the camera has rendered into fullRT before it is read
        // back.
        yield return new WaitForEndOfFrame();

        int squareSize = Mathf.Min(width, height);
        // At least one pixel, so a zero or tiny cropFraction still gives a valid texture.
        int cropSize = Mathf.Max(1, Mathf.RoundToInt(squareSize * cropFraction));
        int cropX = (width - cropSize) / 2;
        int cropY = (height - cropSize) / 2;

        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = fullRT;
        Texture2D croppedRaw = new Texture2D(cropSize, cropSize, TextureFormat.RGBA32, false);
        croppedRaw.ReadPixels(new Rect(cropX, cropY, cropSize, cropSize), 0, 0);
        croppedRaw.Apply();
        // The previous active render texture is restored before the camera's target is swapped
        // back.
        RenderTexture.active = previousActive;

        camera.targetTexture = previousTarget;
        RenderTexture.ReleaseTemporary(fullRT);

        // Downscale on the GPU with Graphics.Blit.
        RenderTexture downscaleRT = RenderTexture.GetTemporary(outputResolution, outputResolution, 0, RenderTextureFormat.ARGB32);
        // Stretches the crop to outputResolution pixels square, so 216 pixels become 512.
        Graphics.Blit(croppedRaw, downscaleRT);
        Object.Destroy(croppedRaw);

        RenderTexture.active = downscaleRT;
        Texture2D cropped = new Texture2D(outputResolution, outputResolution, TextureFormat.RGBA32, false);
        cropped.ReadPixels(new Rect(0, 0, outputResolution, outputResolution), 0, 0);
        // The downscaled pixels are read but not applied; they go to the GPU only through the
        // chroma key's Apply.
        RenderTexture.active = previousActive;
        RenderTexture.ReleaseTemporary(downscaleRT);

        ApplyChromaKey(cropped, chromaKeyTolerance);
        Texture2D trimmed = TrimToContentSquare(cropped);
        File.WriteAllBytes(path, trimmed.EncodeToPNG());
        // TrimToContentSquare returns the input itself when nothing is opaque, so the texture is
        // freed only once.
        if (trimmed != cropped) Object.Destroy(trimmed);
        Object.Destroy(cropped);
    }

    // Tightens the crop down to just the subject's own silhouette (after chroma key): everything
    // fully transparent is treated as background, and the square is centered on that silhouette's
    // bounding box, clamped to stay inside the frame.
    private static Texture2D TrimToContentSquare(Texture2D texture)
    {
        // Finds the bounding box of all pixels that are not fully transparent.
        int width = texture.width;
        int height = texture.height;
        Color32[] pixels = texture.GetPixels32();

        int minX = width;
        int maxX = -1;
        int minY = height;
        int maxY = -1;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (pixels[y * width + x].a == 0) continue;
                if (x < minX) minX = x;
                if (x > maxX) maxX = x;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }
        }

        // If every pixel is transparent, the texture is returned untrimmed.
        if (maxX < minX) return texture;

        // The square's side is the larger of the box's sides; a 100x60 box gives a 100-pixel
        // square.
        int trimSize = Mathf.Max(maxX - minX + 1, maxY - minY + 1);
        float contentCenterX = (minX + maxX + 1f) / 2f;
        float contentCenterY = (minY + maxY + 1f) / 2f;
        // The clamp keeps the square inside the image, so a subject near an edge is no longer
        // centered.
        int trimX = Mathf.Clamp(Mathf.RoundToInt(contentCenterX - trimSize / 2f), 0, width - trimSize);
        int trimY = Mathf.Clamp(Mathf.RoundToInt(contentCenterY - trimSize / 2f), 0, height - trimSize);

        Texture2D trimmed = new Texture2D(trimSize, trimSize, TextureFormat.RGBA32, false);
        trimmed.SetPixels(texture.GetPixels(trimX, trimY, trimSize, trimSize));
        trimmed.Apply();
        return trimmed;
    }

    // Per-pixel distance from the backdrop color (sampled from the first pixel) for every pixel,
    // and a boolean mask (indexed y * width + x, parallel to the distance array) of which pixels
    // belong to the contiguous, tolerance-bounded backdrop reached from the image's border.
    private static bool[] ComputeBackgroundMask(Color32[] pixels, int width, int height, float tolerance, out float[] distances)
    {
        // The backdrop colour is taken from pixel 0, the bottom-left corner in Unity's row order.
        Color32 background = pixels[0];
        distances = new float[pixels.Length];
        for (int i = 0; i < pixels.Length; i++)
        {
            Color32 pixel = pixels[i];
            float dr = (pixel.r - background.r) / 255f;
            float dg = (pixel.g - background.g) / 255f;
            float db = (pixel.b - background.b) / 255f;
            distances[i] = Mathf.Sqrt(dr * dr + dg * dg + db * db);
        }

        bool[] isBackground = new bool[pixels.Length];
        var queue = new System.Collections.Generic.Queue<int>();
        float[] localDistances = distances;

        // Marks one in-bounds pixel as background and queues it if it is within tolerance.
        void TryEnqueue(int bx, int by)
        {
            if (bx < 0 || bx >= width || by < 0 || by >= height) return;
            int bi = by * width + bx;
            // A pixel joins the backdrop only below twice the tolerance, and only once, so each
            // pixel is queued at most once.
            if (isBackground[bi] || localDistances[bi] >= tolerance * 2f) return;
            isBackground[bi] = true;
            queue.Enqueue(bi);
        }

        // The flood fill starts from every border pixel, so backdrop enclosed by the subject stays
        // opaque.
        for (int x = 0; x < width; x++) { TryEnqueue(x, 0); TryEnqueue(x, height - 1); }
        for (int y = 0; y < height; y++) { TryEnqueue(0, y); TryEnqueue(width - 1, y); }

        while (queue.Count > 0)
        {
            int idx = queue.Dequeue();
            int bx = idx % width;
            int by = idx / width;
            TryEnqueue(bx - 1, by);
            TryEnqueue(bx + 1, by);
            TryEnqueue(bx, by - 1);
            TryEnqueue(bx, by + 1);
        }

        return isBackground;
    }

    /// <summary>
    /// Makes backdrop pixels transparent in place and uploads the result with Apply.
    /// </summary>
    public static void ApplyChromaKey(Texture2D texture, float tolerance)
    {
        var pixels = texture.GetPixels32();
        var isBackground = ComputeBackgroundMask(pixels, texture.width, texture.height, tolerance, out float[] distances);

        for (int i = 0; i < pixels.Length; i++)
        {
            if (!isBackground[i]) continue;
            // Fades alpha in over one tolerance past the color-match threshold, so outlines blend
            // into the transparent backdrop rather than ending at a hard cut.
            var pixel = pixels[i];
            // Distance at or below the tolerance gives alpha 0, and 2x the tolerance would give
            // full alpha. With 0.08, a distance of 0.12 gives fade 0.5, or alpha 127.
            float fade = Mathf.Clamp01((distances[i] - tolerance) / tolerance);
            pixels[i] = new Color32(pixel.r, pixel.g, pixel.b, (byte)(fade * 255f));
        }

        texture.SetPixels32(pixels);
        texture.Apply();
    }
}
