using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Draws the floor-highlight decal on the hovered tile through a command buffer on
/// the main camera: an arrow for empty tiles and conveyors, a move marker for
/// draggable machines, a drawing marker while editing conveyors, and red target
/// marks where a launch plate would land.
/// </summary>
public static class FloorHighlightRenderer
{
    // The tile art fills its full bounds, so it is drawn at a scale of one cell.
    private const float Scale = 1.0f;
    // Z offset applied to the rotating arrow art.
    private const float InnerDecalHeight = -0.3f;

    /// <summary>
    /// Pairs the mesh built from a sprite's geometry with a material that samples that sprite's
    /// texture.
    /// </summary>
    private class Decal
    {
        public Mesh mesh;
        public Material material;
    }

    // One per arrow variant; GetInputIndicatorDecal picks from these based on which
    // sides of the hovered tile have a machine feeding into it.
    private static Decal _conveyorDecal;
    private static Decal _conveyorUpDecal;
    private static Decal _conveyorDownDecal;
    private static Decal _conveyorLeftDecal;
    private static Decal _conveyorNoneDecal;
    private static Decal _conveyorUpLeftDecal;
    private static Decal _conveyorLeftDownDecal;
    private static Decal _conveyorUpDownDecal;
    private static Decal _conveyorUpLeftDownDecal;
    private static Decal _moveDecal;
    private static Decal _drawingDecal;
    private static Decal _outlineDecal;
    private static Decal _redTargetDecal;
    private static CommandBuffer _cmd;
    private static Camera _camera;
    private static bool _initialized;

    /// <summary>
    /// Runs once per session; a decal whose sprite or shader failed to load stays null for good and
    /// is skipped at draw time.
    /// </summary>
    private static void Setup()
    {
        if (_initialized) return;
        _initialized = true;

        _conveyorDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorArrow");
        _conveyorUpDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorUp");
        _conveyorDownDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorDown");
        _conveyorLeftDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorLeft");
        _conveyorNoneDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorNone");
        _conveyorUpLeftDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorUpLeft");
        _conveyorLeftDownDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorLeftDown");
        _conveyorUpDownDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorUpDown");
        _conveyorUpLeftDownDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverConveyorUpLeftDown");
        _moveDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverMove");
        _drawingDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverDrawing");
        _outlineDecal = BuildDecal("UI/Gameplay/FloorEffects/FloorHoverOutline");
        _redTargetDecal = BuildDecal("UI/Gameplay/FloorEffects/RedTarget");
    }

    /// <summary>
    /// Returns null when the sprite or shader is missing, so every caller must handle a null decal.
    /// </summary>
    private static Decal BuildDecal(string resourcePath)
    {
        var sprite = Resources.Load<Sprite>(resourcePath);
        if (sprite == null)
        {
            Debug.LogWarning("FloorHighlightRenderer: no sprite at Resources/" + resourcePath);
            return null;
        }

        var mesh = new Mesh();
        // Sprite vertices are 2D and its triangle indices are ushort, so both are widened to fit
        // the Mesh API.
        mesh.vertices = System.Array.ConvertAll(sprite.vertices, v => (Vector3)v);
        mesh.uv = sprite.uv;
        mesh.triangles = System.Array.ConvertAll(sprite.triangles, t => (int)t);
        mesh.RecalculateBounds();

        // Shader.Find only finds this hidden shader in a build if it is included there, hence the
        // hint in the warning.
        var shader = Shader.Find("Hidden/Roystan/Floor Highlight Decal");
        if (shader == null)
        {
            Debug.LogWarning("FloorHighlightRenderer: shader 'Hidden/Roystan/Floor Highlight Decal' not found (missing from Always Included Shaders?)");
            return null;
        }

        var material = new Material(shader);
        material.mainTexture = sprite.texture;
        return new Decal { mesh = mesh, material = material };
    }

    private static float _displayedAngle;
    /// <summary>
    /// Set per retarget: a half turn on the same tile uses 0.10 seconds, every other turn uses this
    /// value.
    /// </summary>
    private static float _animDuration = RotationEaseDuration;
    private static float _animStartAngle;
    private static float _animTargetAngle;
    private static float _animStartTime;
    private const float RotationEaseDuration = 0.05f;
    private static float _lastRawTarget;
    private static bool _hasAngleTile;
    private static Vector3Int _lastAngleTile;

    // The arrow only takes on a new direction after the mouse has stayed this long
    // on the same tile, so quick sweeps across tiles don't keep turning it.
    private const float RotationDwellThreshold = 0.18f;
    private static bool _hasDwellTile;
    private static Vector3Int _dwellTile;
    private static float _dwellStartTime;

