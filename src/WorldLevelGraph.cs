using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// Level Select using a world graph.
/// Builds the map from existing `LevelNode` components, positions are set in the Unity editor.
/// Connectors are drawn at scene start between each pair of linked nodes.
/// Camera pan is done via `LevelSelectCameraPan`.
public class WorldLevelGraph : MonoBehaviour
{
    /// <summary>
    /// Read once and reset to NoLevel on arrival, so a later reopening of the map restores the
    /// saved pan position instead.
    /// </summary>
    public static int levelToFocusOnReturn = NoLevel;

    /// <summary>
    /// Includes inactive children, so hidden nodes still get labels, connectors and lock states.
    /// </summary>
    private LevelNode[] nodes;
    private LevelNode hoveredNode;
    private LevelSelectCameraPan cameraPan;

    // Next level on the map from each level, precomputed here so the win overlay can offer it.
    private static readonly Dictionary<int, int> nextLevelOnPath = new Dictionary<int, int>();

    /// <summary>
    /// Level IDs are compared against this, so no real level may use -1.
    /// </summary>
    public const int NoLevel = -1;
    /// <summary>
    /// Pushes connectors behind the nodes so they don't cover them.
    /// </summary>
    private const float ConnectorZOffset = 2f;
    private const int ConnectorSortingOrder = -10;

    /// <summary>
    /// Order matters: connectors and the next-level cache need the graph only, lock states must be
    /// set before the camera picks a target, and nodes are marked seen last so the arrival pick can
    /// still tell which unlocks are new.
    /// </summary>
    void Start()
    {
        // Reuse the pan component already on the camera, if any.
        cameraPan = LevelSelectCameraPan.GetOrAddTo(Camera.main);
        nodes = GetComponentsInChildren<LevelNode>(true);

        // Each node gets a number and a title based on its place in the map.
        Dictionary<LevelNode, int> mainChain = ComputeMainChainPositions(nodes);
        foreach (LevelNode node in nodes)
        {
            // Nodes off the main chain are labelled "?" rather than numbered.
            string label = mainChain.TryGetValue(node, out int position) ? position.ToString() : "?";
            node.SetLabel(label);
            LevelInfo.LevelBlueprint level = LevelInfo.LevelBlueprint.UnserializeLevel(node.levelID);
            node.SetTitle(label, level?.name); // name is null only in case there is a missing level.

            string levelName = LevelInfo.GetLevelName(node.levelID);
            Sprite thumbnail = Resources.Load<Sprite>("Levels/Thumbnails/" + levelName);
            Sprite blurred = Resources.Load<Sprite>("Levels/Thumbnails/" + levelName + " - Blurred");
            node.SetPicture(thumbnail, blurred);
        }

        DrawConnectors();
        CacheNextLevelsOnPath();
        RefreshNodeStates();
        PlaceCameraOnArrival();
        MarkUnlockedNodesSeen();
    }

    /// the camera position is placed according to three gameplay cases:
    /// returning from a level: center on its newly unlocked neighbour (preferring the one
    ///     continuing the main chain) and animate its unlocking, or else on the level's own node.
    /// reopened map: restore previous map position.
    /// otherwise: center on the frontier node, animating it when no level is completed yet.
    private void PlaceCameraOnArrival()
    {
        // Cleared before use so the focus applies to this arrival only.
        int returnedFromID = levelToFocusOnReturn;
        levelToFocusOnReturn = NoLevel;

        LevelNode returnNode = returnedFromID == NoLevel ? null : nodes.FirstOrDefault(node => node.levelID == returnedFromID);
        if (returnNode != null)
        {
            HashSet<int> seenUnlocked = ProgressMeownager.GetSeenUnlockedLevelIDs();
            Dictionary<LevelNode, int> mainChain = ComputeMainChainPositions(nodes);
            // The ordering puts main-chain nodes first; for a mix of two unseen unlocks, the one
            // on the chain wins.
            LevelNode newlyUnlocked = returnNode.ConnectedNodes
                .Where(node => node != null && node.unlocked && !seenUnlocked.Contains(node.levelID))
                .OrderByDescending(node => mainChain.ContainsKey(node)) // main platform node if any
                .FirstOrDefault();
            cameraPan.CenterOn((newlyUnlocked != null ? newlyUnlocked : returnNode).transform.position);
            if (newlyUnlocked != null)
                newlyUnlocked.PlayUnlockReveal();
            return;
        }

        if (LevelSelectCameraPan.SavedPosition.HasValue)
        {
            cameraPan.CenterOn(LevelSelectCameraPan.SavedPosition.Value);
            return;
        }

        LevelNode frontier = FindFrontierNode();
        if (frontier == null) // map choked, shouldn't happen with a valid graph
            return;

        cameraPan.CenterOn(frontier.transform.position);
        // Reveal plays only on a fresh save, when the frontier is the start node just opened.
        if (!nodes.Any(IsCompleted))
            frontier.PlayUnlockReveal();
    }

