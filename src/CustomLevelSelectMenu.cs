// The custom levels menu: lists the player's own levels with Edit, Play and Export, and offers New, Import and Back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Its UI is built at run time under the canvas it sits in. Every level lives in a folder of its own,
// "<name>/<name>.json" with its " - Image.png" screenshot beside it: created levels under the
// created-levels folder, imported ones under the downloaded-levels folder.
public class CustomLevelSelectMenu : MonoBehaviour
{
    private const float RowHeight = 80f;
    private const float TopY = 360f;

    private Transform canvasTransform;
    private GameObject listPanel;
    private Font font;

    void Start()
    {
        canvasTransform = GetComponentInParent<Canvas>().transform;
        font = Font.CreateDynamicFontFromOSFont("Comic Sans MS", 18);
        CreateLabel(canvasTransform, "Title", "Custom Levels", new Vector2(0f, 500f), new Vector2(600f, 60f), 36);
        CreateButton(canvasTransform, "NewButton", "New", new Vector2(-260f, 440f), NewLevel);
        CreateButton(canvasTransform, "ImportButton", "Import", new Vector2(0f, 440f), ImportLevel);
        CreateButton(canvasTransform, "BackButton", "Back", new Vector2(260f, 440f), Back);
        BuildList();
    }

    void Update()
    {
        if (InputInfo.QuitButtonClick())
        {
            Back();
        }
    }

    // Every level json found one folder deep under both level roots, by name.
    private static List<string> GetLevelPaths()
    {
        return new[] { Utility.GetCreatedLevelsFolderPath(), Utility.GetDownloadedLevelPath() }
            .SelectMany(root => Directory.GetDirectories(root))
            .SelectMany(folder => Directory.GetFiles(folder, "*.json"))
            .OrderBy(path => Path.GetFileNameWithoutExtension(path))
            .ToList();
    }

    private void BuildList()
    {
        if (listPanel != null)
        {
            Destroy(listPanel);
        }
        listPanel = new GameObject("LevelList", typeof(RectTransform));
        listPanel.transform.SetParent(canvasTransform, false);
        List<string> paths = GetLevelPaths();
        if (paths.Count == 0)
        {
            CreateLabel(listPanel.transform, "Empty", "No custom levels yet - press New.", new Vector2(0f, TopY), new Vector2(600f, 40f), 20);
        }
        for (int i = 0; i < paths.Count; i++)
        {
            BuildRow(paths[i], TopY - i * RowHeight);
        }
    }

    // One row: the level's screenshot, its display name, and its Edit, Play and Export buttons.
    private void BuildRow(string path, float y)
    {
        string name = Path.GetFileNameWithoutExtension(path);
        LevelInfo.LevelBlueprint blueprint = LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(path));
        GameObject row = new GameObject(name, typeof(RectTransform));
        row.transform.SetParent(listPanel.transform, false);
        Place(row, new Vector2(0f, y), new Vector2(900f, RowHeight - 8f));

