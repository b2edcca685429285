using UnityEngine;

/// <summary>
/// Swaps any renderer whose material uses the <c>Custom/FlatColor</c> shader
/// over to the index-color companion material that
/// <see cref="OutlineColorTableBinder"/> provides for its authored color, so
/// each tagged surface encodes as its assigned index color.
/// </summary>
[ExecuteAlways]
public class FlatColorIndexer : MonoBehaviour
{
    /// <summary>
    /// ExecuteAlways makes this run in edit mode as well as play mode. Only this object's own
    /// renderer is handled; a missing renderer comes through as null and Apply ignores it.
    /// </summary>
    private void OnEnable()
    {
        Apply(GetComponent<Renderer>());
    }

    /// <summary>
    /// Swap this renderer's <c>Custom/FlatColor</c> materials over to their
    /// index-color companion material if their color has a table entry.
    /// Source colors with no table entry are left alone. Returns true only when
    /// at least one such material had no authored-color record and no table
    /// entry — i.e. a material that was never tagged.
    /// </summary>
    public static bool Apply(Renderer renderer)
    {
        if (renderer == null) return false;

        // The getter hands back an array copy, so edits only take effect once it is assigned back
        // below.
        var materials = renderer.sharedMaterials;
        bool changed = false;
        bool foundUntaggedCandidate = false;
        for (int i = 0; i < materials.Length; i++)
        {
            var material = materials[i];
            if (material == null) continue;
            // Only an exact shader-name match qualifies.
            if (material.shader == null || material.shader.name != "Custom/FlatColor") continue;

            // Prefer the authored-color record kept by OutlineColorTableBinder;
            // fall back to the material's _Color.
            Color authoredColor;
            bool hadAuthoredColorRecord;
            // Nothing more to do in this branch: TryGetSourceColor has already filled
            // authoredColor.
            if (hadAuthoredColorRecord = OutlineColorTableBinder.TryGetSourceColor(material, out authoredColor))
            {
            }
            else if (material.HasProperty(s_Color))
            {
                authoredColor = material.GetColor(s_Color);
            }
            else
            {
                // A FlatColor material with neither a record nor _Color is skipped and never
                // reported as untagged.
                continue;
            }

            Color indexColor;
            if (!OutlineColorTableBinder.TryGetIndexColor(authoredColor, out indexColor))
            {
                // No table entry for this color: report it only when it never
                // had an authored-color record.
                if (!hadAuthoredColorRecord)
                {
                    // A material with an authored-color record whose color has since left the
                    // table is skipped silently.
                    foundUntaggedCandidate = true;
                }
                continue;
            }
            var targetMaterial = OutlineColorTableBinder.GetIndexColorMaterial(indexColor, authoredColor);
            // Already on its companion material, so repeated calls make no change.
            if (targetMaterial == material) continue;

            materials[i] = targetMaterial;
            changed = true;
        }

        if (changed)
        {
            // Written back only when a slot changed, so untouched renderers are never reassigned.
            renderer.sharedMaterials = materials;
        }

        // This result is independent of whether any material was swapped.
        return foundUntaggedCandidate;
    }

    /// <summary>
    /// Runs <see cref="Apply"/> on every renderer under <paramref name="root"/>,
    /// including inactive ones. Returns true if any of them reported an
    /// untagged material.
    /// </summary>
    public static bool ApplyToHierarchy(GameObject root)
    {
        bool foundUntaggedCandidate = false;
        // Inactive children are included; root must not be null.
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            if (Apply(renderer))
            {
                foundUntaggedCandidate = true;
            }
        }
        return foundUntaggedCandidate;
    }

    private static readonly int s_Color = Shader.PropertyToID("_Color");
}