    /// Graph distance (in links) of every node from the start node. A missing entry means the
    /// node isn't connected to the start node.
    private Dictionary<LevelNode, int> ComputeHopsFromStart()
    {
        Dictionary<LevelNode, int> hops = new Dictionary<LevelNode, int>();
        // The first alwaysUnlocked node is the start; with none, every node counts as unconnected.
        LevelNode start = nodes.FirstOrDefault(node => node.alwaysUnlocked);
        if (start == null)
            return hops;

        Queue<LevelNode> queue = new Queue<LevelNode>();
        hops[start] = 0;
        queue.Enqueue(start);
        while (queue.Count > 0)
        {
            LevelNode current = queue.Dequeue();
            foreach (LevelNode neighbor in current.ConnectedNodes)
            {
                // Breadth-first order means the first visit already holds the shortest hop count.
                if (neighbor == null || hops.ContainsKey(neighbor))
                    continue;
                hops[neighbor] = hops[current] + 1;
                queue.Enqueue(neighbor);
            }
        }
        return hops;
    }

    /// Next level on the map after the given level, for the win overlay's Next Level button.
    public static bool TryGetNextLevelOnPath(int levelID, out int nextLevelID)
    {
        return nextLevelOnPath.TryGetValue(levelID, out nextLevelID);
    }

    private void CacheNextLevelsOnPath()
    {
        // Static cache is rebuilt per map load, so it lasts after the scene changes to a level.
        nextLevelOnPath.Clear();

        Dictionary<LevelNode, int> mainChain = ComputeMainChainPositions(nodes);
        Dictionary<int, LevelNode> nodeAtMainChain = mainChain.ToDictionary(pair => pair.Value, pair => pair.Key);
        Dictionary<LevelNode, int> hops = ComputeHopsFromStart();

        // On the main chain the next level is the following position.
        // Else the next level is the lowest-ID neighbour off the chain that lies further from the start.
        foreach (LevelNode node in nodes)
        {
            LevelNode next;
            // The last chain position has no position + 1, so next stays null and no entry is
            // written.
            if (mainChain.TryGetValue(node, out int position))
                nodeAtMainChain.TryGetValue(position + 1, out next);
            else if (hops.TryGetValue(node, out int nodeHops))
                next = node.ConnectedNodes
                    .Where(neighbor => neighbor != null && !mainChain.ContainsKey(neighbor)
                        && hops.TryGetValue(neighbor, out int neighborHops) && neighborHops > nodeHops)
                    .OrderBy(neighbor => neighbor.levelID)
                    .FirstOrDefault();
            else
                next = null;
            // Levels without a next get no entry, which hides the win overlay's Next Level button.
            if (next != null)
                nextLevelOnPath[node.levelID] = next.levelID;
        }
    }

