/*
 * Turns conveyor segments into instanced scale meshes (tail, body, tip) and draws them each frame
 * under eight materials, then again into the main camera's DepthNormals prepass. Callers get a
 * pool from GetPool, take groups from it with NextGroup and call Add, which spreads segments in
 * turn over the lists behind that pool. Clear empties every list and resets the turn counters, and
 * Render draws what has been added since. The meshes, the scratch buffers and the depth command
 * buffer are static and shared by all lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public static class ConveyorScaleRenderer
{
    /// <summary>
    /// Loaded by SetupMeshes from the ScaleList constructor and shared by every list and the depth
    /// pass. These fields are declared above ScaleLists, so their null initializers run before the
    /// list constructors load the meshes; declared below it, they would reset the loaded meshes to
    /// null.
    /// </summary>
    private static Mesh _tailMesh = null;
    private static Mesh _bodyMesh = null;
    private static Mesh _tipMesh = null;

    // Shader pass index used for the DepthNormals prepass.
    private const int FlatColorDepthNormalsPass = 2;
    /// <summary>
    /// Unity's per-call instance limit for DrawMeshInstanced with a matrix array; both chunked draw
    /// paths slice to this size.
    /// </summary>
    private const int MaxInstancesPerCall = 1023;

    /// <summary>
    /// The buffer is built once and reused; the camera is kept so the buffer can be detached from
    /// it when Camera.main changes.
    /// </summary>
    private static CommandBuffer _depthNormalsCmd;
    private static Camera _depthNormalsCamera;

    /// <summary>
    /// Each list loads its own material, and Render draws the lists in this order.
    /// </summary>
    private static readonly List<ScaleList> ScaleLists = new()
    {
        new ScaleList("3D/ConveyorArt/Mat1"),
        new ScaleList("3D/ConveyorArt/Mat2"),
        new ScaleList("3D/ConveyorArt/Mat3"),
        new ScaleList("3D/ConveyorArt/Mat4"),
        new ScaleList("3D/ConveyorArt/Mat5"),
        new ScaleList("3D/ConveyorArt/Mat6"),
        new ScaleList("3D/ConveyorArt/Mat7"),
        new ScaleList("3D/ConveyorArt/Mat8"),
    };

    /// <summary>
    /// Each group pairs two adjacent lists, so group 1 covers lists 2 and 3.
    /// </summary>
    private static readonly List<ScaleListGroup> ScaleListGroups = new()
    {
        new ScaleListGroup(ScaleLists[0], ScaleLists[1]),
        new ScaleListGroup(ScaleLists[2], ScaleLists[3]),
        new ScaleListGroup(ScaleLists[4], ScaleLists[5]),
        new ScaleListGroup(ScaleLists[6], ScaleLists[7]),
    };

    /// <summary>
    /// Each pool pairs two groups, so pool 0 covers lists 0 to 3 and pool 1 covers lists 4 to 7.
    /// </summary>
    private static readonly List<ScaleListGroupPool> ScaleListGroupPools = new()
    {
        new ScaleListGroupPool(ScaleListGroups[0], ScaleListGroups[1]),
        new ScaleListGroupPool(ScaleListGroups[2], ScaleListGroups[3]),
    };

    // Scratch buffers reused every frame to avoid GC alloc
    private static readonly List<Matrix4x4> _combinedTails = new(1024);
    private static readonly List<Matrix4x4> _combinedMiddles = new(1024);
    private static readonly List<Matrix4x4> _combinedTips = new(1024);
    // Pre-allocated array for the chunked command buffer draws
    private static readonly Matrix4x4[] _instanceBuffer = new Matrix4x4[MaxInstancesPerCall];

    private static void SetupMeshes()
    {
        if (_tailMesh == null)
            _tailMesh = Resources.Load<Mesh>("3D/ConveyorArt/ScaleTail");

        if (_bodyMesh == null)
            _bodyMesh = Resources.Load<Mesh>("3D/ConveyorArt/ScaleBody");

        if (_tipMesh == null)
            _tipMesh = Resources.Load<Mesh>("3D/ConveyorArt/ScaleTip");
    }

    /// <summary>
    /// The index wraps over the two pools, so GetPool(5) returns pool 1. A negative index gives a
    /// negative remainder and fails the lookup.
    /// </summary>
    public static ScaleListGroupPool GetPool(int index) => ScaleListGroupPools[index % ScaleListGroupPools.Count];

    /// <summary>
    /// The lists are emptied only here, so without a Clear between frames the matrices pile up and
    /// get drawn again. Resetting the counters makes the same sequence of Add calls land in the
    /// same lists each frame.
    /// </summary>
    public static void Clear()
    {
        foreach (var scaleListGroup in ScaleListGroups)
        {
            scaleListGroup.nextListIndex = 0;
        }
        
        foreach (var scaleListGroupPool in ScaleListGroupPools)
        {
            scaleListGroupPool.nextPairIndex = 0;
        }

        foreach (var scaleList in ScaleLists)
        {
            scaleList.Clear();
        }
    }

    public static void Render()
    {
        foreach (var scaleList in ScaleLists)
        {
            scaleList.Draw();
        }
        // Runs after the colour draws and rebuilds the depth commands from the same matrices.
        UpdateDepthNormalsCommandBuffer();
    }

    // Draws all scales into the main camera's DepthNormals prepass
    private static void UpdateDepthNormalsCommandBuffer()
    {
        var cam = Camera.main;
        if (cam == null) return;

        if (_depthNormalsCmd == null)
            _depthNormalsCmd = new CommandBuffer { name = "Conveyor Scale DepthNormals" };

        // Moves the buffer when the main camera changes, so only one camera holds it.
        if (_depthNormalsCamera != cam)
        {
            if (_depthNormalsCamera != null)
                _depthNormalsCamera.RemoveCommandBuffer(CameraEvent.BeforeDepthNormalsTexture, _depthNormalsCmd);
            cam.AddCommandBuffer(CameraEvent.BeforeDepthNormalsTexture, _depthNormalsCmd);
            _depthNormalsCamera = cam;
        }

        // Without clearing, last frame's draws would stay in the buffer alongside this frame's.
        _depthNormalsCmd.Clear();

        // Build combined matrix lists
        var material = ScaleLists[0].material;
        _combinedTails.Clear();
        _combinedMiddles.Clear();
        _combinedTips.Clear();

        foreach (var scaleList in ScaleLists)
        {
            _combinedTails.AddRange(scaleList.tails);
            _combinedMiddles.AddRange(scaleList.middles);
            _combinedTips.AddRange(scaleList.tips);
        }

        // All eight lists are drawn here with the first list's material, using the pass selected
        // by FlatColorDepthNormalsPass.
        DrawInstancedChunked(_tailMesh, material, _combinedTails);
        DrawInstancedChunked(_bodyMesh, material, _combinedMiddles);
        DrawInstancedChunked(_tipMesh, material, _combinedTips);
    }

    // Splits the matrices into batches of at most MaxInstancesPerCall for the command buffer
    private static void DrawInstancedChunked(Mesh mesh, Material mat, List<Matrix4x4> matrices)
    {
        int total = matrices.Count;
        int offset = 0;
        // For 2500 matrices this records batches of 1023, 1023 and 454; an empty list records
        // nothing.
        while (offset < total)
        {
            int batchSize = Mathf.Min(MaxInstancesPerCall, total - offset);
            matrices.CopyTo(offset, _instanceBuffer, 0, batchSize);
            _depthNormalsCmd.DrawMeshInstanced(mesh, 0, mat, FlatColorDepthNormalsPass, _instanceBuffer, batchSize);
            offset += batchSize;
        }
    }

    public class ScaleListGroup
    {
        private List<ScaleList> scaleLists = new List<ScaleList>();

        public int nextListIndex;

        public ScaleListGroup(ScaleList scaleList1, ScaleList scaleList2)
        {
            scaleLists.Add(scaleList1);
            scaleLists.Add(scaleList2);
        }

        public void Add(Vector2 tile, Vector2 startOffset, Vector2 endOffset, float sizeMultiplier = 1, float pivotT = 0f, float zBias = 0f)
        {
            // Alternates between the two lists: the first, third and fifth calls go to the first
            // list, the others to the second.
            scaleLists[nextListIndex].Add(tile, startOffset, endOffset, sizeMultiplier, pivotT, zBias);
            nextListIndex++;
            nextListIndex %= 2;
        }
    }

    public class ScaleListGroupPool
    {
        private List<ScaleListGroup> pairs = new List<ScaleListGroup>();

        public int nextPairIndex;

        public ScaleListGroupPool(ScaleListGroup pair1, ScaleListGroup pair2)
        {
            pairs.Add(pair1);
            pairs.Add(pair2);
        }

        public ScaleListGroup NextGroup()
        {
            // Alternates between the two groups in the same way as ScaleListGroup.Add.
            ScaleListGroup scaleListGroup = pairs[nextPairIndex];
            nextPairIndex++;
            nextPairIndex %= 2;
            return scaleListGroup;
        }
    }

    public class ScaleList
    {
        public readonly Material material;

        public readonly List<Matrix4x4> tails = new(256);
        public readonly List<Matrix4x4> middles = new(256); // This is a list that will have the body segments
        public readonly List<Matrix4x4> tips = new(256);

        private readonly MaterialPropertyBlock _indexColorBlock = new MaterialPropertyBlock();
        /// <summary>
        /// Starts at -1 so the first Draw reads the index colour. Until a lookup succeeds, the
        /// block holds no colour.
        /// </summary>
        private int _indexColorGeneration = -1;

        public ScaleList(string materialPath)
        {
            SetupMeshes();

            material = Resources.Load<Material>(materialPath);
        }

        private void EnsureIndexColor()
        {
            // The cached colour stays valid until BakeGeneration changes.
            if (_indexColorGeneration == OutlineColorTableBinder.BakeGeneration)
                return;
            if (!material.HasProperty("_Color"))
                return;
            // The generation is stored only on success, so a missing _Color or a failed lookup is
            // retried on every Draw.
            if (OutlineColorTableBinder.TryGetIndexColor(material.GetColor("_Color"), out Color indexColor))
            {
                _indexColorBlock.SetColor("_Color", indexColor);
                _indexColorGeneration = OutlineColorTableBinder.BakeGeneration;
            }
        }

        public void Clear()
        {
            tails.Clear();
            middles.Clear();
            tips.Clear();
        }

        public void Draw()
        {
            EnsureIndexColor();
            DrawChunked(_tailMesh, tails);
            DrawChunked(_bodyMesh, middles);
            DrawChunked(_tipMesh, tips);
        }

        // As for the depth pass, a list longer than MaxInstancesPerCall is drawn in slices.
        private void DrawChunked(Mesh mesh, List<Matrix4x4> matrices)
        {
            // A list of 1023 matrices gives one slice; one of 1024 gives slices of 1023 and 1.
            for (int offset = 0; offset < matrices.Count; offset += MaxInstancesPerCall)
            {
                int batchSize = Mathf.Min(MaxInstancesPerCall, matrices.Count - offset);
                matrices.CopyTo(offset, _instanceBuffer, 0, batchSize);
                Graphics.DrawMeshInstanced(mesh, 0, material, _instanceBuffer, batchSize, _indexColorBlock);
            }
        }

        public void Add(Vector2 tile, Vector2 startOffset, Vector2 endOffset, float sizeMultiplier = 1f, float pivotT = 0f, float zBias = 0f)
        {
            // A zero or negative size adds nothing, since ShrinkToward would collapse every part
            // onto the pivot.
            if (sizeMultiplier <= 0.0001f)
            {
                return;
            }

            float z = -0.3f + zBias;
            // The flip is on the right of the product, so it turns each mesh about its local Y
            // before the Z rotation aims it along the segment.
            Quaternion facingFlip = Quaternion.Euler(0f, 180f, 0f);

            Vector3 origin = Utility.GridToWorld(tile);
            Vector3 start = new Vector3(origin.x + startOffset.x, origin.y + startOffset.y, z);
            Vector3 end = new Vector3(origin.x + endOffset.x, origin.y + endOffset.y, z);
            Vector3 delta = end - start;
            float trueLength = delta.magnitude;
            // Skipped because dividing by a zero length would give an undefined direction.
            if (trueLength < 0.0001f)
            {
                return;
            }

            Vector3 direction = delta / trueLength;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle) * facingFlip;

            // With pivotT 0 the pivot is the start point, so shrinking keeps the tail in place and
            // pulls the tip back toward it.
            Vector3 pivot = Vector3.Lerp(start, end, pivotT);

            Vector3 baseScale = new Vector3(100f, 100f, 100f);
            // The tail and tip are added before the body check, so a segment of length 0.2 or less
            // still gets both ends.
            tails.Add(Matrix4x4.TRS(ShrinkToward(pivot, start, sizeMultiplier), rotation, baseScale * sizeMultiplier));
            tips.Add(Matrix4x4.TRS(ShrinkToward(pivot, end, sizeMultiplier), rotation, baseScale * sizeMultiplier));

            const float tailLength = 0.2f;
            const float visualBodyLength = 0.8f;
            float middleVisualLength = trueLength - tailLength;

            if (middleVisualLength <= 0.0001f)
            {
                return;
            }

            // For a segment of length 1, the factor is (1 − 0.2) / 0.8 = 1, so the body sits at
            // start with X scale 100. For length 0.6, the factor is 0.5, the body sits 0.1 along
            // the direction and its X scale is 50.
            float bodyScaleFactor = middleVisualLength / visualBodyLength;
            Vector3 bodyPosition = start + direction * (tailLength - 0.2f * bodyScaleFactor);
            Vector3 bodyScale = new Vector3(100f * bodyScaleFactor, 100f, 100f);
            middles.Add(Matrix4x4.TRS(ShrinkToward(pivot, bodyPosition, sizeMultiplier), rotation, bodyScale * sizeMultiplier));
        }

        /// <summary>
        /// For pivot (0,0,0), point (2,0,0) and multiplier 0.5 the result is (1,0,0); a multiplier
        /// of 1 returns the point unchanged.
        /// </summary>
        private static Vector3 ShrinkToward(Vector3 pivot, Vector3 point, float sizeMultiplier)
        {
            // Move the point toward the fixed pivot by the size multiplier.
            return pivot + (point - pivot) * sizeMultiplier;
        }
    }
}
