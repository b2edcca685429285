using System.Collections.Generic;

using UnityEngine;

// Registry of renderers drawn by the steam composite pass.
// * deps: UnoutlinedRenderer (populates it), SteamCompositeRenderer (draws it).
public static class UnoutlinedRenderRegistry {
  /// <summary>
  /// Mutated from OnEnable/OnDisable; entries can be destroyed objects, so readers must skip nulls.
  /// </summary>
  public static readonly List<Renderer> Renderers = new();
}
