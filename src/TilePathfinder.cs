/*
 * Finds an edge-connected grid path between two tiles with an A* search. A neighbour is blocked
 * when it is out of bounds or holds a machine missing from the ignore list. Nodes are ranked by
 * steps taken plus Manhattan distance to the target. The open and closed dictionaries are static
 * and cleared on each call, so calls must not overlap. If the target can't be reached, the path
 * leads to the explored tile nearest the target.
 */
using static MachineManager;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TilePathfinder
{
    //Cache the colections to avoid continuous garbage collection.
    static Dictionary<Vector3Int, TileData> openCollection = new Dictionary<Vector3Int, TileData>();
    static Dictionary<Vector3Int, TileData> closeCollection = new Dictionary<Vector3Int, TileData>();

    static Vector3Int startingPosition;
    static Vector3Int TargetPosition;

    static List<Vector3> path;

    public static Vector3Int[] GetPath(Vector3Int startingPosition, Vector3Int targetPosition, List<Machine> MachinesToIgnore)
    {
        TilePathfinder.startingPosition = startingPosition;
        TargetPosition = targetPosition;

        //Make the set of machines to ignore.
        HashSet<Machine> ignoredMachinesSet = MachinesToIgnore.ToHashSet();

        //Clear the collections
        openCollection.Clear();
        closeCollection.Clear();

        TileData end = null;

        openCollection[startingPosition] = new TileData(startingPosition, 0, targetPosition, null);
        // Each position has at most one open entry, because the dictionary is keyed by position.
        while (openCollection.Count > 0 && end == null)
        {
            TileData current = PopTileWithLowestCost();

            // A position already closed is skipped when popped again, even if it was re-opened at
            // a lower cost.
            if (closeCollection.ContainsKey(current.position)) continue;
            
            if (current.position == targetPosition)
            {
                end = current;
                break;
            }

            foreach (Vector3Int offset in new Vector3Int[] { new Vector3Int(-1, 0), new Vector3Int(1, 0), new Vector3Int(0, 1), new Vector3Int(0, -1) })
            {
                Vector3Int neighborPosition = offset + current.position;
                Machine machine = LevelInfo.GetMachineAt(neighborPosition);
                // The target itself must be free or hold an ignored machine, or it is never
                // reached.
                if (!LevelInfo.IsInBounds(neighborPosition) || (machine != null && !ignoredMachinesSet.Contains(machine))) continue;
                TileData neighbor = new TileData(neighborPosition, current.depth + 1, targetPosition, current);
                TileData openEntry;
                openCollection.TryGetValue(neighbor.position, out openEntry);
                // Keeps only the cheaper entry per position; on a tie the existing entry stays.
                if (openEntry != null && openEntry.cost <= neighbor.cost) continue;

                TileData closedEntry = null;
                closeCollection.TryGetValue(neighbor.position, out closedEntry);
                if (closedEntry != null && closedEntry.cost <= neighbor.cost) continue;

                openCollection[neighborPosition] = neighbor;

            }

            TileData closedCurrent = null;
            closeCollection.TryGetValue(current.position, out closedCurrent);
            if (closedCurrent == null || current.cost < closedCurrent.cost)
                closeCollection[current.position] = current;
                
            
        }

        if (end == null)
        {
            // Unreachable target: falls back to the closed tile with the smallest Manhattan
            // distance to it. The start tile is always closed on the first pass.
            end = PopTileWithLowestDistanceFromTarget();
        }

        return GetPathFromTileData(end);
    }

    private static Vector3Int[] GetPathFromTileData(TileData tileData)
    {
        if (tileData == null) return null;
        // Depth counts steps from the start, so the path has depth+1 tiles; filling backward along
        // parent links puts the start at index 0.
        Vector3Int[] positions = new Vector3Int[tileData.depth+1];
        TileData runner = tileData;
        for (int i = tileData.depth; i >= 0; i--)
        {
            positions[i] = runner.position;
            runner = runner.parent;
        }
        return positions;
    }

    /// <summary>
    /// Scans the whole open set on each pop; on equal cost the first entry in dictionary order
    /// wins.
    /// </summary>
    static TileData PopTileWithLowestCost()
    {
        if (openCollection.Count == 0) return null;
        TileData cheapest = null;
        foreach (Vector3Int key in openCollection.Keys)
        {
            TileData td = openCollection[key];
            if (cheapest == null || td.cost < cheapest.cost)
            {
                cheapest = td;
            }
        }
        openCollection.Remove(cheapest.position);

        return cheapest;
    }

    static TileData PopTileWithLowestDistanceFromTarget()
    {
        if (closeCollection.Count == 0) return null;
        TileData closest = null;
        foreach (Vector3Int key in closeCollection.Keys)
        {
            TileData td = closeCollection[key];
            if (closest == null || td.distanceFromTarget < closest.distanceFromTarget)
            {
                closest = td;
            }
        }
        closeCollection.Remove(closest.position);

        return closest;
    }

    /// <summary>
    /// Private class for storing the information of a tile.
    /// </summary>
    private class TileData
    {
        public Vector3Int position;
        public int depth;

        //Distance from the target
        public int distanceFromTarget;

        //Path cost
        public int cost => depth + distanceFromTarget;
        public TileData parent;

        /// <summary>
        /// Cost is depth plus distance: from (0,0) to target (3,0), the start costs 0+3 and
        /// neighbour (1,0) costs 1+2 = 3, so steps toward the target keep cost level and each
        /// detour step adds 2.
        /// </summary>
        public TileData(Vector3Int position, int depthFromStart, Vector3Int TargetPosition, TileData parent)
        {
            this.position = position;
            this.parent = parent;
            depth = depthFromStart;
            // Manhattan distance that ignores z; e.g. (1,2) to target (4,0) gives 3+2 = 5.
            Vector3Int offsetToTarget = TargetPosition - position;
            distanceFromTarget = Math.Abs(offsetToTarget.x) + Math.Abs(offsetToTarget.y);
        }
    }
}