    /// <summary>
    /// Either completion mode counts as completed.
    /// </summary>
    private static bool IsCompleted(LevelNode node)
    {
        return ProgressMeownager.GetLevelCompleted(node.levelID, ProgressMeownager.CompletedState.NormalDone)
            || ProgressMeownager.GetLevelCompleted(node.levelID, ProgressMeownager.CompletedState.TimeTravelerDone);
    }

    /// Every unlocked node has now been seen, so it no longer counts as newly unlocked.
    private void MarkUnlockedNodesSeen()
    {
        ProgressMeownager.MarkLevelsSeenUnlocked(nodes.Where(node => node.unlocked).Select(node => node.levelID));
    }

    void Update()
    {
        LevelNode node = FindNodeUnderMouse();
        if (node != hoveredNode)
        {
            if (hoveredNode != null)
                hoveredNode.SetHovered(false);
            if (node != null)
                node.SetHovered(true);
            hoveredNode = node;
        }

        if (node == null)
            return;

        // Cursor is requested every frame the hover lasts.
        CursorManager.RequestCursor("hand_point");
        // A release that ends a drag of the map is not a click.
        if (Input.GetMouseButtonUp(0) && !cameraPan.DragOccurredThisGesture)
            LevelSelect.OnLevelButtonClicked(node.levelID, false);
    }