    // The highlight's position easing.
    private const float PositionEaseDuration = 0.06f;
    private static bool _wasShowing;
    private static Vector3 _displayedPos;
    private static Decal _currentArtDecal;
    private static Vector3 _posAnimStartPos;
    private static Vector3 _posAnimTargetPos;
    private static Decal _posAnimStartDecal;
    private static Decal _posAnimEndDecal;
    private static float _posAnimStartTime;

    /// <summary>
    /// Returns the angle to draw this frame. A new target is taken only when allowNewTarget is
    /// true. Until then the arrow keeps easing toward its previous target.
    /// </summary>
    private static float GetAnimatedAngle(float targetAngle, Vector3Int hoveredTile, bool allowNewTarget, bool snap = false)
    {
        // A new target starts a new ease from the angle currently on screen, so
        // retargeting mid-ease continues smoothly instead of popping.
        bool sameTileAsLastAngleFrame = _hasAngleTile && hoveredTile == _lastAngleTile;
        _hasAngleTile = true;
        _lastAngleTile = hoveredTile;

        if (allowNewTarget && targetAngle != _lastRawTarget)
        {
            // A half turn on the same tile gets a slightly longer ease.
            _animDuration = sameTileAsLastAngleFrame && Mathf.Approximately(Mathf.Abs(Mathf.DeltaAngle(_lastRawTarget, targetAngle)), 180f)
                ? 0.10f
                : RotationEaseDuration;
            _lastRawTarget = targetAngle;
            // With snap, start and target are equal and the start time is backdated a full
            // duration, so the next lines give t = 1 and the arrow jumps.
            _animStartAngle = snap ? targetAngle : _displayedAngle;
            // DeltaAngle picks the shorter way round, e.g. from 350 to 10 the target becomes 370,
            // a 20-degree turn instead of 340.
            _animTargetAngle = snap ? targetAngle : _animStartAngle + Mathf.DeltaAngle(_animStartAngle, targetAngle);
            _animStartTime = snap ? Time.time - _animDuration : Time.time;
        }

        // The guard keeps a zero duration from dividing by zero and finishes the ease at once.
        float t = _animDuration <= 0f ? 1f : Mathf.Clamp01((Time.time - _animStartTime) / _animDuration);
        float smoothedT = Mathf.SmoothStep(0f, 1f, t);
        _displayedAngle = Mathf.Lerp(_animStartAngle, _animTargetAngle, smoothedT);
        if (t >= 1f)
        {
            // Once the ease is done, the angle is wrapped back into 0..360, so repeated
            // same-direction turns (370, 730, ...) never grow without bound.
            _displayedAngle = Mathf.Repeat(_displayedAngle, 360f);
            _animTargetAngle = _displayedAngle;
        }
        return _displayedAngle;
    }

    /// <summary>
    /// Smoothed position of the highlight: lerps its position over PositionEaseDuration
    /// and swaps from the previous art to the new one at the ease's midpoint.
    /// Also returns, through artDecal, which decal the caller should draw (before vs.
    /// after the swap).
    /// </summary>
    private static Vector3 GetAnimatedPosition(Vector3 targetPos, Decal targetDecal, out Decal artDecal)
    {
        // Compares against the last target, not the displayed position, so a moving ease is
        // restarted only when the hovered tile changes.
        bool targetChanged = _wasShowing && targetPos != _posAnimTargetPos;
        if (!_wasShowing || targetChanged)
        {
            _posAnimStartPos = _wasShowing ? _displayedPos : targetPos;
            _posAnimStartDecal = _wasShowing ? _currentArtDecal : targetDecal;
            _posAnimTargetPos = targetPos;
            _posAnimEndDecal = targetDecal;
            // When the highlight first appears, the start time is backdated one full duration, so
            // it shows at the tile at once instead of sliding in from an old place.
            _posAnimStartTime = _wasShowing ? Time.time : Time.time - PositionEaseDuration;
            _wasShowing = true;
        }
        else if (targetDecal != _posAnimEndDecal)
        {
            // The target position stayed put but the art changed: show the new
            // art right away.
            _posAnimStartDecal = targetDecal;
            _posAnimEndDecal = targetDecal;
        }

        float t = Mathf.Clamp01((Time.time - _posAnimStartTime) / PositionEaseDuration);
        float smoothedT = Mathf.SmoothStep(0f, 1f, t);
        _displayedPos = Vector3.Lerp(_posAnimStartPos, _posAnimTargetPos, smoothedT);

        // The art swaps halfway through the ease, e.g. after 0.03 of the 0.06 seconds.
        artDecal = t < 0.5f ? _posAnimStartDecal : _posAnimEndDecal;
        _currentArtDecal = artDecal;
        return _displayedPos;
    }

