/*
 * Samples mouse and keyboard state for the level grid. Update must run once per frame. It moves
 * the current hovered tile into last frame's slot, then raycasts the pointer onto the level to get
 * a fractional tile coordinate and its floored tile. It then arms the conveyor quadrant exclusion
 * and stores the raw hit point. Last, it lets InteractableObjectManager handle hover and clicks.
 * GetClickedQuadrant splits the hovered tile into four triangles, with a centre dead zone and an
 * exclusion that keeps a drag off a conveyor from pointing back at it. The other methods wrap
 * Input buttons and keys.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using static Utility;
using System;
using static MachineManager;

public static class InputInfo
{
    static Vector3 hoveredTileFloat = new Vector3(0, 0, 0);    
    static Vector3Int hoveredTile = new Vector3Int(0, 0, 0);
    static Vector3 hoveredTileLastFrameFloat = new Vector3(0, 0, 0);
    static Vector3Int hoveredTileLastFrame = new Vector3Int(0, 0, 0);

    static Vector3 hoveredPosition = new Vector3(0, 0, 0);

    /// <summary>
    /// The last quadrant GetClickedQuadrant returned, reused in the centre dead zone and while the
    /// excluded quadrant is hovered; null until one is first computed.
    /// </summary>
    static Direction lastClickedQuadrant = null;
    /// <summary>
    /// In tile units: when the fractional x and y are both between 0.45 and 0.55, the previous
    /// quadrant is kept.
    /// </summary>
    const float ClickedQuadrantDeadZoneHalfWidth = 0.05f;
    
    /// <summary>
    /// The tile where the left button last went down; the first frame the pointer leaves it, the
    /// exclusion check runs once.
    /// </summary>
    static Vector3Int armedTile;
    static bool hasArmedTile = false;
    /// <summary>
    /// On quadrantExclusionTile the quadrant equal to quadrantExcludedDirection is suppressed until
    /// any other quadrant is returned on that tile, which sets quadrantExclusionReleased.
    /// </summary>
    static Vector3Int quadrantExclusionTile;
    static Direction quadrantExcludedDirection;
    static bool hasQuadrantExclusion = false;
    static bool quadrantExclusionReleased = false;
    
    #region Mouse and hover functions

    public static Vector3 GetHoveredTileFloat()
    {
        return hoveredTileFloat;

    }
    public static Vector3Int GetHoveredTile()
    {
        return hoveredTile;
    }
    public static Vector3 GetHoveredTileLastFrameFloat()
    {
        return hoveredTileLastFrameFloat;
    }
    public static Vector3Int GetHoveredTileLastFrame()
    {
        return hoveredTileLastFrame;
    }
    public static Vector3 GetHoveredPosition()
    {
        return hoveredPosition;
    }

    public static bool IsHoveredOverRectangle(Rectangle rectangle)
    {
        // Bounds are inclusive at both ends, so a rectangle with x1 equal to x2 still covers one
        // column.
        if (InputInfo.GetHoveredTile().x >= rectangle.x1 && InputInfo.GetHoveredTile().y >= rectangle.y1 && InputInfo.GetHoveredTile().x <= rectangle.x2 && InputInfo.GetHoveredTile().y <= rectangle.y2) return true;
        else return false;
    }


    /// <summary>
    /// The tiles must be refreshed first, because the arming check compares this frame's tile with
    /// last frame's.
    /// </summary>
    public static void Update()
    {
        GenerateHoveredTiles();
        UpdateQuadrantExclusionArming();
        GenerateHoveredPosition();
        InteractableObjectManager.Update();
    }
    /// <summary>
    /// Adds half the level's centering width and height to the hit point, moving world coordinates
    /// into tile space; e.g. hit x -3.2 with centering width 10 gives 1.8, which is tile 1.
    /// </summary>
    static Vector3 GenerateHoveredTiles()
    {
        Vector3 pointerPosition = Input.mousePosition;

        pointerPosition.z = Camera.main.nearClipPlane;
        Ray ray = Camera.main.ScreenPointToRay(pointerPosition);

        //Find the last frames hovered tile.
        SetHoveredTileLastFrame(hoveredTileFloat, hoveredTile);

        //Find the hit in the physics simulation for what was clicked.
        if (Physics.Raycast(ray, out RaycastHit hit, 1000))
        {
            //Translate it into the first grid position clicked.
            SetHoveredTile(new Vector3(hit.point.x + LevelInfo.GetCenteringWidth() / 2f, hit.point.y + LevelInfo.GetCenteringHeight() / 2f, 0));
        }

        // When the ray misses, the tile keeps its old value, so this frame's and last frame's
        // tiles become equal.
        return hoveredTile;
    }

    /// <summary>
    /// Walks from last frame's tile to this one a unit step at a time, always on the axis with more
    /// remaining and on y when they tie. This yields an edge-connected line that includes both
    /// ends. E.g. (0,0) to (2,1): x first, then a tie at (1,1) remaining steps y, then x:
    /// (0,0),(1,0),(1,1),(2,1).
    /// </summary>
    public static Vector3Int[] GetLineFromLastFrame()
    {
        List<Vector3Int> tiles = new List<Vector3Int>();
        Vector3Int remaining = hoveredTile - hoveredTileLastFrame;
        Vector3Int currentTile = hoveredTileLastFrame;
        tiles.Add(hoveredTileLastFrame);
        while (Math.Abs(remaining.x) > 0 || Math.Abs(remaining.y) > 0)
        {
            Vector3Int DirectionVector;
            if (Math.Abs(remaining.x) > Math.Abs(remaining.y))
            {
                int sign = Math.Sign(remaining.x);
                DirectionVector = new Vector3Int(sign, 0);
                remaining.x -= sign;
            }
            else
            {
                int sign = Math.Sign(remaining.y);
                DirectionVector = new Vector3Int(0, sign);
                remaining.y -= sign;
            }

            currentTile = currentTile + DirectionVector;
            tiles.Add(currentTile);
            
        }


        return tiles.ToArray();
    }

    static void SetHoveredTileLastFrame(Vector3 newHoveredTileLastFrameFloat, Vector3Int newHoveredTileLastFrame)
    {
        hoveredTileLastFrameFloat = newHoveredTileLastFrameFloat;
        hoveredTileLastFrame = newHoveredTileLastFrame;
    }

    static void SetHoveredTile(Vector3 newHoveredTileFloat)
    {
        hoveredTileFloat = newHoveredTileFloat;
        // Flooring rounds toward negative infinity, e.g. 2.7 gives tile 2 and -0.3 gives tile -1.
        hoveredTile = Vector3Int.FloorToInt(newHoveredTileFloat);
    }

    /// <summary>
    /// Unlike the tile value, this is the raw hit point with no centering offset; a miss keeps the
    /// previous value.
    /// </summary>
    static Vector3 GenerateHoveredPosition()
    {
        Vector3 pointerPosition = Input.mousePosition;
        pointerPosition.z = Camera.main.nearClipPlane;
        Ray ray = Camera.main.ScreenPointToRay(pointerPosition);

        //Find the hit in the physics simulation for what was clicked.
        if (Physics.Raycast(ray, out RaycastHit hit, 1000))
        {
            //Translate it into the first grid position clicked.
            hoveredPosition = new Vector3(hit.point.x, hit.point.y, 0);
            return hoveredPosition;
        }

        return hoveredPosition;
    }

    static void UpdateQuadrantExclusionArming()
    {
        // Runs before the click test below, so a click this frame arms the tile for later frames,
        // not this one.
        if (hasArmedTile && hoveredTileLastFrame == armedTile && hoveredTile != armedTile)
        {
            TryArmQuadrantExclusion(armedTile, hoveredTile);
            hasArmedTile = false;
        }

        if (MouseLeftClick())
        {
            hasArmedTile = true;
            armedTile = hoveredTile;
        }
    }

    static void TryArmQuadrantExclusion(Vector3Int fromTile, Vector3Int toTile)
    {
        Vector3Int delta = toTile - fromTile;
        // Only a move to an edge-adjacent tile counts; a diagonal or multi-tile jump within one
        // frame arms nothing.
        if (Math.Abs(delta.x) + Math.Abs(delta.y) != 1) return;

        Machine sourceMachine = LevelInfo.GetMachineAt(fromTile);
        if (sourceMachine == null || sourceMachine.GetMachineType() != MachineManager.MachineType.CONVEYOR) return;

        Direction directionToNeighbor = Direction.GetDirectionTo(fromTile, toTile);
        // The drag must leave a conveyor in the direction the conveyor points; the neighbour then
        // suppresses the flipped direction.
        if (sourceMachine.GetDirection() != directionToNeighbor) return;

        hasQuadrantExclusion = true;
        quadrantExclusionTile = toTile;
        quadrantExcludedDirection = directionToNeighbor.Flip();
        quadrantExclusionReleased = false;
    }

    /// <summary>
    /// Splits the unit tile along both diagonals: the sum and difference of x and y pick the
    /// triangle beside each edge. E.g. (0.2, 0.1): sum 0.3 is at most 1 and difference 0.1 is at
    /// least 0, giving DOWN. On a diagonal the earlier branch wins.
    /// </summary>
    static Direction ComputeRawQuadrant(Vector3 hoveredTileMod)
    {
        float combination = hoveredTileMod.x + hoveredTileMod.y;
        float subtraction = hoveredTileMod.x - hoveredTileMod.y;

        if (combination <= 1 && subtraction >= 0) return Direction.DOWN;
        else if (combination <= 1 && subtraction <= 0) return Direction.LEFT;
        else if (combination >= 1 && subtraction >= 0) return Direction.RIGHT;
        else return Direction.UP;
    }

    public static Direction GetClickedQuadrant()
    {
        Vector3 hoveredTileMod = new Vector3(InputInfo.GetHoveredTileFloat().x % 1, InputInfo.GetHoveredTileFloat().y % 1, 0);

        // At the centre all four triangles meet and tiny movements would flip the result, so the
        // previous answer is held.
        if (Math.Abs(hoveredTileMod.x - 0.5f) < ClickedQuadrantDeadZoneHalfWidth &&
            Math.Abs(hoveredTileMod.y - 0.5f) < ClickedQuadrantDeadZoneHalfWidth &&
            lastClickedQuadrant != null)
        {
            return lastClickedQuadrant;
        }

        Direction rawQuadrant = ComputeRawQuadrant(hoveredTileMod);

        // Before release, the excluded quadrant is answered with the previous one; the first other
        // quadrant on that tile releases it until the next drag re-arms it.
        bool inExclusion = hasQuadrantExclusion && !quadrantExclusionReleased && hoveredTile == quadrantExclusionTile;
        if (inExclusion && rawQuadrant == quadrantExcludedDirection && lastClickedQuadrant != null)
        {
            return lastClickedQuadrant;
        }

        if (inExclusion) quadrantExclusionReleased = true;

        lastClickedQuadrant = rawQuadrant;
        return rawQuadrant;
    }

    /// <summary>
    /// Raycasts every UI raycaster at the pointer, so any hit counts; MouseOverUI asks the
    /// EventSystem's own pointer state instead.
    /// </summary>
    public static bool MouseOverUIThisFrame()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);

        return raycastResults.Count > 0;
    }

    public static bool MouseOverUI()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }



    public static bool MouseLeft()
    {
        return Input.GetMouseButton(0);
    }
    public static bool MouseLeftClick()
    {
        return Input.GetMouseButtonDown(0);
    }
    public static bool MouseLeftUp()
    {
        return Input.GetMouseButtonUp(0);
    }
    public static bool MouseRight()
    {
        return Input.GetMouseButton(1);
    }
    public static bool MouseRightClick()
    {
        return Input.GetMouseButtonDown(1);
    }
    public static bool MouseRightUp()
    {
        return Input.GetMouseButtonUp(1);
    }

    public static bool PauseButtonClick()
    {
        return Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
    }

    public static bool RestartButtonClick()
    {
        return Input.GetKeyDown(KeyCode.R);
    }

    public static bool QuitButtonClick()
    {
        return Input.GetKeyDown(KeyCode.Escape);
    }
    public static bool ShiftButton()
    {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }
    public static bool CapsLockButton()
    {
        return Input.GetKey(KeyCode.CapsLock);
    }
    public static bool UndoButtonClick()
    {
        // Z with Shift is redo, so undo requires Shift to be up.
        return Input.GetKeyDown(KeyCode.Z) && !ShiftButton();
    }

    public static bool RedoButtonClick()
    {
        return Input.GetKeyDown(KeyCode.Y) || (Input.GetKeyDown(KeyCode.Z) && ShiftButton());
    }

    /// <summary>
    /// Checks the top-row digits 0 to 9 in order and returns the first one pressed this frame, or
    /// -1 if none.
    /// </summary>
    public static int NumberKeyClick()
    {
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            return 0;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            return 1;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            return 2;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            return 3;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            return 4;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            return 5;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            return 6;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            return 7;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            return 8;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            return 9;
        }
        else return -1;
    }
    #endregion
}