    /// The unlocked level node under the mouse, or null.
    private LevelNode FindNodeUnderMouse()
    {
        if (InputInfo.MouseOverUI())
            return null;
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000f))
            return null;
        LevelNode node = hit.collider.GetComponentInParent<LevelNode>();
        // Unlocked only, unless Caps Lock is held.
        return node != null && (node.unlocked || InputInfo.CapsLockButton()) ? node : null;
    }

    /// Positions along the chain that begins at the start node and goes on to the first other
    /// neighbour of each node, keyed 1,2,.... Other levels have no entry.
    public static Dictionary<LevelNode, int> ComputeMainChainPositions(IEnumerable<LevelNode> nodes)
    {
        Dictionary<LevelNode, int> position = new Dictionary<LevelNode, int>();
        // The start node is numbered 1; e.g. start A linking to B then C gives A=1, B=2, C=3.
        LevelNode current = nodes.FirstOrDefault(node => node != null && node.alwaysUnlocked);
        LevelNode previous = null;
        int nextPosition = 1;
        // Stops at a revisit, so a loop in the links can't run forever.
        while (current != null && !position.ContainsKey(current))
        {
            position[current] = nextPosition++;
            // Skipping only the previous node means the walk follows each node's first listed
            // other link; list order in ConnectedNodes decides the chain.
            LevelNode next = current.ConnectedNodes.FirstOrDefault(node => node != null && node != previous);
            previous = current;
            current = next;
        }
        return position;
    }

    /// Draws one connector per linked pair of nodes.
    private void DrawConnectors()
    {
        Dictionary<LevelNode, int> indexOf = new Dictionary<LevelNode, int>();
        for (int i = 0; i < nodes.Length; i++)
            indexOf[nodes[i]] = i;

        for (int i = 0; i < nodes.Length; i++)
        {
            foreach (LevelNode neighbor in nodes[i].ConnectedNodes)
            {
                // Drawing only toward higher indices draws each two-way link once; links to nodes
                // outside this graph are skipped.
                if (neighbor != null && indexOf.TryGetValue(neighbor, out int neighborIndex) && neighborIndex > i)
                    DrawConnector(nodes[i].transform.position, neighbor.transform.position);
            }
        }
    }

    private void DrawConnector(Vector3 from, Vector3 to)
    {
        GameObject connector = new GameObject("Connector");
        connector.transform.SetParent(this.transform, false);
        LineRenderer lineRenderer = connector.AddComponent<LineRenderer>();
        // A new material per connector, created once per scene start.
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        Color gray = new Color(0.3f, 0.3f, 0.3f);
        lineRenderer.endColor = lineRenderer.startColor = gray;
        lineRenderer.startWidth = lineRenderer.endWidth = 0.1f;
        lineRenderer.sortingOrder = ConnectorSortingOrder;
        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, from + new Vector3(0f, 0f, ConnectorZOffset));
        lineRenderer.SetPosition(1, to + new Vector3(0f, 0f, ConnectorZOffset));
    }

    /// Rebuild lock states after the player unlocked new progress elsewhere.
    public void Refresh()
    {
        RefreshNodeStates();
        MarkUnlockedNodesSeen();
    }

    /// Centers the camera on the first level after a progress reset.
    public static void CenterOnFirstLevelAfterReset()
    {
        LevelSelectCameraPan.ForgetSavedPosition();
        // Every map in the scene is recentred; a map with no start node is skipped.
        foreach (WorldLevelGraph graph in Object.FindObjectsOfType<WorldLevelGraph>())
        {
            LevelNode start = graph.nodes.FirstOrDefault(node => node.alwaysUnlocked);
            if (start == null)
                continue;
            graph.cameraPan.CenterOn(start.transform.position);
            start.PlayUnlockReveal();
        }
    }

    /// Reveal rule: the start node is always there, every completed level shows, and so does every
    /// level next to a completed one. With all levels unlocked everything shows.
    private void RefreshNodeStates()
    {
        Dictionary<LevelNode, bool> completedByNode = new Dictionary<LevelNode, bool>();
        // A neighbour outside this map is not in the dictionary and counts as not completed.
        foreach (LevelNode node in nodes) // completion is checked once per node, not per neighbor
            completedByNode[node] = IsCompleted(node);

        bool allLevelsUnlocked = ProgressMeownager.GetAllLevelsUnlocked();
        foreach (LevelNode node in nodes)
        {
            bool completed = completedByNode[node];
            bool neighborCompleted = node.ConnectedNodes.Any(
                neighbor => neighbor != null && completedByNode.TryGetValue(neighbor, out bool done) && done);
            // Neighbours of a completed level unlock, which is what opens the next step on the
            // map.
            node.unlocked = node.alwaysUnlocked || completed || neighborCompleted || allLevelsUnlocked;
            node.ApplyVisualState(completed);
        }
        UpdatePanBounds();
    }

    /// The pan and zoom limits follow whatever is unlocked, so the camera can't see locked
    /// nodes. With all levels unlocked those limits follow every node on the map instead.
    /// The zoom-out limit is the unlocked share of all nodes.
    private void UpdatePanBounds()
    {
        LevelNode[] unlocked = nodes.Where(node => node.unlocked).ToArray();
        // E.g. 3 unlocked of 12 nodes gives 0.25; an empty map gives 0.
        cameraPan.SetMaxZoomOutFraction(nodes.Length != 0 ? (float)unlocked.Length / nodes.Length : 0f);

        // With nothing unlocked the previous pan bounds are kept.
        if (unlocked.Length == 0)
        {
            return;
        }

        Vector3 min = unlocked[0].transform.position, max = min;
        foreach (LevelNode node in unlocked)
        {
            min = Vector3.Min(min, node.transform.position);
            max = Vector3.Max(max, node.transform.position);
        }
        cameraPan.SetPanBounds(min, max);
    }

    /// The node at the edge of the player's progress: an unlocked, uncompleted node connected to
    /// the start, on the main chain if any, else the furthest from the start. With nothing
    /// completed it is the start node; null when no node qualifies.
    private LevelNode FindFrontierNode()
    {
        // Checked first, so an all-levels-unlocked save still opens on the start node.
        if (!nodes.Any(IsCompleted))
            return nodes.FirstOrDefault(node => node.alwaysUnlocked);

        Dictionary<LevelNode, int> hops = ComputeHopsFromStart();
        Dictionary<LevelNode, int> mainChain = ComputeMainChainPositions(nodes);
        return nodes
            .Where(node => node.unlocked && !IsCompleted(node) && hops.ContainsKey(node))
            .OrderByDescending(node => mainChain.ContainsKey(node))
            .ThenByDescending(node => hops[node])
            .FirstOrDefault();
    }
}
