// Scene LevelEditor: the LevelEditor component, an orthographic main camera over the board, the floor collider
// whose raycast hit becomes the hovered tile, an EventSystem, and the world-space Canvas holding the tool buttons
// (the editor moves all but Quit into its tools panel and pins Quit above the board's corner).
using UnityEngine;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void LevelEditor()
        {
            Build.Obj("LevelEditor", null, typeof(global::LevelEditor));
            Camera cam = Build.MainCamera(new Vector3(0f, 0f, -10f), orthographic: true, size: 6f);
            Build.Obj("Floor", null, new Vector3(0f, 0f, 0.5f), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 1f);
            Build.EventSystem();
            Canvas canvas = Build.Canvas();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = cam;
            canvas.transform.position = Vector3.zero; // world units are canvas units: the editor places Quit and its popups by board position
            foreach (string tool in new[] { "Brush", "Eraser", "Fill", "Move", "Edit", "Play", "Export", "Quit" })
                Build.Button(canvas.transform, tool + "Button");
        }
    }
}
