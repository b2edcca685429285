// Scene CustomLevelSelectMenu: the menu component under a screen-space canvas (it builds its own buttons and
// level list there) and an EventSystem for the clicks.
namespace Player
{
    public static partial class SceneBuilders
    {
        static void CustomLevelSelectMenu()
        {
            Build.Obj("CustomLevelSelectMenu", Build.Canvas().transform, typeof(global::CustomLevelSelectMenu));
            Build.EventSystem();
        }
    }
}
