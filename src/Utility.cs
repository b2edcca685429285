/*
 * Static helpers and nested types for a grid-based 2D scene. They build unit quads and grid
 * backgrounds, turn grid cells into centered world positions, parse hex colors, read and write
 * level files through native file dialogs, and move things along paths. The path code is layered:
 * Direction supplies four cardinal unit steps plus a neutral ABOVE value, all compared by
 * reference. Segment subclasses return positions for a normalized t, and Path chains segments by
 * cumulative length and sets a per-segment height in z. Several helpers read LevelInfo or
 * Camera.main, so they need a loaded level and a main camera.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.Rendering.PostProcessing;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using SFB;
using Object = UnityEngine.Object;

/// <summary>
/// Nested types are reached as Utility.Path, Utility.Direction and so on.
/// </summary>
public static class Utility
{
    /// <summary>
    /// Builds a one-unit square centered on the origin in the XY plane, and callers size it with
    /// transform.localScale, as Rectangle does. The triangles 0,2,1 and 1,2,3 wind clockwise when
    /// seen from negative z, which Unity treats as the front face. The UVs map each corner to a
    /// texture corner, so the material spans the quad once.
    /// </summary>
    public static GameObject CreateQuadGameObject(string name, Material material) {
        GameObject quad = new GameObject(name);
        quad.AddComponent<MeshRenderer>();
        MeshFilter meshFilter = quad.AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        mesh.name = "Procedural Square";
        Vector3[] vertices = {
            new Vector3(-0.5f, -0.5f, 0.0f),
            new Vector3( 0.5f, -0.5f, 0.0f),
            new Vector3(-0.5f,  0.5f, 0.0f),
            new Vector3( 0.5f,  0.5f, 0.0f),
        };
        mesh.vertices = vertices;
        int[] triangles = {
            0, 2, 1,
            1, 2, 3
        };
        mesh.triangles = triangles;
        Vector2[] uv = {
            new Vector2(0f, 0f),
            new Vector2(1f, 0f),
            new Vector2(0f, 1f),
            new Vector2(1f, 1f),
        };
        mesh.uv = uv;
        mesh.RecalculateNormals();
        meshFilter.mesh = mesh;
        quad.GetComponent<Renderer>().material = material;
        return quad;
    }

    public static Vector3 GridToWorld(Vector3 vector) {
        return GridToWorld(vector.x, vector.y);
    }

    /// <summary>
    /// Shifts grid coordinates so the level's centering box is centered on the world origin and
    /// each integer cell maps to its center. With a centering width of 4, x = 0 gives -1.5 and x =
    /// 3 gives 1.5. z stays 0, and the Vector3 overload uses only x and y.
    /// </summary>
    public static Vector3 GridToWorld(float x, float y) {
        float adjustedX = (x - (LevelInfo.GetCenteringWidth() / 2f) + 0.5f);
        float adjustedY = (y - (LevelInfo.GetCenteringHeight() / 2f) + 0.5f);
        return new Vector3(adjustedX, adjustedY);
    }

    public static Vector3 WorldToScreen(int x, int y, int z) {
        return WorldToScreen(new Vector3(x, y, z));
    }

    /// <summary>
    /// Needs a camera tagged MainCamera. The returned z is the distance from that camera in world
    /// units.
    /// </summary>
    public static Vector3 WorldToScreen(Vector3 vector) {
        return Camera.main.WorldToScreenPoint(vector);
    }

    public static void ClearConsole()
    {
    }

    /// <summary>
    /// Logs all entries as one line of {key: value} pairs in the dictionary's enumeration order; an
    /// empty dictionary logs an empty string.
    /// </summary>
    public static void PrintDictionary<T, V>(Dictionary<T, V> dictionary) {
        string output = "";
        foreach (KeyValuePair<T, V> entry in dictionary) {
            output += "{" + entry.Key + ": " + entry.Value + "}";
        }
        Debug.Log(output);
    }

    /// <summary>
    /// Integer cell rectangle whose corners (x1, y1) and (x2, y2) are both inclusive. Width and
    /// height come out zero or negative if x2 &lt; x1 or y2 &lt; y1.
    /// </summary>
    [Serializable]
    public class Rectangle
    {
        public int x1, y1, x2, y2;

        public Rectangle(int x1, int y1, int x2, int y2) {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        /// <summary>
        /// Inclusive count: x1 = 2 and x2 = 5 give 4 cells.
        /// </summary>
        public int GetWidth() {
            return x2 - x1 + 1;
        }

        public int GetHeight() {
            return y2 - y1 + 1;
        }

        /// <summary>
        /// Both edges count as inside, matching the inclusive corners.
        /// </summary>
        public bool Contains(int x, int y) {
            return x >= x1 && y >= y1 && x <= x2 && y <= y2;
        }

        public Rectangle Clone() {
            return new Rectangle(x1, y1, x2, y2);
        }

        /// <summary>
        /// Wraps the background in an empty holder. Passing true to SetParent keeps the
        /// background's world position and scale as computed, and inEditor picks which material
        /// name is loaded.
        /// </summary>
        public GameObject CreateBackgroundDecoration(bool inEditor) {
            GameObject holder = new GameObject("Background Decoration Holder");
            GameObject background = CreateBackgroundDecoration(inEditor ? "EditorGridMaterial" : "GridMaterial");
            background.transform.SetParent(holder.transform, true);
            return holder;
        }

        /// <summary>
        /// Stretches the unit quad to the rectangle's cell size and puts its center on the
        /// rectangle's center in level-centered coordinates. For a level width of 10 and x1 = 2, x2
        /// = 5, the center x is -5 + 2 + 2 = -1. The z of -0.001 puts it just off the z = 0 plane.
        /// </summary>
        private GameObject CreateBackgroundDecoration(string materialNameOrColor) {
            GameObject background = GenerateBackgroundDecoration("Background", materialNameOrColor);
            background.transform.localScale = new Vector3(GetWidth(), GetHeight(), 1);
            background.transform.position = new Vector3(-LevelInfo.GetWidth() / 2f + GetWidth() / 2f + x1, -LevelInfo.GetHeight() / 2f + GetHeight() / 2f + y1, -0.001f);
            return background;
        }
        
        private static GameObject GenerateBackgroundDecoration(string name, string materialNameOrColor) {
            Material material = null;
            // A name without a leading # is a material in 2D/Materials.
            if (!materialNameOrColor.StartsWith("#")) material = Resources.Load<Material>("2D/Materials/" + materialNameOrColor);
            // A leading # builds a fresh Unlit/Color material tinted by HexToColor, so each such
            // call creates a new Material instance.
            if (materialNameOrColor.StartsWith("#")) {
                material = new Material(Shader.Find("Unlit/Color"));
                material.color = HexToColor(materialNameOrColor);
            }
            return CreateQuadGameObject(name, material);
        }
    }

    /// <summary>
    /// Accepts RRGGBB with or without the #. For example "#FF8000" gives r = 1, g = 128/255 ≈ 0.50
    /// and b = 0, and the three-argument Color constructor sets alpha to 1. Unparseable text logs
    /// an error and yields white rather than throwing.
    /// </summary>
    public static Color HexToColor(string hex) {
        hex = hex.TrimStart('#');
        if (int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int hexValue)) {
            float r = ((hexValue >> 16) & 0xFF) / 255f;
            float g = ((hexValue >> 8) & 0xFF) / 255f;
            float b = (hexValue & 0xFF) / 255f;
            return new Color(r, g, b);
        } else {
            Debug.LogError("Invalid hex color code: " + hex);
            return Color.white;
        }
    }

    /// <summary>
    /// Fixed direction values that the code compares with == by reference, so the static instances
    /// below are the values callers should hold. Angles run counterclockwise from +x, matching
    /// Quaternion.Euler(0, 0, angle) in Path.RotateToFace. ABOVE has a zero vector and is left out
    /// of CARDINAL.
    /// </summary>
    [Serializable]
    public class Direction
    {
        public static readonly Direction RIGHT = new Direction("Right", new Vector3Int(1, 0), 0);
        public static readonly Direction UP = new Direction("Up", new Vector3Int(0, 1), 90);
        public static readonly Direction LEFT = new Direction("Left", new Vector3Int(-1, 0), 180);
        public static readonly Direction DOWN = new Direction("Down", new Vector3Int(0, -1), 270);
        public static readonly Direction ABOVE = new Direction("Above", new Vector3Int(0, 0), 0);

        public static readonly Direction[] CARDINAL = {
            RIGHT, UP, LEFT, DOWN
        };

        /// <summary>
        /// Lookup for FromString, keyed by the exact, case-sensitive names.
        /// </summary>
        public static Dictionary<string, Direction> Directions = new Dictionary<string, Direction> {{"Right", RIGHT}, {"Up", UP}, {"Left", LEFT}, {"Down", DOWN}, {"Above", ABOVE}};

        private readonly string name;
        private readonly Vector3Int vector;
        private readonly float angle; // Angle in degrees

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static Direction FromString(string name) {
            return Directions[name];
        }

        private Direction(string name, Vector3Int vector, float angle) {
            this.name = name;
            this.vector = vector;
            this.angle = angle;
        }

        public string GetName() {
            return name;
        }

        public Vector3Int GetVector() {
            return vector;
        }

        public float GetAngle() {
            return angle;
        }

        /// <summary>
        /// Maps each cardinal to its neighbor one quarter turn clockwise, and ABOVE maps to itself.
        /// Any other instance falls through to the exception.
        /// </summary>
        public Direction RotateClockwise() {
            if (this == RIGHT) return DOWN;
            if (this == UP) return RIGHT;
            if (this == LEFT) return UP;
            if (this == DOWN) return LEFT;
            if (this == ABOVE) return ABOVE;
            throw new Exception("Utility: RotateClockwise(): Direction was neither UP, DOWN, LEFT, RIGHT, or ABOVE.");
        }

        public Direction RotateCounterclockwise() {
            if (this == RIGHT) return UP;
            if (this == UP) return LEFT;
            if (this == LEFT) return DOWN;
            if (this == DOWN) return RIGHT;
            if (this == ABOVE) return ABOVE;
            throw new Exception("Utility: RotateCounterclockwise(): Direction was neither UP, DOWN, LEFT, RIGHT, or ABOVE.");
        }

        public Direction Flip() {
            if (this == RIGHT) return LEFT;
            if (this == UP) return DOWN;
            if (this == LEFT) return RIGHT;
            if (this == DOWN) return UP;
            if (this == ABOVE) return ABOVE;
            throw new Exception("Utility: Flip(): Direction was neither UP, DOWN, LEFT, RIGHT, or ABOVE.");
        }

        /// <summary>
        /// Rotates this direction by the angle of the argument, with RIGHT (0 degrees) as the
        /// identity: UP.Rotate(UP) is LEFT and UP.Rotate(LEFT) is DOWN. ABOVE as the argument
        /// throws, though ABOVE itself rotates to ABOVE.
        /// </summary>
        public Direction Rotate(Direction direction) {
            if (direction == RIGHT) return this;
            if (direction == DOWN) return RotateClockwise();
            if (direction == LEFT) return Flip();
            if (direction == UP) return RotateCounterclockwise();
            throw new Exception("Utility: Rotate(): Direction was neither UP, DOWN, LEFT, or RIGHT.");
        }

        /// <summary>
        /// Picks the dominant axis of the x/y difference and ignores z. Ties go horizontal, so
        /// (0,0) to (2,-2) gives RIGHT.
        /// </summary>
        public static Direction GetDirectionTo(Vector3 from, Vector3 to) {
            Vector2 delta = new Vector2(to.x - from.x, to.y - from.y);
            if (delta.x == 0 && delta.y == 0) {
                return DOWN; // Can't resolve same tiles, default to down
            }
            if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y)) {
                return delta.x > 0 ? RIGHT : LEFT;
            } else {
                return delta.y > 0 ? UP : DOWN;
            }
        }
    }

    /// <summary>
    /// Curve piece evaluated by a normalized t, where t outside 0..1 is allowed so callers can
    /// extrapolate past either end. Rotate and the endpoint setters change a segment in place,
    /// which is why Path.Clone clones each segment rather than sharing it.
    /// </summary>
    public abstract class Segment {
        /// <summary> The total arc‑length of this segment.</summary>
        public abstract float Length { get; }

        /// <summary> World‑space position at the very start (t = 0).</summary>
        public abstract Vector3 StartPoint { get; set; }

        /// <summary> World‑space position at the very end (t = 1).</summary>
        public abstract Vector3 EndPoint { get; set; }

        /// <summary>
        /// Unit-length tangents that Path uses for linear extrapolation before the start and after
        /// the end.
        /// </summary>
        public abstract Vector3 StartTangent { get; }
        public abstract Vector3 EndTangent { get; }

        /// <summary>Return the world position at a (possibly out‑of‑range) t.</summary>
        /// <param name="t">Normalized time along the segment</param>
        public abstract Vector3 Evaluate(float t);

        /// <summary>Rigidly rotate this segment about the (0,0,0) point.</summary>
        public abstract void Rotate(Quaternion rotation);

        public abstract Segment Clone();
    }

    /// <summary>A two‑point linear segment.</summary>
    public class LinearSegment : Segment {
        /// <summary>
        /// Length and tangents are computed from these two points on every access, so moving a
        /// point needs no rebuild.
        /// </summary>
        private Vector3 p0, p1;

        public LinearSegment(Vector3 p0, Vector3 p1) {
            this.p0 = p0;
            this.p1 = p1;
        }

        public override float Length => Vector3.Distance(p0, p1);
        public override Vector3 StartPoint { get => p0; set => p0 = value; }
        public override Vector3 EndPoint   { get => p1; set => p1 = value; }

        /// <summary>
        /// If the two points coincide, Unity's normalized returns the zero vector, so extrapolation
        /// stays at the point.
        /// </summary>
        public override Vector3 StartTangent => (p1 - p0).normalized;
        public override Vector3 EndTangent => StartTangent;

        /// <param name="t">Normalized time along the segment</param>
        public override Vector3 Evaluate(float t) => Vector3.LerpUnclamped(p0, p1, t);

        public override Segment Clone() => new LinearSegment(p0, p1);

        public override void Rotate(Quaternion rotation) {
            p0 = rotation * p0;
            p1 = rotation * p1;
        }
    }

    /// <summary>
    /// Cubic Bézier whose Evaluate treats t as a fraction of arc length rather than the curve
    /// parameter, so equal steps of t move roughly equal distances. Any change to the control
    /// points must be followed by RebuildSamples, as the setters and Rotate do, to keep the table
    /// in step.
    /// </summary>
    public class BezierSegment : Segment {
        private Vector3 p0, p1, p2, p3;

        /// <summary>
        /// Number of chord intervals in the arc-length table.
        /// </summary>
        const int ArcLengthSamples = 64;
        private Vector3[] samplePoints;
        private float[] sampleDistances;
        /// <summary>
        /// Sum of the 64 chord lengths. It is slightly shorter than the exact curve length, but it
        /// is the value that both Evaluate and Path use.
        /// </summary>
        private float length;

        public BezierSegment(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            RebuildSamples();
        }

        private void RebuildSamples() {
            // Generate 65 points along the curve
            samplePoints = new Vector3[ArcLengthSamples + 1];
            sampleDistances = new float[ArcLengthSamples + 1];
            samplePoints[0] = EvaluateRaw(0f);
            sampleDistances[0] = 0f;
            for (int i = 1; i <= ArcLengthSamples; ++i) {
                samplePoints[i] = EvaluateRaw((float)i / ArcLengthSamples);
                // Each entry is the running distance from the start, so the array never decreases
                // and can be binary-searched.
                sampleDistances[i] = sampleDistances[i - 1] + Vector3.Distance(samplePoints[i], samplePoints[i - 1]);
            }
            length = sampleDistances[ArcLengthSamples];
        }

        private Vector3 EvaluateRaw(float t) {
            // Cubic Bézier formula
            float u = 1f - t;
            return u * u * u * p0
                 + 3f * u * u * t * p1
                 + 3f * u * t * t * p2
                 + t * t * t * p3;
        }

        public override float Length => length;
        public override Vector3 StartPoint {
            get => p0;
            // Moving an endpoint leaves p1 and p2 where they were, so the curve's shape near that
            // end changes too.
            set { p0 = value; RebuildSamples(); }
        }
        public override Vector3 EndPoint {
            get => p3;
            set { p3 = value; RebuildSamples(); }
        }

        public override Vector3 StartTangent => (p1 - p0).normalized;
        public override Vector3 EndTangent => (p3 - p2).normalized;

        /// <summary>Return the world position at a (possibly out‑of‑range) t.</summary>
        /// <param name="t">Normalized time along the segment</param>
        public override Vector3 Evaluate(float t) {
            // Beyond either end the point continues along the end tangent, t times length units
            // away. With length 2, t = -0.5 gives p0 minus one unit of StartTangent.
            if (t < 0f) return p0 + t * length * StartTangent; // Extrapolate linearly
            if (t > 1f) return p3 + (t - 1) * length * EndTangent; // Extrapolate linearly
            // Convert t → distance on this segment
            float targetDist = t * length;
            // Binary search to find the sample interval containing targetDist
            int index = Array.BinarySearch(sampleDistances, targetDist);
            // On a miss, BinarySearch returns the complement of the insertion point, and
            // subtracting one gives the sample just below targetDist. The clamp keeps index + 1
            // valid, so t = 1, an exact hit on the last entry, lands on interval 63 with fraction
            // 1.
            if (index < 0) index = ~index - 1;
            index = Mathf.Clamp(index, 0, ArcLengthSamples - 1);
            // Interpolate within the small gap to smooth motion
            float d0 = sampleDistances[index];
            float d1 = sampleDistances[index + 1];
            // A zero-width interval, as when neighbouring samples coincide, snaps to the later
            // sample instead of dividing by zero.
            float localFraction = (d1 - d0) < Mathf.Epsilon ? 1f : (targetDist - d0) / (d1 - d0);
            return Vector3.Lerp(samplePoints[index], samplePoints[index + 1], localFraction);
        }

        /// <summary>
        /// Rotation keeps the length but moves every sample point, so the table is rebuilt.
        /// </summary>
        public override void Rotate(Quaternion rotation) {
            p0 = rotation * p0;
            p1 = rotation * p1;
            p2 = rotation * p2;
            p3 = rotation * p3;
            RebuildSamples();
        }

        public override Segment Clone() => new BezierSegment(p0, p1, p2, p3);
    }

    /// <summary>
    /// Chain of segments traversed by one t value. t is mapped from [start, end] to 0..1, then to a
    /// distance along the lengths in distances, then to a segment and its local t. The z of the
    /// result is overwritten by that segment's VerticalAnimation, scaled by pathHeight. Setters
    /// return this so calls can be chained.
    /// </summary>
    public class Path {
        readonly List<Segment> segments;
        /// <summary>
        /// Cumulative lengths with one more entry than there are segments: distances[i] is where
        /// segment i begins, and the last entry equals totalDistance.
        /// </summary>
        float[] distances;
        float totalDistance;

        /// <summary>
        /// How z varies over one segment. FLAT_LOW is 0 and FLAT_HIGH is pathHeight. The parabolic
        /// kinds use the whole arch, its first half or its second half, peaking at pathHeight, and
        /// ARC uses a caller-given slice of that arch.
        /// </summary>
        public enum VerticalAnimation { FLAT_LOW, FLAT_HIGH, PARABOLIC_FULL, PARABOLIC_RISE, PARABOLIC_FALL, ARC }
        Dictionary<int, VerticalAnimation> segmentVerticalAnimations;
        readonly float start, end;
        /// <summary>
        /// Stays -1 until SetPathHeight is called; FLAT_HIGH and every parabolic or ARC segment
        /// read it.
        /// </summary>
        float pathHeight = -1;
        /// <summary>
        /// Holds entries only for segments set through SetSegmentArc.
        /// </summary>
        Dictionary<int, Vector2> segmentArcRanges = new();
        Direction startDirection, endDirection;

        /// <summary>
        /// Only stored and returned; position computation ignores it.
        /// </summary>
        bool active = true;

        /// <summary>
        /// Distances come from each segment's Length, and every segment starts as FLAT_LOW.
        /// </summary>
        public Path(Direction startDirection, Direction endDirection, float start, float end, params Segment[] segments) {
            this.startDirection = startDirection;
            this.endDirection = endDirection;
            this.start = start;
            this.end = end;
            this.segments = new List<Segment>(segments);
            SetUpSegmentVerticalAnimations();
            RecalculateDistances();
        }
        public Path(Direction startDirection, Direction endDirection, params Segment[] segments) : this(startDirection, endDirection, 0, 1, segments) {}

        /// <summary>
        /// Keyframes become straight segments, but the caller's distances decide timing instead of
        /// geometry. The array must be ascending with one entry per keyframe, since lookup reads
        /// distances[i + 1]. For example, keyframes A, B, C with distances {0, 1, 3} send t = 0.5
        /// (distance 1.5) to the second segment at local t 0.25.
        /// </summary>
        public Path(Direction startDirection, Direction endDirection, float start, float end, float[] distances, params Vector3[] keyframes) {
            this.startDirection = startDirection;
            this.endDirection = endDirection;
            this.start = start;
            this.end = end;
            this.segments = BuildLinearSegments(keyframes);
            this.distances = distances; // Must use externally provided distances
            this.totalDistance = distances[distances.Length - 1];
            SetUpSegmentVerticalAnimations();
        }

        public Path(Direction startDirection, Direction endDirection, float[] distances, params Vector3[] keyframes) : this(startDirection, endDirection, 0, 1, distances, keyframes) {}

        /// <summary>
        /// n keyframes give n - 1 straight segments, timed by their own lengths.
        /// </summary>
        public Path(Direction startDirection, Direction endDirection, float start, float end, params Vector3[] keyframes) {
            this.startDirection = startDirection;
            this.endDirection = endDirection;
            this.start = start;
            this.end = end;
            this.segments = BuildLinearSegments(keyframes);
            SetUpSegmentVerticalAnimations();
            RecalculateDistances();
        }
        public Path(Direction startDirection, Direction endDirection, params Vector3[] keyframes) : this(startDirection, endDirection, 0, 1, keyframes) {}

        /// <summary>
        /// Used by Clone; stores the given collections as they are, without copying.
        /// </summary>
        private Path(
            List<Segment> segments,
            float[] distances,
            float totalDistance,
            float pathHeight,
            Dictionary<int, VerticalAnimation> segmentVerticalAnimations,
            float start,
            float end,
            Direction startDirection,
            Direction endDirection
        ) {
            this.segments = segments;
            this.distances = distances;
            this.totalDistance = totalDistance;
            this.pathHeight = pathHeight;
            this.segmentVerticalAnimations = segmentVerticalAnimations;
            this.start = start;
            this.end = end;
            this.startDirection = startDirection;
            this.endDirection = endDirection;
        }

        /// <summary>
        /// Copies segments, distances and both per-segment dictionaries, so later edits to one path
        /// don't reach the other. Direction values are shared because they are fixed instances.
        /// active is not passed, so the clone starts active.
        /// </summary>
        public Path Clone() {
            var clonedSegments = new List<Segment>(segments.Count);
            foreach (var seg in segments) clonedSegments.Add(seg.Clone());

            var clonedDistances = (float[]) distances.Clone();
            var clonedVertAnims = new Dictionary<int, VerticalAnimation>(segmentVerticalAnimations);
            var clonedArcRanges = new Dictionary<int, Vector2>(segmentArcRanges);

            return new Path(
                clonedSegments,
                clonedDistances,
                totalDistance,
                pathHeight,
                clonedVertAnims,
                start,
                end,
                startDirection,
                endDirection
            )
            {
                segmentArcRanges = clonedArcRanges,
            };
        }

        public Direction GetStartDirection() {
            return startDirection;
        }

        public Direction GetEndDirection() {
            return endDirection;
        }

        public bool GetActive() {
            return active;
        }

        public Path SetActive(bool active) {
            this.active = active;
            return this;
        }

        /// <summary>
        /// True when any segment is a Bézier; an all-linear or empty path gives false.
        /// </summary>
        public bool IsCurved() {
            return segments.Exists(segment => segment is BezierSegment);
        }

        /// <summary>
        /// Returns the first path whose start direction is the same instance, or null if none
        /// match.
        /// </summary>
        public static Path FindByStartDirection(List<Path> paths, Direction startDirection) {
            foreach (var path in paths) if (path.GetStartDirection() == startDirection) return path;
            return null;
        }

        /// <summary>
        /// Builds a one-tile path centered on the origin, running between the tile edges named by
        /// two different cardinal directions. Opposite directions give a straight line through the
        /// center, and perpendicular ones give a quarter-turn Bézier.
        /// </summary>
        public static Path FromDirections(Direction inputDirection, Direction outputDirection) {
            // Check for unsupported directions
            if (!Direction.CARDINAL.Contains(inputDirection) || !Direction.CARDINAL.Contains(outputDirection)) {
                throw new ArgumentException("Path.FromDirections() only supports RIGHT, UP, LEFT, and DOWN for now.");
            }
            // Check for same direction
            if (inputDirection == outputDirection) {
                throw new ArgumentException("Path.FromDirections() was given the same direction twice: " + inputDirection.GetName());
            }

            // Each endpoint sits half a unit out from the center, on the tile's edge.
            Vector3 endpoint1 = (Vector3) inputDirection.GetVector()  * 0.5f;
            Vector3 endpoint2 = (Vector3) outputDirection.GetVector() * 0.5f;

            if (inputDirection.Flip() == outputDirection) {
                return new Path(inputDirection, outputDirection, endpoint1, endpoint2);
            }
            // Create curved path
            Vector3 anchor1 = endpoint1 - ((0.552284749831f / 2) * (Vector3) inputDirection.GetVector());
            Vector3 anchor2 = endpoint2 - ((0.552284749831f / 2) * (Vector3) outputDirection.GetVector());
            return new Path(inputDirection, outputDirection, new BezierSegment(endpoint1, anchor1, anchor2, endpoint2));
        }

        /// <summary>
        /// Makes one straight segment per consecutive keyframe pair. An empty array throws on the
        /// negative list capacity, and a single keyframe yields no segments, so ComputePosition
        /// would then throw.
        /// </summary>
        private static List<Segment> BuildLinearSegments(Vector3[] keyframes)
        {
            var list = new List<Segment>(keyframes.Length - 1);
            for (int i = 0; i < keyframes.Length - 1; ++i)
            {
                list.Add(new LinearSegment(keyframes[i], keyframes[i + 1]));
            }
            return list;
        }

        /// <summary>
        /// Segment lengths 1 and 2 give {0, 1, 3} and a totalDistance of 3.
        /// </summary>
        private void RecalculateDistances() {
            distances = new float[segments.Count + 1];
            distances[0] = 0f;
            for (int i = 0; i < segments.Count; ++i) {
                distances[i + 1] = distances[i] + segments[i].Length;
            }
            totalDistance = distances[segments.Count];
        }

        /// <summary>
        /// Gives every segment FLAT_LOW, so ComputePosition finds a key for each index 0..Count-1.
        /// </summary>
        private void SetUpSegmentVerticalAnimations() {
            segmentVerticalAnimations = new Dictionary<int, VerticalAnimation>();
            for (int i = 0; i < segments.Count; i++) {
                segmentVerticalAnimations.Add(i, VerticalAnimation.FLAT_LOW);
            }
        }

        /// <summary>
        /// The dictionary indexer adds a missing key, so no range check happens. ARC set this way
        /// has no range, and ComputePosition throws KeyNotFoundException for that segment unless
        /// SetSegmentArc supplied one.
        /// </summary>
        public Path SetSegmentVerticalAnimation(int segment, VerticalAnimation verticalAnimation) {
            segmentVerticalAnimations[segment] = verticalAnimation;
            return this;
        }

        public VerticalAnimation GetSegmentVerticalAnimation(int segment) {
            return segmentVerticalAnimations[segment];
        }

        /// <summary>
        /// arcFrom and arcTo are positions on the 0..1 arch. For example, 0 to 0.5 rises from 0 to
        /// pathHeight over the segment, while 0.25 to 0.75 starts and ends at three quarters of the
        /// height.
        /// </summary>
        public Path SetSegmentArc(int segment, float arcFrom, float arcTo) {
            segmentVerticalAnimations[segment] = VerticalAnimation.ARC;
            segmentArcRanges[segment] = new Vector2(arcFrom, arcTo);
            return this;
        }

        public Path SetPathHeight(float pathHeight) {
            this.pathHeight = pathHeight;
            return this;
        }

        /// <summary>
        /// Rotates all segment geometry about the origin by the direction's angle, which suits
        /// paths built around a tile center such as those from FromDirections. Lengths don't
        /// change, so distances stay valid. Null start or end directions stay null.
        /// </summary>
        public Path RotateToFace(Direction direction) {
            var quaternion = Quaternion.Euler(0f, 0f, direction.GetAngle());
            foreach (var segment in segments) {
                segment.Rotate(quaternion);
            }
            if (startDirection != null) startDirection = startDirection.Rotate(direction);
            if (endDirection != null) endDirection = endDirection.Rotate(direction);
            return this;
        }

        public Vector3 Get(float t, Vector3 worldOffset = default) {
            return ComputePosition(t);
        }

        /// <summary>
        /// Extrapolation for t &lt; 0 and t &gt; 1 starts at the path's ends and runs along the end
        /// tangents, scaled by the whole path length. It takes its vertical animation from the
        /// first or last segment at local time 0 or 1.
        /// </summary>
        private Vector3 ComputePosition(float t) {
            if (start != 0 || end != 1) {
                // Remaps the caller's window onto 0..1. With start 0.2 and end 0.6, t = 0.4
                // becomes 0.5, and t = 0.7 becomes 1.25, which extrapolates.
                t = (t - start) / (end - start);
            }

            Vector3 pos;
            int i;
            float time;

            if (t < 0f) {
                i = 0;
                time = 0f;
                pos = segments[0].StartPoint + t * totalDistance * segments[0].StartTangent;
            } else if (t > 1f) {
                i = segments.Count - 1;
                time = 1f;
                pos = segments[i].EndPoint + (t - 1) * totalDistance * segments[i].EndTangent;
            } else {
                float targetDist = t * totalDistance;

                // Find the segment index: we know segments[i] spans [distances[i], distances[i+1])
                // Using a binary search for speed; or you can store segment breakpoints.
                i = System.Array.BinarySearch(distances, targetDist);
                // On a miss, the complement of the result minus one is the segment that starts
                // just below targetDist. An exact hit on the final distance (t = 1) returns the
                // last entry, which the next line pulls back to the last segment.
                if (i < 0) i = ~i - 1;
                if (i > segments.Count - 1) i = segments.Count - 1;

                // Local 0 ≤ t_seg ≤ 1 inside that segment:
                float segmentStartDist = distances[i];
                float segmentLen = distances[i + 1] - segmentStartDist;
                // A zero-length segment reports local time 1 instead of dividing by zero.
                float tSeg = segmentLen < Mathf.Epsilon ? 1f : (targetDist - segmentStartDist) / segmentLen;
                time = tSeg;
                // Now ask the segment for its point at tSeg:
                if (t <= 0f) {
                    pos = segments[0].StartPoint;
                } else if (t >= 1f) {
                    pos = segments[^1].EndPoint;
                } else {
                    pos = segments[i].Evaluate(tSeg);
                }
            }

            // Each case sets pos.z, so the z of the segments themselves never survives. With
            // pathHeight 2, PARABOLIC_FULL at local time 0.25 gives 2 * 4 * 0.25 * 0.75 = 1.5.
            // PARABOLIC_RISE at time 1 evaluates the arch at 0.5 and reaches the full 2.
            switch (segmentVerticalAnimations[i]) {
                case VerticalAnimation.FLAT_LOW:
                    pos.z = 0;
                    break;
                case VerticalAnimation.FLAT_HIGH:
                    pos.z = pathHeight;
                    break;
                case VerticalAnimation.PARABOLIC_FULL:
                    pos.z = CalculateParabolicY(time, pathHeight);
                    break;
                case VerticalAnimation.PARABOLIC_RISE:
                    pos.z = CalculateParabolicY(time / 2, pathHeight);
                    break;
                case VerticalAnimation.PARABOLIC_FALL:
                    pos.z = CalculateParabolicY(time / 2 + (0.5f), pathHeight);
                    break;
                case VerticalAnimation.ARC:
                    Vector2 arcRange = segmentArcRanges[i];
                    pos.z = CalculateParabolicY(Mathf.Lerp(arcRange.x, arcRange.y, time), pathHeight);
                    break;
            }

            return pos;
        }

        private float CalculateParabolicY(float t, float h) {
            // zeroes at t = 0, t = 1
            // maximum at t = 0.5, y = h
            return h * 4 * t * (1 - t);
        }

        /// <summary>
        /// Returns the live list; changing it doesn't update distances or the per-segment animation
        /// entries.
        /// </summary>
        public List<Segment> GetSegments() {
            return segments;
        }
        
        /// <summary>
        /// Keeps the segments before fromSegment, then chains one straight segment per keyframe,
        /// starting where the old fromSegment began. times are fractions of the unchanged
        /// totalDistance at which each keyframe is reached. With totalDistance 4, fromSegment 1 and
        /// times {0.5, 1}, distances become {0, d1, 2, 4}. times needs at least as many entries as
        /// keyframes, and fromSegment must be an existing index.
        /// </summary>
        public Path ReplaceSegmentsFrom(int fromSegment, float[] times, Vector3[] keyframes) {
            // Read before the removal below, which discards that segment.
            Vector3 lastSegmentEnd = segments[fromSegment].StartPoint;
            for (int i = fromSegment; i < segments.Count; i++) {
                // Drops the per-segment entries for the replaced range, so earlier ARC ranges
                // don't carry over to the new segments.
                segmentVerticalAnimations.Remove(i);
                segmentArcRanges.Remove(i);
            }
            segments.RemoveRange(fromSegment, segments.Count - fromSegment);
            float[] newDistances = new float[fromSegment + 1 + keyframes.Length];
            Array.Copy(distances, newDistances, fromSegment + 1);
            for (int i = 0; i < keyframes.Length; i++) {
                segments.Add(new LinearSegment(lastSegmentEnd, keyframes[i]));
                segmentVerticalAnimations[fromSegment + i] = VerticalAnimation.FLAT_LOW;
                newDistances[fromSegment + 1 + i] = times[i] * totalDistance;
                lastSegmentEnd =  keyframes[i];
            }
            distances = newDistances;
            return this;
        }

        public Vector3 GetStartPoint() {
            return segments[0].StartPoint;
        }

        /// <summary>
        /// Only the first segment's start moves. distances and totalDistance keep their earlier
        /// values, so timing along the path is unchanged.
        /// </summary>
        public Path SetStartPoint(Vector3 point) {
            segments[0].StartPoint = point;
            return this;
        }
    }

    /// <summary>
    /// Fixed-size 2D grid stored as data[row, col], where row is the y index below height and col
    /// the x index below width. Both sizes must be positive.
    /// </summary>
    public class Matrix<T>
    {
        private T[,] data;
        public int width;
        public int height;

        // Constructors
        public Matrix(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Width and height must be positive integers.");
            this.width = width;
            this.height = height;
            data = new T[height, width];
        }

        /// <summary>
        /// Same as the first constructor, but every cell starts at fill instead of default(T).
        /// </summary>
        public Matrix(int width, int height, T fill)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Width and height must be positive integers.");
            this.width = width;
            this.height = height;
            data = new T[height, width];
            Fill(fill);
        }

        // Indexer for element access (read/write)
        public T this[int row, int col]
        {
            // Each read and write is range-checked first, so a bad index throws
            // IndexOutOfRangeException carrying the grid size in its message.
            get
            {
                ValidateIndices(row, col);
                return data[row, col];
            }
            set
            {
                ValidateIndices(row, col);
                data[row, col] = value;
            }
        }

        public int GetWidth() {
            return width;
        }

        public int GetHeight() {
            return height;
        }

        // Fill the matrix with a single value
        public void Fill(T value)
        {
            // Row-major walk over all height × width cells.
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    data[row, col] = value;
                }
            }
        }

        // Helper method to validate indices
        private void ValidateIndices(int row, int col)
        {
            // The message reports the size as width×height.
            if (row < 0 || row >= height)
                throw new IndexOutOfRangeException($"Row index {row} is out of range ({GetWidth()}×{GetHeight()}).");
            if (col < 0 || col >= width)
                throw new IndexOutOfRangeException($"Column index {col} is out of range ({GetWidth()}×{GetHeight()}).");
        }

        // Override to string for simple output
        public override string ToString()
        {
            // One line per row, with every cell followed by a tab, including the last one.
            string result = "";
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    result += $"{data[row, col]}\t"; // Tab-separated
                }
                result += Environment.NewLine;
            }
            return result;
        }
    }

    /// <summary>
    /// Saves a file with the given 'defaultName', type, and file contents.
    /// </summary>
    public static void SaveFile(string defaultName, string fileType, string fileContents) {
        // The contents are logged before the dialog opens.
        Debug.Log(fileContents);
        // fileType is the dialog's extension. A null or empty result is treated as a cancel and
        // nothing is written; otherwise any existing file is overwritten.
        string path = StandaloneFileBrowser.SaveFilePanel("Save Level", "", defaultName, fileType);

        if (!string.IsNullOrEmpty(path)) {
            File.WriteAllText(path, fileContents);
        }
    }

    /// <summary>
    /// Overwrites a file at the given path.
    /// </summary>
    public static void SaveFileTo(string fileType, string fileContents, string path) {
        // An empty or null path logs an error instead of throwing.
        if (!string.IsNullOrEmpty(path)) {
            File.WriteAllText(path, fileContents);
        } else {
            Debug.LogError("Path is null or empty. Cannot save file.");
        }
    }

    /// <summary>
    /// Makes sure the folder exists under Application.persistentDataPath before returning it, so
    /// callers can write into it directly.
    /// </summary>
    public static string GetCreatedLevelsFolderPath() {
        string folderPath = Application.persistentDataPath + "/CreatedLevels";

        if (!Directory.Exists(folderPath)) {
            Directory.CreateDirectory(folderPath);
        }

        return folderPath;
    }

    /// <summary>
    /// Computes the thumbnail path for a given level JSON path.
    /// </summary>
    public static string GetLevelImagePath(string levelJsonPath) {
        // Fully qualified because the nested Utility.Path would otherwise shadow System.IO.Path
        // here. For example, "Levels/Castle.json" gives "Levels/Castle - Image.png" beside the
        // level file.
        string directory = System.IO.Path.GetDirectoryName(levelJsonPath);
        string baseFileName = System.IO.Path.GetFileNameWithoutExtension(levelJsonPath); // Removes .json
        return System.IO.Path.Combine(directory, baseFileName + " - Image.png");
    }

    /// <summary>
    /// Same pattern as GetCreatedLevelsFolderPath, for the downloaded-levels folder.
    /// </summary>
    public static string GetDownloadedLevelPath() {
        string folderPath = Application.persistentDataPath + "/DownloadedLevels";

        if (!Directory.Exists(folderPath)) {
            Directory.CreateDirectory(folderPath);
        }

        return folderPath;
    }

    /// <summary>
    /// Reads file contents from a standalone file browser window.
    /// </summary>
    public static string LoadFile(string fileType) {
        // Allows a single selection only, and the chosen file is read whole as text. A cancel
        // returns null, so callers must check before parsing.
        string[] fileSelection = StandaloneFileBrowser.OpenFilePanel("Load Level", "", fileType, false);

        if (fileSelection == null || fileSelection.Length == 0) {
            return null; // User probably canceled
        }

        string path = fileSelection[0];
        return File.ReadAllText(path);
    }

    /// <summary>
    /// Same dialog and result as LoadFile: null on cancel, otherwise the chosen file's full text.
    /// </summary>
    public static string LoadFileFrom(string fileType) {
        string[] fileSelection = StandaloneFileBrowser.OpenFilePanel("Load Level", "", fileType, false);
        if (fileSelection == null || fileSelection.Length == 0) {
            return null;
        }
        return File.ReadAllText(fileSelection[0]);
    }
}
