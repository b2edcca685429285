using UnityEngine;
using System.Collections.Generic;

[ExecuteAlways]
public class HotFoodSteamManager : MonoBehaviour
{
    // A. LineRenderer[] lines | Represents each individual steam line
    public LineRenderer[] lines;

    // B. float frequency | Value which diminishes the ends of steam lines
    public float frequency;

    // C. float speed | Speed at which the lines sway
    public float speed;

    // D. float distanceBetween | Distance between individual steam lines
    public float distanceBetween;

    // E. float baseHeight | Height of the middle line
    public float baseHeight;

    // F. int pointsInLine | How points are plotted along an individual line
    public int pointsInLine;

    // G. List<int> numPoints | How many points to draw across the middle, and right and left lines
    private List<int> numPoints;

    /// <summary>
    /// Invoked once at beginning of execution
    /// </summary>
    private void Awake()
    {
        InitLines();
        UpdateLines();
    }

    /// <summary>
    /// Invoked immediately at the time inspector is opened
    /// </summary>
    private void OnValidate()
    {
        InitLines();
        UpdateLines();
    }

    /// <summary>
    /// Invoked once every frame
    /// </summary>
    private void Update()
    {
        UpdateLines();
    }

    /// <summary>
    /// Inintializes each of the lines for the animation
    /// </summary>
    private void InitLines()
    {
        if(lines == null) return;

        // Exactly three entries, so a lines array longer than three throws on numPoints[i]; every
        // line gets the same point count.
        numPoints = new() {pointsInLine, pointsInLine, pointsInLine};

        for(int i = 0; i < lines.Length; i++)
        {
            if (lines[i] == null) continue;
            lines[i].positionCount = numPoints[i];
            
            // Width is thinnest at both ends and widest at the middle of each line, giving a
            // tapered wisp.
            AnimationCurve curve = new(new Keyframe(0, 0.009f), new Keyframe(0.5f, 0.08f), new Keyframe(1, 0.009f));
            lines[i].widthCurve = curve;
        }
    }

    /// <summary>
    /// Updates line animation
    /// </summary>
    private void UpdateLines()
    {
        if(numPoints == null || lines == null) return;

        if (Camera.main != null && transform.parent != null)
        {
            float Xcam = Camera.main.transform.position.x;
            float Ycam = Camera.main.transform.position.y;
            float Xspr = transform.parent.position.x;

            // Angle from the camera to the parent in the XY plane only; the camera's z is ignored.
            float rotation = (float)System.Math.Atan2(transform.parent.position.y - Ycam, Xspr - Xcam) * Mathf.Rad2Deg;

            // The extra 90 degrees turns the lines to stand across that camera-to-parent
            // direction, keeping x and y rotation as they are.
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, rotation + 90);
        }

        float time = Application.isPlaying ? Time.time : 0;
        // Index 1 is the middle line and tallest; the outer lines are half and three quarters of
        // baseHeight. This assumes exactly three lines.
        List<float> offsets = new() { baseHeight*0.5f, baseHeight, baseHeight*0.75f };

        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i] == null) continue;
            for (int j = 0; j < numPoints[i]; j++)
            {
                // Calculate current offset from origin and height of point
                float offset = offsets[i] / numPoints[i] * j + 0.4f; // current offset, used to calculate new height

                // (i - 1) puts line 0 left of centre, line 1 on it and line 2 to the right; the
                // sine sway is scaled to plus or minus 0.05.
                Vector3 Point = new(Mathf.Sin(-time * speed + offset * frequency) / 20 + (i - 1) * distanceBetween, 0, -offset);

                // Set calculated point
                lines[i].SetPosition(j, Point);
            }
        }
    }
}
