/*
 * Blurs an image with a separable Gaussian. BuildKernel makes normalized 1D weights, and Apply
 * runs a horizontal pass then a vertical pass over the pixel array, with edge samples clamped.
 * CreateBlurredCopy wraps this with a PNG read and a PNG write.
 */
using System.IO;
using UnityEngine;

public static class GaussianBlur{

    // Copies the image at `sourcePath` to `destPath`, blurred with radius `radius` using a separable gaussian filter.
    public static void CreateBlurredCopy(string sourcePath, string destPath, int radius) { 
        // LoadImage resizes the 2x2 placeholder to the decoded image's size.
        byte[] sourceBytes = File.ReadAllBytes(sourcePath); Texture2D source = new Texture2D(2, 2); ImageConversion.LoadImage(source, sourceBytes);
        Texture2D blurred = Apply(source, radius);
        File.WriteAllBytes(destPath, ImageConversion.EncodeToPNG(blurred)); Object.Destroy(source); Object.Destroy(blurred);
    }

    public static Texture2D Apply(Texture2D source, int radius) { 
        // A radius of zero or less returns the input texture itself, not a new one.
        if (radius <= 0) {
            return source;
        }
        
        int width = source.width, height = source.height;
        // sigma value: radius/3
        float sigma = radius / 3f;
        float[] kernel = BuildKernel(radius, sigma);

        Color[] pixels = source.GetPixels();

        // horizontal pass
        Color[] horizontallyBlurred = new Color[pixels.Length]; for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                Color sum = Color.clear;
                for (int k = -radius; k <= radius; k++) {
                    // Clamping repeats edge pixels: at x=0 with k=-2 it samples x=0.
                    int sampleX = Mathf.Clamp(x + k, 0, width - 1);
                    sum += pixels[(y * width) + sampleX] * kernel[k + radius];
                }
                horizontallyBlurred[(y * width) + x] = sum;
            }
        }

        // vertical pass
        Color[] output = new Color[pixels.Length]; for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                Color sum = Color.clear;
                for (int k = -radius; k <= radius; k++) {
                    int sampleY = Mathf.Clamp(y + k, 0, height - 1);
                    // Reading the horizontal result gives the full 2D blur with 2(2r+1) samples
                    // per pixel instead of (2r+1)².
                    sum += horizontallyBlurred[(sampleY * width) + x] * kernel[k + radius];
                }
                output[(y * width) + x] = sum;
            }
        }

        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        result.SetPixels(output); result.Apply();
        return result;
    }

    static float[] BuildKernel(int radius, float sigma) {
        int size = (radius * 2) + 1; float[] kernel = new float[size];
        float runningSum = 0f;
        float twoSigmaSquared = 2f * sigma * sigma;
        for (int k = -radius; k <= radius; k++) {
            // With radius 1, sigma is 1/3, so the side weights are exp(-4.5) ≈ 0.011 against a
            // center weight of 1.
            float weight = Mathf.Exp(-(k * k) / twoSigmaSquared);
            kernel[k + radius] = weight; runningSum += weight;
        }
        // Normalizing makes the weights sum to 1, so flat areas keep their color and alpha.
        for (int i = 0; i < size; i++) {
            kernel[i] /= runningSum;
        }
        return kernel;
    }
}
