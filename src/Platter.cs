/*
 * Defines objects driven by a staged game update, plus a 2×2 food item that machines under it push
 * across the grid. GameUpdateStart clears the moved flag. GameUpdatePass moves the item at most
 * once per update, by the clamped sum of the directions of machines under its four cells.
 * GameUpdateTick then animates the visual along a path from the old cells to the new ones. Reset
 * returns the item to its starting cell.
 */
using UnityEngine;
using System.Collections.Generic;

public static class IndependentManager {
    public abstract class Independent {
        public virtual void GameUpdateStart() { }
        /// <summary>
        /// Returns whether the object moved; the base does nothing and returns false.
        /// </summary>
        public virtual bool GameUpdatePass() { return false; }
        public virtual void GameUpdateTick() { }
        public virtual void Reset() { }
    }

    public class Platter : Independent {
        private readonly GameObject gameObject;
        private int x, y;
        private readonly int startingX, startingY, width, height;
        private bool hasNewPosition;
        private bool colorConversionPending = true;
        private Utility.Path path;

        public Platter(int x, int y) {
            gameObject = Object.Instantiate(Resources.Load<GameObject>("3D/Prefabs/Food"));
            if (Main.IsPocketInstance) {
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, Main.PocketScene);
            }
            // Stays pending while ApplyToHierarchy returns true, so GameUpdateTick retries it.
            colorConversionPending = FlatColorIndexer.ApplyToHierarchy(gameObject);
            this.x = x;
            this.y = y;
            startingX = x;
            startingY = y;
            width = 2;
            height = 2;
            // Covers the 2×2 footprint at 1.2 units per cell, giving 2.4 by 2.4.
            gameObject.transform.localScale = new Vector3(1.2f * width, 1.2f * height, 1);
            hasNewPosition = false;
            GenerateItemPath();
        }

        public override void GameUpdateStart() { hasNewPosition = false; }

        public override bool GameUpdatePass() {
            // The flag is set even when no move happens, so any later pass in the same update
            // returns false.
            if (hasNewPosition) return false;
            hasNewPosition = true;
            Vector2Int averageDirection = GetAverageConveyorDirection();
            GenerateItemPath(averageDirection);
            // The path is rebuilt before this check, so a zero move leaves a stationary path
            // rather than the previous one.
            if (averageDirection == Vector2Int.zero) return false;
            x += averageDirection.x;
            y += averageDirection.y;
            return true;
        }

        public override void GameUpdateTick() {
            if (colorConversionPending) {
                colorConversionPending = FlatColorIndexer.ApplyToHierarchy(gameObject);
            }
            UpdateVisualPosition();
        }
        public override void Reset() { x = startingX; y = startingY; GenerateItemPath(); }

        private void GenerateItemPath() { GenerateItemPath(new Vector2Int(0, 0)); }
        private void GenerateItemPath(Vector2Int moveVector) {
            Utility.Direction direction = Utility.Direction.GetDirectionTo(Vector3.zero, new Vector3(moveVector.x, moveVector.y));
            // Points are relative to the new position: a move of (1,0) starts at (-1,0) and ends
            // at the origin, so the visual slides from the old cell to the new one.
            path = new Utility.Path(direction.Flip(), direction, new Vector3[] { new Vector3(-moveVector.x, -moveVector.y), new Vector3(0, 0, 0) });
        }

        private Vector3 GetVisualPosition() {
            // Until a pass sets the flag, the path is sampled at its end (t = 1).
            float t = hasNewPosition ? TimeManager.time : 1;
            // Adds half of one less than the footprint, here 0.5 on each axis, and nudges the item
            // slightly toward negative z.
            Vector3 startingPosition = Utility.GridToWorld(x, y) + new Vector3(0, 0, -0.03f) + new Vector3((width - 1) / 2f, (height - 1) / 2f);
            return path.Get(t, startingPosition) + startingPosition;
        }
        public void UpdateVisualPosition() {
            gameObject.transform.position = GetVisualPosition();
        }
        private Vector2Int GetAverageConveyorDirection() {
            List<Utility.Direction> directions = new List<Utility.Direction>();
            // Only covered cells holding a machine contribute a direction.
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    MachineManager.Machine machine = LevelInfo.GetMachineAt(x + i, y + j);
                    if (machine != null) {
                        directions.Add(machine.GetDirection());
                    }
                }
            }
            Vector2Int average = new Vector2Int();
            foreach (Utility.Direction direction in directions) {
                average += (Vector2Int)direction.GetVector();
            }
            // Clamping limits movement to one cell per axis; e.g. vectors summing to (3,1) give
            // (1,1), while opposite pushes cancel to zero.
            average.x = Mathf.Clamp(average.x, -1, 1);
            average.y = Mathf.Clamp(average.y, -1, 1);
            return average;
        }
    }
}
