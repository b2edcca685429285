using System.Linq;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

// Copies the scene color, builds a dilated depth texture for the steam shaders, then draws every
// registered unoutlined renderer on top.
public sealed class SteamCompositeRenderer : PostProcessEffectRenderer<SteamComposite> {

  /// <summary>
  /// Temporary render target holding the dilated depth; allocated and released within each Render
  /// call.
  /// </summary>
  private static readonly int s_DilateTemp = Shader.PropertyToID("_SteamDilateTemp");
  private static readonly int s_SteamDilatedDepth = Shader.PropertyToID("_SteamDilatedDepth");
  private static readonly int s_DilateRadius = Shader.PropertyToID("_DilateRadius");
  private static readonly int s_TexelSize = Shader.PropertyToID("_TexelSize");

  private UnityEngine.Material _dilateMat;

  private static (int, int) SortKey(Renderer r) =>
    r is SpriteRenderer sr
      ? (SortingLayer.GetLayerValueFromID(sr.sortingLayerID), sr.sortingOrder)
      : (0, 0);

  public override void Render(PostProcessRenderContext context) {
    // No special shader, just draw color buffer to destination.
    RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination);

    // With nothing registered, the pass is only the plain copy above and skips the dilate work and
    // its temporary target.
    if (UnoutlinedRenderRegistry.Renderers.Count == 0) {
      return;
    }

    // Created lazily on the first frame that has registered renderers, and destroyed in Release.
    if (_dilateMat == null) {
      _dilateMat = new UnityEngine.Material(Shader.Find("Hidden/SteamDepthDilate")) {
        hideFlags = HideFlags.HideAndDontSave,
      };
    }

    // `outlineScale` is authored in 1080p-screen pixels.
    var dilateRadiusPixels = settings.outlineScale * (context.height / 1080f);
    // Example: outlineScale 4 at a 2160-pixel-tall target gives a radius of 8 pixels.
    _dilateMat.SetFloat(s_DilateRadius, dilateRadiusPixels);
    // Packs texel size into xy and the target size in pixels into zw.
    _dilateMat.SetVector(s_TexelSize, new Vector4(1f / context.width, 1f / context.height, context.width, context.height));

    // Prefer full-float precision for the dilated depth; fall back to half precision otherwise.
    var dilateFormat = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat)
        ? RenderTextureFormat.RFloat
        : RenderTextureFormat.ARGBHalf;
    // Point filtering keeps depth samples unblended, since averaging depths across an edge would
    // give values that belong to neither surface.
    context.command.GetTemporaryRT(s_DilateTemp, context.width, context.height, 0, FilterMode.Point, dilateFormat);

    // DontCare is enough because the fullscreen triangle overwrites every pixel.
    context.command.SetRenderTarget(s_DilateTemp, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store);
    context.command.DrawMesh(RuntimeUtilities.fullscreenTriangle, Matrix4x4.identity, _dilateMat, 0, 0);
    // Must be bound globally before the draws below, because their shaders sample
    // _SteamDilatedDepth themselves.
    context.command.SetGlobalTexture(s_SteamDilatedDepth, s_DilateTemp);

    // Load keeps the copied scene color so the renderers draw over it instead of over undefined
    // contents.
    context.command.SetRenderTarget(context.destination, RenderBufferLoadAction.Load, RenderBufferStoreAction.Store);
    // One DrawRenderer call per registered renderer in this camera's scene, in sorting order.
    foreach (var r in UnoutlinedRenderRegistry.Renderers
        .Where(r => r != null && r.enabled && r.sharedMaterial != null && r.gameObject.scene == context.camera.gameObject.scene)
        .OrderBy(SortKey)) {
      // Each renderer is drawn with its shared material; for SpriteRenderers that is the
      // per-instance material UnoutlinedRenderer assigned.
      context.command.DrawRenderer(r, r.sharedMaterial);
    }

    // Released after the draws have been recorded, since they sample this target through the
    // global texture.
    context.command.ReleaseTemporaryRT(s_DilateTemp);
  }

  public override void Release() {
    RuntimeUtilities.Destroy(_dilateMat);
    _dilateMat = null;
  }
}