        GameObject imageObject = new GameObject("Image", typeof(RectTransform));
        imageObject.transform.SetParent(row.transform, false);
        Place(imageObject, new Vector2(-400f, 0f), new Vector2(64f, 64f));
        Image image = imageObject.AddComponent<Image>();
        string imagePath = Utility.GetLevelImagePath(path);
        if (File.Exists(imagePath))
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(imagePath));
            image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            image.sprite.name = Path.GetFileNameWithoutExtension(imagePath);
        }

        string displayName = string.IsNullOrWhiteSpace(blueprint?.name) ? name : blueprint.name;
        CreateLabel(row.transform, "Name", displayName, new Vector2(-170f, 0f), new Vector2(340f, 60f), 24);
        CreateButton(row.transform, "Edit " + name, "Edit", new Vector2(90f, 0f), () => EditLevel(path, blueprint));
        CreateButton(row.transform, "Play " + name, "Play", new Vector2(240f, 0f), () => PlayLevel(blueprint));
        CreateButton(row.transform, "Export " + name, "Export", new Vector2(390f, 0f), () => Utility.SaveFile(name, "json", File.ReadAllText(path)));
    }

    // Opens a level in the editor; quitting the editor comes back here.
    private static void EditLevel(string path, LevelInfo.LevelBlueprint blueprint, bool justCreated = false)
    {
        LevelEditor.LevelEditorInfo.currentPath = path;
        LevelEditor.LevelEditorInfo.folderPath = Path.GetDirectoryName(path);
        LevelEditor.LevelEditorInfo.currentName = Path.GetFileNameWithoutExtension(path);
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = blueprint;
        LevelEditor.LevelEditorInfo.justCreated = justCreated;
        LevelEditor.LevelEditorInfo.returnSceneName = "CustomLevelSelectMenu";
        SceneManager.LoadScene("LevelEditor");
    }

    // Plays a level as a custom level (id -1); quitting Gameplay comes back here.
    private static void PlayLevel(LevelInfo.LevelBlueprint blueprint)
    {
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = blueprint;
        LevelInfo.editorLevelLoad = false;
        Main.lastLoadedLevel = LevelInfo.CustomLevelId;
        Main.lastLoadedLevelTimeTraveler = false;
        SceneManager.LoadScene("Gameplay");
    }

    // An empty level in a new folder, saved there and opened in the editor, which takes its first screenshot.
    private static void NewLevel()
    {
        string name = GetFreeName("Level", numbered: true);
        string folderPath = Path.Combine(Utility.GetCreatedLevelsFolderPath(), name);
        Directory.CreateDirectory(folderPath);
        string path = Path.Combine(folderPath, name + ".json");
        LevelInfo.LevelBlueprint blueprint = LevelEditor.GenerateEmptyLevelBlueprint();
        Utility.SaveFileTo("json", blueprint.Serialize(), path);
        EditLevel(path, blueprint, justCreated: true);
    }

    // A level file chosen in the open dialog, kept in a new folder under the downloaded levels.
    private void ImportLevel()
    {
        string json = Utility.LoadFile("json");
        if (json == null)
        {
            return;
        }
        LevelInfo.LevelBlueprint blueprint = LevelInfo.LevelBlueprint.UnserializeLevelJson(json);
        string fileName = new string((blueprint.name ?? "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray()).Trim();
        string name = GetFreeName(fileName.Length > 0 ? fileName : "Imported Level", numbered: false);
        string folderPath = Path.Combine(Utility.GetDownloadedLevelPath(), name);
        Directory.CreateDirectory(folderPath);
        Utility.SaveFileTo("json", json, Path.Combine(folderPath, name + ".json"));
        BuildList();
    }

    // baseName (or "<baseName> 1" when numbered), else the next "<baseName> N" not yet taken in either root.
    private static string GetFreeName(string baseName, bool numbered)
    {
        bool Taken(string candidate) => Directory.Exists(Path.Combine(Utility.GetCreatedLevelsFolderPath(), candidate))
            || Directory.Exists(Path.Combine(Utility.GetDownloadedLevelPath(), candidate));
        string name = numbered ? baseName + " 1" : baseName;
        for (int number = 2; Taken(name); number++)
        {
            name = baseName + " " + number;
        }
        return name;
    }

    private static void Back()
    {
        SceneManager.LoadScene("LevelSelect");
    }

    // Places a rect at the given offset from its parent's centre.
    private static void Place(GameObject gameObject, Vector2 position, Vector2 size)
    {
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
    }

    private Text CreateLabel(Transform parent, string objectName, string text, Vector2 position, Vector2 size, int fontSize)
    {
        GameObject labelObject = new GameObject(objectName, typeof(RectTransform));
        labelObject.transform.SetParent(parent, false);
        Place(labelObject, position, size);
        Text label = labelObject.AddComponent<Text>();
        label.font = font;
        label.fontSize = fontSize;
        label.color = Color.white;
        label.alignment = TextAnchor.MiddleCenter;
        label.text = text;
        return label;
    }

    private void CreateButton(Transform parent, string objectName, string text, Vector2 position, UnityAction onClick)
    {
        GameObject buttonObject = new GameObject(objectName, typeof(RectTransform));
        buttonObject.transform.SetParent(parent, false);
        Place(buttonObject, position, new Vector2(140f, 50f));
        Image buttonImage = buttonObject.AddComponent<Image>();
        buttonImage.color = new Color(0.3f, 0.3f, 0.3f);
        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = buttonImage;
        button.onClick.AddListener(onClick);
        buttonObject.AddComponent<ButtonHoverScript>();
        Text label = CreateLabel(buttonObject.transform, "Text", text, Vector2.zero, new Vector2(140f, 50f), 22);
        label.raycastTarget = false;
    }
}
