using static MachineManager;
using System;
using System.Collections.Generic;
using UnityEngine;

// Attach to the cat prefab root. Plays a random meow when clicked, with a light
// per-cat random pitch (position-hashed so each cat has a consistent personality).
// Other cats are unaffected.
[RequireComponent(typeof(AudioSource))]
public class CatInteractable : InteractableElement
{
    [Tooltip("Skips the per-cat random pitch below and uses this fixed value instead.")]
    public bool overridePitch = false;

    [Tooltip("Only used when Override Pitch is checked.")]
    public float pitchOverride = 1.0f;

    const float RandomPitchVariation = 0.08f;   // ±8% around the center, deterministic per cat
    const float RandomPitchCenter = 1.06f;     // average pitch slightly above neutral

    AudioClip[] meowClips;
    AudioClip[] lowMeowClips;
    AudioSource audioSource;
    float basePitch = 1.0f;

    int lastMeowIndex = -1;

    bool wantsGrossFood = false;

    void Start()
    {
        meowClips = LoadMeowClips();
        // The low clips line up by index with meowClips, and each missing "_low" clip falls back
        // to the normal one. This needs meowClips to be loaded first.
        lowMeowClips = LoadLowMeowClips(meowClips.Length);
        audioSource = GetComponent<AudioSource>();
        // Lets Start still get an AudioSource if GetComponent returns null.
        if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
        basePitch = overridePitch ? pitchOverride : RandomPitchForPosition(transform.position);
    }

    public void SetWantsGrossFood(bool wantsGrossFood)
    {
        this.wantsGrossFood = wantsGrossFood;
    }

    // Deterministic pitch in [center - variation, center + variation], derived from
    // the cat's position so it stays the same across scene loads.
    static float RandomPitchForPosition(Vector3 position)
    {
        int hash = HashPosition(position);
        // Map a random value seeded by the hash into [-1, 1] then scale by the variation.
        System.Random rng = new System.Random(hash);
        // NextDouble lies in [0,1), so the unit value lies in [-1,1). The pitch is then 1.06 ±
        // 0.08, which is within [0.98, 1.14).
        float unit = (float)rng.NextDouble() * 2f - 1f;
        return RandomPitchCenter + unit * RandomPitchVariation;
    }

    static int HashPosition(Vector3 position)
    {
        // Quantize to ~1cm so float noise on slightly-different positions doesn't shift the pitch.
        int xq = Mathf.RoundToInt(position.x * 100f);
        int yq = Mathf.RoundToInt(position.y * 100f);
        unchecked
        {
            // The unchecked block lets the multiply and xor mixing wrap on overflow instead of
            // throwing. Shifting as uint makes the shift logical.
            int h = xq * 374761393 + yq * 668265263;
            h = (h ^ (int)((uint)h >> 15)) * -2048144777;
            h = (h ^ (int)((uint)h >> 13)) * -1028477379;
            return h ^ (int)((uint)h >> 16);
        }
    }

    static AudioClip[] LoadMeowClips()
    {
        List<AudioClip> clips = new List<AudioClip>();
        // The Resources folder contains meow1, meow2, ... Walk upward
        // until we hit a missing index so adding new clips just works.
        for (int i = 1; ; i++)
        {
            AudioClip clip = Resources.Load<AudioClip>("Sound/meow" + i.ToString());
            if (clip == null) break;
            clips.Add(clip);
        }
        return clips.ToArray();
    }

    AudioClip[] LoadLowMeowClips(int count)
    {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++)
        {
            AudioClip clip = Resources.Load<AudioClip>("Sound/meow" + (i + 1).ToString() + "_low");
            clips[i] = clip != null ? clip : meowClips[i];
        }
        return clips;
    }

    public override void OnClick()
    {
        PlayRandomMeow();
    }

    void PlayRandomMeow()
    {
        // With no clips there is nothing to play. With exactly one clip, the no-repeat loop is
        // skipped, since it would never end.
        if (meowClips.Length == 0) return;
        int index = 0;
        if (meowClips.Length > 1)
        {
            // Avoid playing the same meow twice in a row.
            do
            {
                index = UnityEngine.Random.Range(0, meowClips.Length);
            } while (index == lastMeowIndex);
        }
        lastMeowIndex = index;
        // The pitch is set on the source before PlayOneShot, so every meow from this cat uses its
        // base pitch.
        audioSource.pitch = basePitch;
        AudioClip clip = wantsGrossFood ? lowMeowClips[index] : meowClips[index];
        audioSource.PlayOneShot(clip, SettingsManager.EffectiveSFXVolume);
    }
}
