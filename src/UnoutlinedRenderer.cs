using UnityEngine;

/// <summary>
/// Also runs in edit mode so the registry and the steam material are in place outside play mode.
/// </summary>
[ExecuteAlways]
public class UnoutlinedRenderer : MonoBehaviour {
  [Tooltip("Shader to draw this renderer with. Must do its own depth test against _SteamDilatedDepth (see Custom/Steam) since this renderer never goes through Unity's normal depth-tested render. Only used for SpriteRenderers — leave unassigned to default to Custom/Steam. Renderers with their own manually-assigned material (e.g. the steam wisp LineRenderers) ignore this.")]
  public Shader unoutlinedShader;

  private static readonly int s_SteamDilatedDepth = Shader.PropertyToID("_SteamDilatedDepth");
  private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

  private Renderer _renderer;
  private Material _instanceMaterial;
  private Material _originalMaterial;

  void OnEnable() {
    _renderer = GetComponent<Renderer>();

    // Outside play mode, bind a blank far-plane depth texture.
    if (!Application.isPlaying) {
      // Far plane is 0 under a reversed Z buffer and 1 otherwise, so black or white means nothing
      // in front.
      var blankDepth = SystemInfo.usesReversedZBuffer ? Texture2D.blackTexture : Texture2D.whiteTexture;
      Shader.SetGlobalTexture(s_SteamDilatedDepth, blankDepth);
    }
    // SpriteRenderers get a per-instance material so the sprite's main texture can seed
    // _MainTex on the Custom/Steam shader. LineRenderers (or any other renderer type) keep
    // whatever material they already have (e.g. the steam wisp sharedMaterial).
    if (_renderer is SpriteRenderer sr) {
      // An explicitly assigned shader wins; otherwise Custom/Steam is looked up by name.
      var shader = unoutlinedShader != null ? unoutlinedShader : Shader.Find("Custom/Steam");
      _instanceMaterial = new Material(shader) {
        hideFlags = HideFlags.HideAndDontSave,
      };
      if (sr.sprite != null) {
        _instanceMaterial.SetTexture(s_MainTex, sr.sprite.texture);
      }
      // Assigning .material makes this renderer use the instance material, which OnDisable
      // destroys after putting the original back.
      _originalMaterial = sr.sharedMaterial;
      sr.material = _instanceMaterial;
    }
    // Added on every enable and removed in OnDisable, so toggling the component keeps one entry
    // per enable.
    UnoutlinedRenderRegistry.Renderers.Add(_renderer);
  }

  void OnDisable() {
    UnoutlinedRenderRegistry.Renderers.Remove(_renderer);
    if (_instanceMaterial != null) {
      if (_renderer is SpriteRenderer sr) sr.sharedMaterial = _originalMaterial;
      if (Application.isPlaying) {
        // Destroy is deferred and is the call allowed in play mode; edit mode needs
        // DestroyImmediate.
        Object.Destroy(_instanceMaterial);
      } else {
        Object.DestroyImmediate(_instanceMaterial);
      }

      _instanceMaterial = null;
    }
  }
}
