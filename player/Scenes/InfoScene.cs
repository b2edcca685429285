// Scene InfoScene: an info panel kept to its parent's aspect, social link buttons, and a way back (Escape or Back).
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void InfoScene()
        {
            Build.MainCamera(new Vector3(0f, 0f, -10f), true);
            Build.EventSystem();
            var utils = Build.Obj("SideScreenUtils", null, typeof(SideScreenUtils)).GetComponent<SideScreenUtils>();
            Build.Set(utils, "ESCToQuit", true);

            Transform canvas = Build.Canvas().transform;
            GameObject panel = Build.Obj("InfoPanel", canvas, typeof(Image), typeof(AspectRatioScript));
            // Authored off-centre and less wide than the screen: AspectRatioScript centres it and fits its height.
            ((RectTransform)panel.transform).sizeDelta = new Vector2(1600f, 1000f);
            MenuPlace(panel.transform, 200f, 100f);
            MenuPlace(Build.Label(panel.transform, "Title", "Info").transform, 0f, 380f);
            MenuPlace(Build.Label(panel.transform, "Body", "Lay conveyor belts so that every customer gets the food they ordered.").transform, 0f, 150f);
            // Flat triples of button object name, label and URL; the loop steps by 3, so the
            // length must stay a multiple of 3.
            string[] links = { "WebsiteButton", "Website", "https://example.com/", "CommunityButton", "Community", "https://example.com/community" };
            for (int i = 0; i < links.Length; i += 3)
            {
                // Build.Button gets no click handler here, so the link's Open is added as the
                // listener two lines down.
                var link = Build.Button(panel.transform, links[i], links[i + 1]).gameObject.AddComponent<OpenSocialLink>();
                link.url = links[i + 2];
                link.GetComponent<Button>().onClick.AddListener(link.Open);
                link.gameObject.AddComponent<ButtonHoverScript>();
                // i / 3 is integer division before the float maths: i = 0 gives (0 - 0.5) × 260 =
                // -130 and i = 3 gives 130, so the two buttons sit symmetrically about the centre.
                MenuPlace(link.transform, (i / 3 - 0.5f) * 260f, -150f);
            }
            // Back runs the helper's QuitAction, so the SideScreenUtils object must already exist.
            MenuPlace(Build.Button(panel.transform, "BackButton", "Back", utils.QuitAction).gameObject.AddComponent<ButtonHoverScript>().transform, 0f, -380f);
        }
    }
}
