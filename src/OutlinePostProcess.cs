/*
 * Defines a post-processing outline effect that runs before the rest of the stack. The settings
 * class exposes thresholds and toggles. The renderer copies them into the outline shader's
 * property sheet, turning each toggle into 1 or 0. It then allocates five full-size temporary
 * targets and queues six passes on the frame's command buffer. Each intermediate result is bound
 * as a global texture before the next pass is queued, so later passes can sample earlier outputs.
 * The composite pass writes to the frame's destination, and all temporaries are released at the
 * end of the same command buffer.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Post-processing effect that draws Roystan outlines onto the scene.
///
/// Tagged renderers must use <c>Custom/FlatColor</c> with their index color
/// applied (see <see cref="FlatColorIndexer"/>); renderers that aren't tagged
/// will not receive color-difference outlines.
/// </summary>
[Serializable]
[PostProcess(typeof(PostProcessOutlineRenderer), PostProcessEvent.BeforeStack, "Roystan/Post Process Outline")]
public sealed class PostProcessOutline : PostProcessEffectSettings
{
    /// <summary>
    /// Sent to the shader unchanged as _Scale; no resolution scaling happens in this class.
    /// </summary>
    [Tooltip("Outline thickness in pixels at 1080p. Automatically scales at other resolutions to keep visual thickness constant.")]
    public FloatParameter scale = new FloatParameter { value = 1.5f };

    [Tooltip("World-space (linear eye depth) difference required to draw a depth edge.")]
    public FloatParameter worldDepthThreshold = new FloatParameter { value = 0.05f };

    [Tooltip("Fit the expected depth from whichever neighbouring side has the smaller jump, instead of a flat threshold, so a real edge doesn't get its slope fitted across itself on tilted/curved surfaces.")]
    public BoolParameter slopeCompensation = new BoolParameter { value = true };

    [Tooltip("Fit the slope from raw (non-linear) depth instead of linear eye depth.")]
    public BoolParameter rawDepthSlope = new BoolParameter { value = false };

    [Tooltip("Also draw an edge where neighbouring surface normals diverge sharply — catches creased/curved geometry at similar depth that a depth-only test would miss.")]
    public BoolParameter normalEdgeDetection = new BoolParameter { value = true };

    /// <summary>
    /// Normals are compared by dot product, so -1 to 1 covers every possible pair of unit normals.
    /// </summary>
    [Range(-1f, 1f), Tooltip("Min dot product between neighbouring normals before it's an edge. Lower = only sharper creases count.")]
    public FloatParameter normalThreshold = new FloatParameter { value = 0.7f };

    [Tooltip("Also draw an edge where neighbouring pixel colors differ at all — catches flat-shaded/textured boundaries that share depth and normal.")]
    public BoolParameter colorDiffEdgeDetection = new BoolParameter { value = true };

    [Tooltip("Draw the outline overlay at all. Turn off to see just the index-color-corrected scene with no outlines.")]
    public BoolParameter showOverlay = new BoolParameter { value = true };
}

/// <summary>
/// Reads the current settings again each time Render is called, so inspector changes take effect on
/// the next frame.
/// </summary>
public sealed class PostProcessOutlineRenderer : PostProcessEffectRenderer<PostProcessOutline>
{
    /// <summary>
    /// Command-buffer IDs for the temporary targets; the shader reads results through the separate
    /// texture names declared below.
    /// </summary>
    private static readonly int s_EdgeMaskRT = Shader.PropertyToID("_OutlineEdgeMaskRT");
    private static readonly int s_ColorIndexRT = Shader.PropertyToID("_OutlineColorIndexRT");
    private static readonly int s_EdgeProximityMaskXRT = Shader.PropertyToID("_OutlineEdgeProximityMaskXRT");
    private static readonly int s_EdgeProximityMaskRT = Shader.PropertyToID("_OutlineEdgeProximityMaskRT");
    private static readonly int s_DilateRT = Shader.PropertyToID("_OutlineDilateRT");

    private static readonly int s_EdgeMaskTex = Shader.PropertyToID("_EdgeMaskTex");
    private static readonly int s_EdgeTex = Shader.PropertyToID("_EdgeTex");
    private static readonly int s_EdgeProximityMaskXTex = Shader.PropertyToID("_EdgeProximityMaskXTex");
    private static readonly int s_EdgeProximityMaskTex = Shader.PropertyToID("_EdgeProximityMaskTex");

    /// <summary>
    /// These indices select passes in the outline shader by position, so they must stay in step
    /// with that shader's pass order.
    /// </summary>
    private const int PassEdgeMask            = 0;
    private const int PassColorIndex          = 1;
    private const int PassEdgeProximityMaskX  = 2;
    private const int PassEdgeProximityMaskY  = 3;
    private const int PassDilate              = 4;
    private const int PassComposite           = 5;

    public override void Render(PostProcessRenderContext context)
    {
        // OR-ing keeps any depth modes the camera already had while making sure both depth and
        // depth-normals textures are produced for the edge tests.
        context.camera.depthTextureMode |= DepthTextureMode.Depth | DepthTextureMode.DepthNormals;

        // The shader is found by name every frame, and the property sheet for it comes from the
        // context's cache.
        var sheet = context.propertySheets.Get(Shader.Find("Hidden/Roystan/Outline Post Process"));
        sheet.properties.SetFloat("_Scale",                 settings.scale);
        sheet.properties.SetFloat("_WorldDepthThreshold",   settings.worldDepthThreshold);
        // Booleans are passed as 1 or 0 because only float setters are used for the shader
        // toggles.
        sheet.properties.SetFloat("_SlopeCompensation",     settings.slopeCompensation ? 1f : 0f);
        sheet.properties.SetFloat("_RawDepthSlope",          settings.rawDepthSlope ? 1f : 0f);
        sheet.properties.SetFloat("_NormalEdgeDetection",   settings.normalEdgeDetection ? 1f : 0f);
        sheet.properties.SetFloat("_NormalThreshold",        settings.normalThreshold);
        sheet.properties.SetFloat("_ColorDiffEdgeDetection", settings.colorDiffEdgeDetection ? 1f : 0f);
        sheet.properties.SetFloat("_ShowOverlay",            settings.showOverlay ? 1f : 0f);

        int width  = context.width;
        int height = context.height;
        var sourceFormat = context.sourceFormat;

        // Point filtering prevents index colors and masks from being averaged between neighbouring
        // texels. The proximity masks use single-channel R8, while the other targets match the
        // source format.
        context.command.GetTemporaryRT(s_EdgeMaskRT,              width, height, 0, FilterMode.Point, sourceFormat);
        context.command.GetTemporaryRT(s_ColorIndexRT,           width, height, 0, FilterMode.Point, sourceFormat);
        context.command.GetTemporaryRT(s_EdgeProximityMaskXRT,   width, height, 0, FilterMode.Point, RenderTextureFormat.R8);
        context.command.GetTemporaryRT(s_EdgeProximityMaskRT,    width, height, 0, FilterMode.Point, RenderTextureFormat.R8);
        context.command.GetTemporaryRT(s_DilateRT,                 width, height, 0, FilterMode.Point, sourceFormat);

        // Order matters here: each blit is queued right after the global binding it depends on, so
        // a pass sees only textures that were bound before it was queued.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, s_EdgeMaskRT,             sheet, PassEdgeMask);
        context.command.SetGlobalTexture(s_EdgeMaskTex, s_EdgeMaskRT);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, s_ColorIndexRT,           sheet, PassColorIndex);
        context.command.SetGlobalTexture(s_EdgeMaskTex, s_ColorIndexRT);
        // The X proximity result is bound to _EdgeProximityMaskXTex before the Y pass is queued,
        // which makes it available to that pass.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, s_ColorIndexRT, s_EdgeProximityMaskXRT, sheet, PassEdgeProximityMaskX);
        context.command.SetGlobalTexture(s_EdgeProximityMaskXTex, s_EdgeProximityMaskXRT);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, s_ColorIndexRT, s_EdgeProximityMaskRT,    sheet, PassEdgeProximityMaskY);
        context.command.SetGlobalTexture(s_EdgeProximityMaskTex, s_EdgeProximityMaskRT);
        // The dilation output is bound as _EdgeTex for the composite pass.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, s_ColorIndexRT, s_DilateRT,                 sheet, PassDilate);
        context.command.SetGlobalTexture(s_EdgeTex, s_DilateRT);
        // This is the only pass that writes to context.destination; it reads the original source
        // alongside the globally bound results.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination,      sheet, PassComposite);

        // Releases are commands in the same buffer, so they run after every blit above has been
        // issued.
        context.command.ReleaseTemporaryRT(s_EdgeMaskRT);
        context.command.ReleaseTemporaryRT(s_ColorIndexRT);
        context.command.ReleaseTemporaryRT(s_EdgeProximityMaskXRT);
        context.command.ReleaseTemporaryRT(s_EdgeProximityMaskRT);
        context.command.ReleaseTemporaryRT(s_DilateRT);
    }
}