    /// <summary>
    /// Matches the angle exactly against each cardinal direction's angle; any other value falls
    /// back to RIGHT.
    /// </summary>
    private static Utility.Direction DirectionFromAngle(float angle)
    {
        foreach (var direction in Utility.Direction.CARDINAL)
        {
            if (direction.GetAngle() == angle)
            {
                return direction;
            }
        }
        return Utility.Direction.RIGHT;
    }

    /// <summary>
    /// The local direction is turned by the facing first, so "up" means relative to where the arrow
    /// points, not the screen.
    /// </summary>
    private static bool HasInputFrom(Vector3Int hoveredTile, Utility.Direction facing, Utility.Direction localDirection)
    {
        MachineManager.Machine neighbor = LevelInfo.GetMachineAt(hoveredTile + localDirection.Rotate(facing).GetVector());
        return neighbor != null && neighbor.OutputsToLocation(hoveredTile);
    }

    /// <summary>
    /// Only up, down and left are checked. Right is the side the arrow points to, so it is the
    /// output, not an input.
    /// </summary>
    private static Decal GetInputIndicatorDecal(Vector3Int hoveredTile, Utility.Direction facing)
    {
        bool fromUp = HasInputFrom(hoveredTile, facing, Utility.Direction.UP);
        bool fromDown = HasInputFrom(hoveredTile, facing, Utility.Direction.DOWN);
        bool fromLeft = HasInputFrom(hoveredTile, facing, Utility.Direction.LEFT);

        // The three-side case must be checked before the pairs, and the pairs before the singles,
        // or a fuller match would be hidden.
        if (fromUp && fromLeft && fromDown) return _conveyorUpLeftDownDecal;
        if (fromUp && fromLeft) return _conveyorUpLeftDecal;
        if (fromLeft && fromDown) return _conveyorLeftDownDecal;
        if (fromUp && fromDown) return _conveyorUpDownDecal;
        if (fromUp) return _conveyorUpDecal;
        if (fromDown) return _conveyorDownDecal;
        if (fromLeft) return _conveyorLeftDecal;
        return _conveyorNoneDecal;
    }

    private static void DrawFaithPlateTargets(MachineManager.Machine machine, Vector3Int originTile)
    {
        if (_redTargetDecal == null)
        {
            return;
        }

        var faithPlate = machine as MachineManager.FaithPlate;
        if (faithPlate == null)
        {
            return;
        }

        // For example, with a distance of 3, targets are drawn three tiles away in each of the
        // four directions, skipping those out of bounds.
        int distance = faithPlate.GetLaunchDistance();
        if (distance < MinLaunchDistanceToShowTargets)
        {
            return;
        }

        foreach (var direction in Utility.Direction.CARDINAL)
        {
            var targetTile = originTile + (direction.GetVector() * distance);
            if (!LevelInfo.IsInBounds(targetTile))
            {
                continue;
            }

            var matrix = Matrix4x4.TRS(
                Utility.GridToWorld(targetTile),
                Quaternion.identity,
                Vector3.one * Scale);
            _cmd.DrawMesh(_redTargetDecal.mesh, matrix, _redTargetDecal.material);
        }
    }

    // Skip launch targets until the launch can travel at least this far, so short
    // hops don't show distracting targets.
    private const int MinLaunchDistanceToShowTargets = 2;

