/*
 * Settings for a post-processing effect that runs after the stack, with one outline-scale value
 * passed to SteamCompositeRenderer. Its default of 1 differs from the outline effect's 1.5.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(SteamCompositeRenderer), PostProcessEvent.AfterStack, "Custom/Steam Composite")]
public sealed class SteamComposite : PostProcessEffectSettings
{
    [Tooltip("Match this to the Outline effect's Scale parameter so the depth dilation radius covers the full outline edge.")]
    public FloatParameter outlineScale = new FloatParameter { value = 1f };
}
