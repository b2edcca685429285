using UnityEngine;

/// <summary>
/// Scatters crystalline frost flakes on a shared spherical shell around the lens.
/// Attach to a parent GameObject; children are the individual flakes.
/// </summary>
[ExecuteAlways]
public class FrostScript : MonoBehaviour
{
    public float radius = 0.4f;

    public float orbitSpeed = 0.3f;

    private Transform[] flakes;
    private float[] phases;

    private void Awake()
    {
        InitFlakes();
        UpdateFlakes();
    }

    private void OnValidate()
    {
        InitFlakes();
        UpdateFlakes();
    }

    private void Update()
    {
        UpdateFlakes();
    }

    // ------------------------------------------------------------------ //
    //  Init / Update
    // ------------------------------------------------------------------ //

    private void InitFlakes()
    {
        // Flakes are read only here, so children added or removed later are not tracked until
        // Awake or OnValidate runs again.
        int count = transform.childCount;
        phases = new float[count];
        // Spreads flakes evenly around the circle; with 4 children the step is PI/2, so phases are
        // 0, 90, 180 and 270 degrees. Zero children gives an empty array and no division.
        float step = count > 0 ? Mathf.PI * 2f / count : 0f;

        flakes = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            flakes[i] = transform.GetChild(i);
            phases[i] = step * i;
        }
    }

    private void UpdateFlakes()
    {
        if (flakes == null) return;

        // In edit mode time is held at 0, so the flakes stay at their resting phases instead of
        // drifting in the editor.
        float t = Application.isPlaying ? Time.time : 0f;
        Camera cam = Camera.main;

        for (int i = 0; i < flakes.Length; i++)
        {
            float angle = t * orbitSpeed + phases[i];
            float fx    = Mathf.Cos(angle) * radius;
            float fy    = Mathf.Sin(angle) * radius;
            // Slightly recessed into the SDF sphere so flakes read as ON the surface.
            // Add a small radial wobble so neighbors don't move in rigid lockstep.
            float fz    = -radius + -0.3f + -0.07f * Mathf.Sin(angle * 4f);

            // Local position, so the orbit follows the parent; the fixed negative z keeps every
            // flake on the near side of the shell.
            flakes[i].localPosition = new Vector3(fx, fy, fz);

            // Rotate the flake quad to always face the camera
            if (cam != null)
                flakes[i].rotation = cam.transform.rotation;
        }
    }
}