    /// <summary>
    /// Must run every frame: the buffer is cleared and refilled each time, so a skipped frame
    /// leaves it empty or stale.
    /// </summary>
    public static void Update()
    {
        Setup();

        var cam = Camera.main;
        if (cam == null) return;

        // When the main camera changes, the single command buffer is moved from the old camera to
        // the new one, so it is never attached twice.
        if (_camera != cam)
        {
            if (_camera != null)
            {
                _camera.RemoveCommandBuffer(CameraEvent.AfterImageEffects, _cmd);
            }
            if (_cmd == null)
            {
                _cmd = new CommandBuffer { name = "Floor Highlight Decal" };
            }
            cam.AddCommandBuffer(CameraEvent.AfterImageEffects, _cmd);
            _camera = cam;
        }

        // Cleared before any early return, so nothing from the last frame stays on screen while
        // playing or off the grid.
        _cmd.Clear();

        if (Main.playing)
        {
            // Resetting these makes the next appearance snap into place and count the first tile
            // as already reached.
            _wasShowing = false;
            _hasDwellTile = false;
            return;
        }

        var hoveredTile = InputInfo.GetHoveredTile();
        if (!LevelInfo.IsInBounds(hoveredTile))
        {
            _wasShowing = false;
            _hasDwellTile = false;
            return;
        }

        if (GameplayStateMachine.IsInState<DraggingMachineState>())
        {
            // While a machine is being dragged, its targets are shown from the tile under the
            // mouse, not from where it was picked up.
            DrawFaithPlateTargets(((DraggingMachineState)GameplayStateMachine.GetState<DraggingMachineState>()).GetMachineBeingDragged(), hoveredTile);
        }
        else
        {
            DrawFaithPlateTargets(LevelInfo.GetMachineAt(hoveredTile), hoveredTile);
        }

        // A tile counts as "arrived" once the mouse has stayed on it for the dwell
        // time; only then may the arrow take on a new direction.
        if (!_hasDwellTile)
        {
            _hasDwellTile = true;
            _dwellTile = hoveredTile;
            // Backdated so the very first tile counts as reached at once and the arrow can point
            // right away.
            _dwellStartTime = Time.time - RotationDwellThreshold;
        }
        else if (hoveredTile != _dwellTile)
        {
            _dwellTile = hoveredTile;
            _dwellStartTime = Time.time;
        }
        bool tileArrived = (Time.time - _dwellStartTime) >= RotationDwellThreshold;

        Decal decal;
        // Keeps the last displayed angle for the move and drawing art, which are drawn unrotated
        // anyway.
        float angle = _displayedAngle;
        if (GameplayStateMachine.IsInState<DraggingMachineState>())
        {
            decal = _moveDecal;
        }
        else if (GameplayStateMachine.IsInState<EditConveyorState>() || GameplayStateMachine.IsInState<AdvancedConveyorState>())
        {
            decal = _drawingDecal;
        }
        else
        {
            var machine = LevelInfo.GetMachineAt(hoveredTile);
            bool isEmptyTile = machine == null;
            bool isConveyor = !isEmptyTile && machine.GetMachineType() == MachineManager.MachineType.CONVEYOR;
            if (isEmptyTile || isConveyor)
            {
                var quadrant = InputInfo.GetClickedQuadrant();
                if (isEmptyTile)
                {
                    // When the new direction would also change the input-indicator
                    // art, the arrow snaps instead of easing, so arrow and art switch
                    // together. The art always follows the arrow's current target.
                    bool retargeting = tileArrived && quadrant.GetAngle() != _lastRawTarget;
                    bool snap = false;
                    if (retargeting)
                    {
                        // _lastRawTarget is still the old target here, because GetAnimatedAngle
                        // has not yet run this frame.
                        var currentArt = GetInputIndicatorDecal(hoveredTile, DirectionFromAngle(_lastRawTarget));
                        var newArt = GetInputIndicatorDecal(hoveredTile, quadrant);
                        snap = currentArt != newArt;
                    }
                    angle = GetAnimatedAngle(quadrant.GetAngle(), hoveredTile, tileArrived, snap);
                    // Read after GetAnimatedAngle, so the art matches the target just taken rather
                    // than the one the mouse points to.
                    decal = GetInputIndicatorDecal(hoveredTile, DirectionFromAngle(_lastRawTarget));
                }
                else
                {
                    angle = GetAnimatedAngle(quadrant.GetAngle(), hoveredTile, tileArrived);
                    decal = _conveyorDecal;
                }
            }
            else if (machine.GetDraggable())
            {
                decal = _moveDecal;
            }
            else
            {
                // Tiles holding a fixed machine show no highlight; the reset makes the next
                // highlight appear without sliding.
                _wasShowing = false;
                return;
            }
        }

        if (decal == null)
        {
            _wasShowing = false;
            return;
        }

        var worldPos = GetAnimatedPosition(Utility.GridToWorld(hoveredTile), decal, out var artDecal);
        // The move and drawing art are drawn without rotation and at the tile's own depth; only
        // the arrow art turns and is offset.
        bool isUnrotatedArt = artDecal == _moveDecal || artDecal == _drawingDecal;
        float artAngle = isUnrotatedArt ? 0f : angle;
        float artZOffset = isUnrotatedArt ? 0f : InnerDecalHeight;
        var artMatrix = Matrix4x4.TRS(
            new Vector3(worldPos.x, worldPos.y, worldPos.z + artZOffset),
            Quaternion.identity * Quaternion.Euler(0f, 0f, artAngle),
            Vector3.one * Scale);

        // The outline around the hovered tile, drawn first so the art draws over it.
        if (_outlineDecal != null)
        {
            var outlineMatrix = Matrix4x4.TRS(worldPos, Quaternion.identity, Vector3.one * Scale);
            _cmd.DrawMesh(_outlineDecal.mesh, outlineMatrix, _outlineDecal.material);
        }

        _cmd.DrawMesh(artDecal.mesh, artMatrix, artDecal.material);
    }
}
