using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static MachineManager;
using Newtonsoft.Json;
using static Utility;
using System.IO;
using System;
using static ItemManager;
using System.Linq;
using System.Collections;
using TMPro;

public class LevelEditor : MonoBehaviour
{
    public static class LevelEditorInfo
    {
        public static string currentPath = "";
        public static string folderPath = "";
        public static string currentName = "";
        public static string currentDisplayName = "";
        public static LevelInfo.LevelBlueprint currentLevelBlueprint = null;
        public static bool justCreated = false;
        public static string returnSceneName = "CustomLevelSelectMenu";
    }

    /* Tool Class Instances */
    private class Tool
    {
        public static readonly Brush BRUSH = new Brush();
        public static readonly Eraser ERASER = new Eraser();
        public static readonly Fill FILL = new Fill();
        public static readonly Move MOVE = new Move();
        public static readonly Edit EDIT = new Edit();
        public static readonly Play PLAY = new Play();
        public static readonly Export EXPORT = new Export();
        public static readonly Quit QUIT = new Quit();

        private static readonly Tool[] GridTools = { BRUSH, ERASER, FILL, MOVE, EDIT, PLAY, EXPORT };

        // All grid tools live on this one canvas layer.
        private static GameObject panel;

        private string name;
        private string tooltipText;
        private Button button;
        protected Image buttonImage; // the slot's coloured highlight when selected (LevelEditor sets/clears it)
        private List<UIElement> uiElements;

        /* Constructor(s) */
        protected Tool(string name, string tooltipText = null)
        {
            this.name = name;
            this.tooltipText = tooltipText;
            this.uiElements = new List<UIElement>();
        }

        /* Getter(s) */
        public List<UIElement> GetUIElements()
        {
            return uiElements;
        }

        /* Helper Function(s) */
        public void CloseUIElements()
        {
            foreach (UIElement uiElement in uiElements)
            {
                uiElement.Close();
            }
            uiElements.Clear();
        }

        /* Event Function(s) */
        public virtual void Focus()
        {
            buttonImage.color = LevelEditorUILayout.ToolSelectedColor;
        }

        public virtual void Blur()
        {
            buttonImage.color = LevelEditorUILayout.UnselectedHighlightColor;
        }

        public void InstanceStart(Transform gridParent, int gridColumn, int gridRow)
        {
            GameObject buttonObject = GameObject.Find(name + "Button");
            if (buttonObject == null)
            {
                throw new Exception("LevelEditor: Tool: InstanceStart(): Could not locate buttonObject for tool " + name + ".");
            }
            this.button = buttonObject.GetComponent<Button>();
            if (this.button == null)
            {
                throw new Exception("LevelEditor: Tool: InstanceStart(): Could not locate button for tool " + name + ".");
            }
            // Clicking a tool blurs the previous one before focusing this one. Play, Export and
            // Quit act inside Focus, so clicking them runs their action right away.
            this.button.onClick.AddListener(() =>
            {
                if (LevelEditor.tool != null)
                {
                    LevelEditor.tool.Blur();
                }
                LevelEditor.tool = this;
                LevelEditor.tool.Focus();
            });
            // The original image is looked up before reparenting, so its sprite can be reused as
            // the icon when the button moves into the panel.
            Image buttonImage = buttonObject.GetComponent<Image>();
            if (buttonImage == null)
            {
                throw new Exception("LevelEditor: Tool: InstanceStart(): Could not locate buttonImage for tool " + name + ".");
            }
            if (gridParent != null)
            {
                // Place the tool in its grid slot inside the shared panel: the
                // original sprite becomes the icon, and a fresh image becomes its backdrop.
                Sprite iconSprite = buttonImage.sprite;
                buttonObject.transform.SetParent(gridParent, false);
                buttonObject.transform.localScale = Vector3.one;
                RectTransform buttonRect = buttonObject.GetComponent<RectTransform>();
                buttonRect.anchorMin = new Vector2(0f, 1f);
                buttonRect.anchorMax = new Vector2(0f, 1f);
                buttonRect.pivot = new Vector2(0f, 1f);
                // Slots are 64 pixels wide on a 72-pixel pitch with an 8-pixel margin; column 1,
                // row 1 sits at (80, -80) from the panel's top-left corner.
                float buttonX = 8f + gridColumn * 72f;
                float buttonY = -(8f + gridRow * 72f);
                buttonRect.anchoredPosition = new Vector2(buttonX, buttonY);
                buttonRect.sizeDelta = new Vector2(LevelEditorUILayout.GridButtonSize, LevelEditorUILayout.GridButtonSize);
                this.buttonImage = LevelEditorUILayout.BuildToolIconSlot(buttonObject, iconSprite);
                this.button.targetGraphic = this.buttonImage;
            }
            else
            {
                this.buttonImage = buttonImage;
            }
            // Hover tooltip, when the tool has one.
            if (!string.IsNullOrEmpty(tooltipText))
            {
                buttonObject.AddComponent<TooltipTrigger>().tooltipText = tooltipText;
            }
            // Blur sets the unselected colour, so buttonImage has to be assigned before this call.
            Blur();
            UpdateVisualPosition();
        }

        public void InstanceUpdate()
        {
        }

        public void UpdateVisualPosition()
        {
            if (button == null)
                return;

            // Only the Quit button follows the board. The grid tools stay fixed in their panel.
            if (name != "Quit")
                return;

            var pos = Utility.GridToWorld(-0.3f, LevelInfo.GetHeight() + 0.1f);
            button.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
        }

        /* Static Function(s) */
        // Builds the whole tool grid inside one fixed top-right panel on a Screen
        // Overlay canvas, every tool in a uniform slot.  startY is the screen-space
        // gap (in pixels) from the top of the screen to the panel's top edge.
        // Returns the screen-space y below the panel, so LevelEditor knows where
        // its next panel can start.
        public static float Build(float startY)
        {
            if (panel == null)
            {
                var canvasObject = new GameObject("LevelEditorToolsCanvas");
                var canvas = canvasObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 500;
                canvasObject.AddComponent<CanvasScaler>();
                canvasObject.AddComponent<GraphicRaycaster>();

                panel = new GameObject("LevelEditorToolsPanel", typeof(RectTransform));
                panel.transform.SetParent(canvasObject.transform, false);
                panel.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f); // see LevelEditorUILayout.BuildPanelWithHeader
            }

            float panelHeight = LevelEditorUILayout.GridHeight(GridTools.Length);
            RectTransform panelRect = panel.GetComponent<RectTransform>();
            panelRect.anchorMin = new Vector2(1f, 1f);
            panelRect.anchorMax = new Vector2(1f, 1f);
            panelRect.pivot = new Vector2(1f, 1f);
            panelRect.anchoredPosition = new Vector2(-LevelEditorUILayout.RightMargin, -startY);

            Transform container = LevelEditorUILayout.BuildPanelWithHeader(panel, "Tools", panelHeight);
            for (int i = 0; i < GridTools.Length; i++)
            {
                // Four tools per row: index 5 lands at column 1, row 1.
                GridTools[i].InstanceStart(container, i % LevelEditorUILayout.GridColumns, i / LevelEditorUILayout.GridColumns);
            }
            QUIT.InstanceStart(null, 0, 0); // Stays pinned in the corner by UpdateVisualPosition, not part of any grid.
            SelectTool(BRUSH);

            // HeaderHeight leaves room for the panel's header, and PanelGap of spacing
            // follows, so the next panel starts below this one.
            return startY + LevelEditorUILayout.HeaderHeight + panelHeight + LevelEditorUILayout.PanelGap;
        }

        public static void Update()
        {
            BRUSH.InstanceUpdate();
            ERASER.InstanceUpdate();
            FILL.InstanceUpdate();
            MOVE.InstanceUpdate();
            EDIT.InstanceUpdate();
            PLAY.InstanceUpdate();
            EXPORT.InstanceUpdate();
            QUIT.InstanceUpdate();
        }

        public static void RepositionButtons()
        {
            QUIT.UpdateVisualPosition();
        }

        public static bool OverTileMap()
        {
            return InputInfo.IsHoveredOverRectangle(LevelInfo.GetBoundingBoxes()[0]);
        }

        /* Event Function(s) */
        public virtual void MouseLeftClickEvent()
        {
        }

        public virtual void MouseLeftDownEvent()
        {
        }

        public virtual void MouseLeftUpEvent()
        {
        }

        public virtual void MouseRightClickEvent()
        {
        }

        public virtual void MouseRightDownEvent()
        {
        }

        public virtual void UIEvent(UIElement uiElement, ItemType itemType)
        {
        }

        public virtual void UIEvent(UIElement uiElement, string json)
        {
        }

        public virtual void UIEvent(UIElement uiElement, UIEventType uiEventType)
        {
        }

        public enum UIEventType
        {
            ROTATE,
            TOGGLE_LOCK
        }

        /* Class(es) */
        [Serializable]
        public class Brush : Tool
        {
            /* Constructor(s) */
            public Brush() : base("Brush", "Brush - paint with the selected machine")
            {
                // Creating the static Brush instance clears the selected machine type; Start sets
                // it again after Tool.Build.
                LevelEditor.selectedMachineType = null;
            }

            /* Event Function(s) */
            public override void MouseLeftDownEvent()
            {
                base.MouseLeftDownEvent();
                // Painting needs a selected type. The tile is cleared first, so a machine is never
                // placed on top of another.
                if (LevelEditor.selectedMachineType != null && LevelEditor.Tool.OverTileMap())
                {
                    /* Delete existing machine */
                    Vector3Int pos = InputInfo.GetHoveredTile();
                    LevelInfo.RemoveMachine(pos);

                    /* Place an instance of a new machine */
                    Dictionary<string, object> machineBlueprint = LevelInfo.LevelBlueprint.CloneMachineBlueprint(LevelEditor.selectedMachineType.GetDefaultParameters());
                    // The default parameters are cloned, then the position is written into the
                    // copy, so the defaults themselves are left unchanged.
                    machineBlueprint["x"] = pos.x;
                    machineBlueprint["y"] = pos.y;
                    LevelInfo.PutMachineUnsafe(LevelEditor.selectedMachineType.Create(machineBlueprint), pos);
                }
            }
        }

        [Serializable]
        public class Eraser : Tool
        {
            /* Constructor(s) */
            public Eraser() : base("Eraser", "Eraser - remove machines")
            {
            }

            /* Event Function(s) */
            public override void MouseLeftDownEvent()
            {
                base.MouseLeftDownEvent();
                if (InputInfo.IsHoveredOverRectangle(LevelInfo.GetBoundingBoxes()[0]))
                {
                    LevelInfo.RemoveMachine(InputInfo.GetHoveredTile());
                }
            }
        }

        [Serializable]
        public class Fill : Tool
        {
            /* Constructor(s) */
            public Fill() : base("Fill", "Fill - flood-fill connected tiles")
            {
            }

            /* Event Function(s) */
            public override void MouseLeftDownEvent()
            {
                base.MouseLeftDownEvent();
                if (LevelEditor.Tool.OverTileMap())
                {
                    Vector3Int originPos = InputInfo.GetHoveredTile();
                    MachineType machineType = LevelInfo.GetMachineTypeAt(originPos);
                    // The bitmap is sized from the inclusive x2 and y2, so every in-bounds
                    // coordinate has a cell.
                    int playAreaWidth = LevelInfo.GetBoundingBoxes()[0].x2 + 1;
                    int playAreaHeight = LevelInfo.GetBoundingBoxes()[0].y2 + 1;
                    Matrix<bool> bitmap = new Matrix<bool>(playAreaWidth, playAreaHeight, false);
                    // A fill with no selected type would fail on the first tile, and filling a
                    // region already of the selected type still replaces each machine with a fresh
                    // one. Recursion depth grows with the region's size, up to 400 tiles on a
                    // 20x20 board.
                    recursiveFill(originPos, machineType, bitmap);
                }
            }

            /* Helper Function(s) */
            void recursiveFill(Vector3Int pos, MachineType machineType, Matrix<bool> bitmap)
            {
                /* Exit Case: out of bounds */
                if (!LevelInfo.GetBoundingBoxes()[0].Contains(pos.x, pos.y))
                {
                    return;
                }

                /* Exit Case: already traversed */
                if (bitmap[pos.y, pos.x])
                {
                    return;
                }

                /* Exit Case: wrong machine type */
                if (LevelInfo.GetMachineTypeAt(pos) != machineType)
                {
                    return;
                }
                // The tile is marked visited before it is replaced. Otherwise neighbours would
                // re-enter it once its type had changed.
                bitmap[pos.y, pos.x] = true;

                /* Delete existing machine */
                LevelInfo.RemoveMachine(pos);

                /* Place an instance of a new machine */
                Dictionary<string, object> machineBlueprint = LevelInfo.LevelBlueprint.CloneMachineBlueprint(LevelEditor.selectedMachineType.GetDefaultParameters());
                machineBlueprint["x"] = pos.x;
                machineBlueprint["y"] = pos.y;
                LevelInfo.PutMachineUnsafe(LevelEditor.selectedMachineType.Create(machineBlueprint), pos);

                /* recursion step */
                Vector3Int[] neighbors = {
                    new Vector3Int(pos.x + 1, pos.y), //right
                    new Vector3Int(pos.x - 1, pos.y), //left
                    new Vector3Int(pos.x, pos.y + 1), //forward
                    new Vector3Int(pos.x, pos.y - 1) //back
                };
                foreach (Vector3Int nextPos in neighbors)
                {
                    recursiveFill(nextPos, machineType, bitmap);
                }
            }
        }

        [Serializable]
        public class Move : Tool
        {
            /* Elective field(s) */
            private MachineManager.Machine machineBeingDragged;

            /* Constructor(s) */
            public Move() : base("Move", "Move - drag an existing machine")
            {
                machineBeingDragged = null;
            }

            /* Event Function(s) */
            public override void MouseLeftClickEvent()
            {
                base.MouseLeftClickEvent();
                MachineManager.Machine machine = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());
                if (machine != null && LevelEditor.Tool.OverTileMap())
                {
                    machineBeingDragged = machine;
                    // The dragged machine is taken off the grid while it is held, so its old tile
                    // reads as empty for CanPlace and for the neighbour updates.
                    LevelInfo.RemoveMachineUnsafe(machine);
                    machineBeingDragged.UpdateNeighborsSurroundings();
                }
            }

            public override void MouseLeftDownEvent()
            {
                base.MouseLeftDownEvent();
                if (machineBeingDragged != null)
                {
                    machineBeingDragged.GetTransform().position = InputInfo.GetHoveredPosition();
                }
            }

            public override void MouseLeftUpEvent()
            {
                base.MouseLeftUpEvent();
                PutDownHeldMachine();
            }

            /* Helper function(s) */
            private void PutDownHeldMachine()
            {
                if (machineBeingDragged != null)
                {
                    Vector3Int pos = InputInfo.GetHoveredTile();
                    // On an invalid drop the machine snaps back to its stored position, and either
                    // way it is put back on the grid.
                    if (LevelInfo.CanPlace(machineBeingDragged.GetMachineType(), pos.x, pos.y))
                    {
                        machineBeingDragged.SetPosition(new Vector3Int(pos.x, pos.y, 0));
                    }
                    else
                    {
                        machineBeingDragged.UpdateVisualPosition();
                    }
                    LevelInfo.PutMachineUnsafe(machineBeingDragged, machineBeingDragged.GetX(), machineBeingDragged.GetY());
                    machineBeingDragged.UpdateNeighborsSurroundings();
                    machineBeingDragged = null;
                }
            }
        }


        [Serializable]
        public class Edit : Tool
        {
            /* Elective field(s) */
            private MachineManager.Machine focusedMachine;
            private Dictionary<string, object> savedHiddenValues = new Dictionary<string, object>();
            
            /* Constructor(s) */
            public Edit() : base("Edit", "Edit - open a machine's properties")
            {
                focusedMachine = null;
                uiElements = new List<UIElement>();
            }

            /* Event Function(s) */
            public override void MouseLeftClickEvent()
            {
                base.MouseLeftClickEvent();
                if (LevelEditor.Tool.OverTileMap())
                {
                    MachineManager.Machine machine = LevelInfo.GetMachineAt(InputInfo.GetHoveredTile());
                    CloseUIElements();
                    focusedMachine = machine;
                    if (focusedMachine == null)
                    {
                        return;
                    }
                    MachineType machineType = focusedMachine.GetMachineType();
                    bool advanced = InputInfo.ShiftButton();

                    // Dispensers and customers get the item picker unless shift is held; shift
                    // opens the raw JSON editor instead.
                    if ((machineType == MachineType.DISPENSER || machineType == MachineType.CUSTOMER) && !advanced)
                    {
                        uiElements.Add(new UIItemPicker(this));
                        return;
                    }

                    Dictionary<string, object> machineBlueprint = focusedMachine.GenerateBlueprint();
                    // type, x and y are kept out of the editable JSON and restored on confirm, so
                    // the user cannot move the machine or change its kind from the text.
                    SaveHiddenValues(machineBlueprint, "type", "x", "y");

                    // JSON Editing Window

                    //Convert machineBlueprint into a json
                    string defaultJSON = JsonConvert.SerializeObject(machineBlueprint, Formatting.Indented);

                    uiElements.Add(new UIJsonEditor(this, defaultJSON));
                }
            }

            /* Helper function(s) */
            private void SaveHiddenValue(Dictionary<string, object> machineBlueprint, string key)
            {
                savedHiddenValues[key] = machineBlueprint[key];
                machineBlueprint.Remove(key);
            }

            private void SaveHiddenValues(Dictionary<string, object> machineBlueprint, params string[] keys)
            {
                foreach (string key in keys)
                {
                    SaveHiddenValue(machineBlueprint, key);
                }
            }

            private void restoreHiddenValues(Dictionary<string, object> finalMachineBlueprint)
            {
                foreach (KeyValuePair<string, object> entry in savedHiddenValues)
                {
                    finalMachineBlueprint[entry.Key] = entry.Value;
                }
            }

            public override void Blur()
            {
                base.Blur();
                CloseUIElements();
            }

            public override void UIEvent(UIElement uiElement, ItemManager.ItemType itemType)
            {
                if (focusedMachine == null)
                    return;

                MachineType machineType = focusedMachine.GetMachineType();
                if (machineType == MachineType.DISPENSER)
                {
                    ((MachineManager.Dispenser)focusedMachine).SetItem(itemType);
                }
                else if (machineType == MachineType.CUSTOMER)
                {
                    ((MachineManager.Customer)focusedMachine).SetItem(itemType);
                }
            }

            public override void UIEvent(UIElement uiElement, string json)
            {
                if (focusedMachine == null)
                    return;

                // The text is parsed first, so malformed JSON leaves the machine in place; the old
                // machine is removed before the edited blueprint is created at the same restored
                // position.
                Dictionary<string, object> machineBlueprint = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                restoreHiddenValues(machineBlueprint);
                LevelInfo.RemoveMachine(focusedMachine.GetPosition());
                LevelInfo.LevelBlueprint.CreateMachineBlueprint(machineBlueprint);
            }

            public override void UIEvent(UIElement uiElement, UIEventType uiEventType)
            {
                switch (uiEventType)
                {
                    case UIEventType.ROTATE:
                        // Assumes a machine is focused; nothing here checks for null.
                        focusedMachine.SetDirection(focusedMachine.GetDirection().RotateClockwise());
                        break;
                }
            }
        }

        [Serializable]
        public class Play : Tool
        {
            /* Constructor(s) */
            public Play() : base("Play", "Playtest this level")
            {
            }
            
            /* Event Function(s) */
            public override void Focus()
            {
                LevelInfo.LevelBlueprint levelBlueprint = GenerateLevelBlueprint();
                LevelInfo.editorLevelLoad = true;
                LevelInfo.LoadLevelBeingEdited(levelBlueprint);
            }
        }

        [Serializable]
        public class Export : Tool
        {
            /* Constructor(s) */
            public Export() : base("Export", "Save this level")
            {
            }

            /* Event Function(s) */
            public override void Focus()
            {
                LevelEditor.SaveAndRecapture("LevelEditor");
            }
        }

        [Serializable]
        public class Quit : Tool
        {
            /* Constructor(s) */
            public Quit() : base("Quit", "Back to Menu")
            {
            }

            /* Event Function(s) */
            public override void Focus()
            {
                LevelEditor.QuitAction();
            }

            public override void Blur()
            {
                buttonImage.color = new Color(1f, 1f, 1f, 0.4f);
            }
        }
    }

    /* Temporary host object for the editor's coroutines, so they can outlive
     * the scene loads they trigger.  See RunOnDisposableHost().
     */
    private class ScreenshotCaptureHost : MonoBehaviour { }

    /* UIElement Subclass(es) */
    private abstract class UIElement
    {
        public GameObject panel;
        public List<GameObject> uiGameObjects;
        private Vector3 worldAnchor;

        // One ScreenSpaceOverlay canvas shared by every floating editor popup.
        private static Canvas popupCanvas;
        private static Canvas GetPopupCanvas()
        {
            if (popupCanvas != null)
            {
                return popupCanvas;
            }
            var canvasObject = new GameObject("LevelEditorPopupCanvas");
            popupCanvas = canvasObject.AddComponent<Canvas>();
            popupCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            popupCanvas.sortingOrder = 600;
            canvasObject.AddComponent<GraphicRaycaster>();
            return popupCanvas;
        }

        /* Constructor(s) */
        protected UIElement(string UIResourceName)
        {
            // Popups anchor to the board tile under the cursor.
            GameObject prefab = Resources.Load<GameObject>("UI/LevelEditor/EditWindows/" + UIResourceName);
            this.panel = GameObject.Instantiate(prefab);
            this.uiGameObjects = new List<GameObject>();

            GameObject mainCanvas = GameObject.Find("Canvas");
            this.uiGameObjects.Add(panel);

            // The popup canvas's scale is recomputed per frame by
            // UpdateScreenPosition() from the current orthographic camera.
            panel.transform.SetParent(GetPopupCanvas().transform, false);

            // Anchor the popup's world position at the top edge of the hovered
            // tile, or at its bottom edge when the tile is in the topmost row.
            Vector3Int hoveredTile = InputInfo.GetHoveredTile();
            Vector2 tileWorld = Utility.GridToWorld(hoveredTile); // world units per tile is 1, so an edge is half a unit away
            Vector3 worldOffset;
            Vector2 panelPivot;
            // For the top row the popup hangs below the tile and is pivoted at its top, so it is
            // not pushed off the board's upper edge.
            if (hoveredTile.y == LevelInfo.GetCenteringHeight() - 1)
            {
                worldOffset = new Vector3(0f, -0.5f, 0f);
                panelPivot = new Vector2(0.5f, 1f);
            }
            else
            {
                worldOffset = new Vector3(0f, 0.5f, 0f);
                panelPivot = new Vector2(0.5f, 0f);
            }
            var panelRect = panel.GetComponent<RectTransform>();
            panelRect.anchorMin = panelRect.anchorMax = Vector2.zero;
            panelRect.pivot = panelPivot;
            this.worldAnchor = mainCanvas.transform.TransformPoint(tileWorld + (Vector2)worldOffset);
            UpdateScreenPosition();
        }

        /* Helper Function(s) */
        public void UpdateScreenPosition()
        {
            //Re-resolve the camera every call rather than caching one: the
            //main camera may have changed since the popup was opened.
            var cam = Camera.main;
            if (cam == null || panel == null)
            {
                return;
            }
            Canvas popupCanvas = GetPopupCanvas();
            // This scale makes one world unit equal one canvas unit. For example, a 1080-pixel
            // screen with orthographicSize 5 gives a scale of 108.
            float scaleFactor = Screen.height / (2f * cam.orthographicSize);
            if (!Mathf.Approximately(popupCanvas.scaleFactor, scaleFactor))
            {
                popupCanvas.scaleFactor = scaleFactor;
            }
            Vector2 screenPoint = cam.WorldToScreenPoint(worldAnchor);
            ((RectTransform)panel.transform).anchoredPosition = screenPoint / popupCanvas.scaleFactor;
        }

        /* Getter(s) */
        public List<GameObject> GetUIGameObjects()
        {
            return this.uiGameObjects;
        }

        /* Event Function(s) */
        public virtual void Close()
        {
            foreach (GameObject uiGameObject in this.uiGameObjects)
            {
                // Destroys everything the popup created, including the panel; items are not
                // removed from the list, and the owning tool discards the element afterwards.
                Destroy(uiGameObject);
            }
        }
    }

    private class UIItemPicker : UIElement
    {
        /* Constructor(s) */
        public UIItemPicker(Tool tool)
            : base("ItemPicker")
        {
            GameObject templateButton = this.panel.transform.Find("Template_Button").gameObject;

            ItemType[] itemTypes = ItemType.GetAll();
            for (int i = 0; i < itemTypes.Length; i++)
            {
                ItemType itemType = itemTypes[i];
                GameObject buttonObject = GameObject.Instantiate(templateButton, this.panel.transform);
                buttonObject.name = itemType.GetName().Replace(" ", "") + "_Button";
                Vector3 localPosition = buttonObject.transform.localPosition;
                localPosition.z = 0; //to overcome a weird problem that Unity decides for itself that this should be 999 idk why
                buttonObject.transform.localPosition = localPosition;
                buttonObject.GetComponent<Image>().sprite = itemType.GetSprite();
                buttonObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    tool.UIEvent(this, itemType);
                });
            }

            // The template is only cloned, so it is destroyed once all item buttons exist and does
            // not show as an extra button.
            UnityEngine.Object.Destroy(templateButton);
        }
    }

    private class UIBasicTools : UIElement
    {
        private Image lockButtonImage;
        private bool locked;

        /* Constructor(s) */
        public UIBasicTools(Tool tool) : base("BasicTools")
        {
        }

        private void ToggleLock()
        {
            locked = !locked;
        }
    }

    // A floating JSON popup for free-form edits of a machine's blueprint
    // (LevelEditor.Tool.Edit opens it for non-item machines, or with shift held).
    private class UIJsonEditor : UIElement
    {
        /* Constructor(s) */
        public UIJsonEditor(Tool tool, string defaultJSON) : base("JsonEditor")
        {
            var inputField = this.panel.transform.Find("InputField").GetComponent<TMP_InputField>();
            var buttonConfirm = this.panel.transform.Find("ButtonConfirm").GetComponent<Button>();
            var buttonCancel = this.panel.transform.Find("ButtonCancel").GetComponent<Button>();

            // The main bracket {} will be stripped and any line ending in a comma will be stripped.
            defaultJSON = defaultJSON.Split('\n').Select(line => line.Trim()).Where(line => line != "{" && line != "}").Select(line => line.TrimEnd(',')).Aggregate((a, b) => a + "\n" + b);

            inputField.text = defaultJSON;
            buttonConfirm.onClick.AddListener(() =>
            {
                string[] lines = inputField.text.Split('\n');
                var jsonBody = new System.Text.StringBuilder();
                // Commas are put back between lines, except after a line that opens an array and
                // before a line that closes one, so "[" and "]" lines keep valid JSON.
                for (var i = 0; i < lines.Length; i++)
                {
                    jsonBody.Append(lines[i]);
                    var isLast = i == lines.Length - 1;
                    var isArrayStart = lines[i].TrimEnd().EndsWith("[");
                    var isArrayEnd = !isLast && lines[i + 1].TrimStart().StartsWith("]");
                    if (!isLast && !isArrayStart && !isArrayEnd) jsonBody.Append(",");
                }
                tool.UIEvent(this, "{" + jsonBody.ToString() + "}"); // add hidden values in UIEvent method
                tool.Blur();
            });
            buttonCancel.onClick.AddListener(() =>
            {
                tool.Blur();
            });
        }
    }

    /* LevelEditor Class Code */
    private static Tool tool;
    // Which machine type the Brush and Fill tools currently paint with.
    protected static MachineType selectedMachineType = null;
    // The serialized representation of this level as it stood when it was
    // last loaded or saved - see HasUnsavedChanges().
    private static string lastSavedLevelJson;

    // Loads a mainline level by ordinal for editing.  Pressing Quit returns to
    // the level select scene.
    public static void LoadMainlineLevelForEditing(int levelID)
    {
        string levelName = LevelInfo.GetLevelName(levelID);
        string resourcePath = Application.dataPath + "/Resources/Levels/" + levelName + ".json";
        //Read straight off disk rather than through Resources.Load, which
        //returns a cached copy that goes stale once the editor has written to the file.
        LevelInfo.LevelBlueprint levelBlueprint = JsonConvert.DeserializeObject<LevelInfo.LevelBlueprint>(File.ReadAllText(resourcePath));
        if (levelBlueprint == null)
        {
            throw new FormatException("Level '" + levelName + ".json' is not formatted correctly.");
        }
        LevelEditorInfo.currentLevelBlueprint = levelBlueprint;
        LevelEditorInfo.currentName = levelName;
        LevelEditorInfo.currentPath = resourcePath;
        LevelEditorInfo.folderPath = System.IO.Path.GetDirectoryName(resourcePath);
        LevelEditorInfo.returnSceneName = "LevelSelect";
        SceneManager.LoadScene("LevelEditor");
    }

    // Moves the currently open custom level into Resources/Levels as a mainline
    // level: its file under a name made from its display name, LevelOrder.json
    // updated, its thumbnail regenerated, and then the editor reopens the
    // promoted level.
    private static void PromoteCurrentLevelToMainline()
    {
        RunOnDisposableHost(PromoteCurrentLevelToMainlineCoroutine());
    }

    private static IEnumerator PromoteCurrentLevelToMainlineCoroutine()
    {
        string createdRoot = Utility.GetCreatedLevelsFolderPath().Replace('\\', '/');
        string currentPath = (LevelEditorInfo.currentPath ?? "").Replace('\\', '/');
        // Only levels under the created-levels folder can be promoted; the prefix test runs on
        // '/'-normalised paths so mixed separators still match.
        if (!currentPath.StartsWith(createdRoot))
        {
            Debug.LogError("PromoteCurrentLevelToMainline: the level currently open isn't a custom level - nothing to promote.");
            yield break;
        }
        string displayName = string.IsNullOrWhiteSpace(LevelEditorInfo.currentDisplayName) ? LevelEditorInfo.currentName : LevelEditorInfo.currentDisplayName;
        string mainlineName = SanitizeMainlineFilename(displayName);
        if (string.IsNullOrEmpty(mainlineName))
        {
            Debug.LogError("PromoteCurrentLevelToMainline: \"" + displayName + "\" doesn't contain any usable filename characters - rename the level first.");
            yield break;
        }
        string targetPath = Application.dataPath + "/Resources/Levels/" + mainlineName + ".json";
        // Refuses to overwrite an existing mainline level, so two display names that sanitise to
        // the same file name cannot clobber each other.
        if (File.Exists(targetPath))
        {
            Debug.LogError("PromoteCurrentLevelToMainline: Assets/Resources/Levels/" + mainlineName + ".json already exists - rename the level and try again.");
            yield break;
        }

        // Captured before the editor state is repointed below, because that folder is deleted only
        // after the thumbnail succeeds.
        string oldFolderPath = LevelEditorInfo.folderPath;
        // Saving to the old path first makes currentLevelBlueprint reflect every edit, since
        // GenerateLevelBlueprint refreshes it as a side effect.
        SaveLevel(); //any unsaved edits are captured in the file first

        // Write the level file under its new home - same JSON, new name.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetPath));
        Utility.SaveFileTo("json", LevelEditorInfo.currentLevelBlueprint.Serialize(), targetPath);
        RefreshResourceAsset(targetPath);
        // Point the editor state at the new home before capturing, so nothing
        // below can write the level's JSON back under its old name.
        LevelEditorInfo.currentPath = targetPath;
        LevelEditorInfo.folderPath = System.IO.Path.GetDirectoryName(targetPath);
        LevelEditorInfo.currentName = mainlineName;
        LevelEditorInfo.returnSceneName = "LevelSelect";

        string levelOrderPath = Application.dataPath + "/Resources/Levels/LevelOrder.json";
        // The level is added to the campaign order only after its file exists at the target path.
        LevelInfo.AppendMainlineLevelName(mainlineName);
        RefreshResourceAsset(levelOrderPath);

        // Generate the thumbnail BEFORE deleting the old folder, so the level
        // still exists under its old name if the capture stalls.
        yield return CaptureScreenshotCoroutine();

        // The old custom folder is removed recursively, along with its preview image; this runs
        // only after the capture coroutine has returned.
        if (Directory.Exists(oldFolderPath))
        {
            Directory.Delete(oldFolderPath, true);
        }
        // Reloading the editor scene opens the promoted level from its new mainline path.
        yield return SceneManager.LoadSceneAsync("LevelEditor", LoadSceneMode.Single);
        Debug.Log("PromoteCurrentLevelToMainline: \"" + displayName + "\" is now Resources/Levels/" + mainlineName + ".json and has been added to LevelOrder.json.");
    }

    // Drops invalid filename characters and whitespace.
    private static string SanitizeMainlineFilename(string displayName)
    {
        var invalidChars = new HashSet<char>(System.IO.Path.GetInvalidFileNameChars());
        // For example "My Level 2" becomes "MyLevel2". A name made only of spaces or invalid
        // characters becomes empty, and the caller rejects that.
        return new string(displayName.Where(c => !invalidChars.Contains(c) && !char.IsWhiteSpace(c)).ToArray());
    }

    private static void RefreshResourceAsset(string absolutePath)
    {
        string resourcesFolder = System.IO.Path.GetFullPath(Application.dataPath + "/Resources/");
        string fullPath = System.IO.Path.GetFullPath(absolutePath);
        if (!fullPath.StartsWith(resourcesFolder)) return; // a custom level isn't a Resources asset
        string resourcePath = System.IO.Path.ChangeExtension(fullPath.Substring(resourcesFolder.Length), null).Replace('\\', '/');
        TextAsset loaded = Resources.Load<TextAsset>(resourcePath);
        if (loaded != null) Resources.UnloadAsset(loaded);
    }

    private static void SelectTool(Tool tool)
    {
        if (LevelEditor.tool != null)
        {
            LevelEditor.tool.Blur();
        }
        LevelEditor.tool = tool;
        LevelEditor.tool.Focus();
    }

    // A palette button calls back here to both record the selection and
    // switch to the Brush tool.
    public static void SelectMachineType(MachineType machineType)
    {
        selectedMachineType = machineType;
        LevelEditorPalette.RefreshSelection();
        SelectTool(Tool.BRUSH);
    }

    public static MachineType GetSelectedMachineType()
    {
        return selectedMachineType;
    }

    /* Logic for the Quit tool button. */
    private static void QuitAction()
    {
        if (!HasUnsavedChanges())
        {
            //No changes - straight back to wherever this session started.
            SceneManager.LoadScene(LevelEditorInfo.returnSceneName);
            return;
        }
        //There are unsaved changes - save and screenshot the level first,
        //then go back to wherever this session came from.
        SaveAndRecapture(LevelEditorInfo.returnSceneName);
    }

    private static bool HasUnsavedChanges()
    {
        // Compares serialized JSON text, so any change to the placed machines, the area or the
        // display name counts as unsaved.
        return GenerateLevelBlueprint().Serialize() != lastSavedLevelJson;
    }

    // Saves this level (to its original file, overwriting it), captures a
    // preview image, and only then loads the destination scene.
    private static void SaveAndRecapture(string destinationScene)
    {
        RunOnDisposableHost(SaveAndRecaptureCoroutine(destinationScene));
    }

    /// <summary>
    /// The order matters: the file is written first, then the screenshot is taken, and only then is
    /// the destination scene loaded, so the preview always matches the saved JSON.
    /// </summary>
    private static IEnumerator SaveAndRecaptureCoroutine(string destinationScene)
    {
        SaveLevel();
        yield return CaptureScreenshotCoroutine();
        yield return SceneManager.LoadSceneAsync(destinationScene, LoadSceneMode.Single);
    }

    // Runs a coroutine on a temporary host object that survives scene loads
    // and destroys itself once the coroutine has finished.
    private static void RunOnDisposableHost(IEnumerator routine)
    {
        // DontDestroyOnLoad keeps the host alive across the scene loads the routine starts, so the
        // routine can keep running after the editor scene is unloaded.
        GameObject hostObject = new GameObject("LevelEditor Screenshot Host (temporary)");
        DontDestroyOnLoad(hostObject);
        ScreenshotCaptureHost captureHost = hostObject.AddComponent<ScreenshotCaptureHost>();
        captureHost.StartCoroutine(RunThenDestroyHost(hostObject, routine));
    }

    private static IEnumerator RunThenDestroyHost(GameObject hostObject, IEnumerator routine)
    {
        // Yielding the IEnumerator runs the whole nested routine first; the host is destroyed only
        // once that routine has finished.
        yield return routine;
        Destroy(hostObject);
    }

    // Writes the current level to LevelEditorInfo.currentPath right now,
    // overwriting the file it was loaded from.
    private static void SaveLevel()
    {
        LevelInfo.LevelBlueprint levelBlueprint = GenerateLevelBlueprint();
        Debug.Log("Exporting level to " + LevelEditorInfo.currentPath);

        string saved = levelBlueprint.Serialize();
        Utility.SaveFileTo("json", saved, LevelEditorInfo.currentPath);
        RefreshResourceAsset(LevelEditorInfo.currentPath);
        // This becomes the new baseline for HasUnsavedChanges, recorded from the exact string
        // written to disk.
        lastSavedLevelJson = saved;
    }

    public static int GetCurrentLevelWidth()
    {
        return LevelInfo.GetBoundingBoxes()[0].GetWidth();
    }

    public static int GetCurrentLevelHeight()
    {
        return LevelInfo.GetBoundingBoxes()[0].GetHeight();
    }

    public static string GetCurrentLevelName()
    {
        return LevelEditorInfo.currentDisplayName;
    }

    public static void SetCurrentLevelName(string newName)
    {
        LevelEditorInfo.currentDisplayName = newName;
    }

    private static bool FitsWithinRectangle(MachineManager.Machine machine, Rectangle rect)
    {
        // Covers the machine's whole footprint. Its far edges are x + width - 1 and y + height -
        // 1, tested against inclusive bounds.
        return machine.GetX() >= rect.x1 && machine.GetY() >= rect.y1 && machine.GetX() + machine.GetWidth() - 1 <= rect.x2 && machine.GetY() + machine.GetHeight() - 1 <= rect.y2;
    }

    public const int MinLevelSize = 3;
    public const int MaxLevelSize = 20;

    public static void ResizeLevel(int newWidth, int newHeight)
    {
        // Both sides are clamped to 3..20 tiles. x2 and y2 are inclusive bounds, so a width of 9
        // gives x2 = 8.
        newWidth = Mathf.Clamp(newWidth, MinLevelSize, MaxLevelSize);
        newHeight = Mathf.Clamp(newHeight, MinLevelSize, MaxLevelSize);
        // Level Editor field level info
        Rectangle playArea = LevelInfo.GetBoundingBoxes()[0];
        int newX2 = newWidth - 1;
        int newY2 = newHeight - 1;
        // Level Info field level info
        LevelInfo.GrowGridTo(newX2 + 1, newY2 + 1);
        Rectangle targetPlayArea = new Rectangle(playArea.x1, playArea.y1, newX2, newY2);

        // Only machines that fit the old area but not the new one are removed. A multi-tile
        // machine is dropped as soon as any of its tiles falls outside.
        var machinesExcluded = LevelInfo.GetPlacedMachines()
            .Where((machine) => FitsWithinRectangle(machine, playArea) && !FitsWithinRectangle(machine, targetPlayArea))
            .ToList();
        foreach (var machine in machinesExcluded)
        {
            LevelInfo.RemoveMachine(machine);
        }

        // Level Editor field level info
        playArea.x2 = newX2; //x2
        playArea.y2 = newY2; //y2
        // The centering extent never drops below 9, so a board smaller than 9x9 keeps the same
        // framing as a 9x9 one.
        int centeringWidth = Math.Max(playArea.x2 + 1, LevelInfo.StandardLevelSize);
        int centeringHeight = Math.Max(playArea.y2 + 1, LevelInfo.StandardLevelSize);
        // Level Info field level info
        LevelInfo.SetCenteringExtent(centeringWidth, centeringHeight);
        // Update all things that say where they should go.
        LevelInfo.RefreshAllVisualPositions();
        LevelInfo.UpdateBackgroundForLevelSize();
        LevelEditor.Tool.RepositionButtons();
        LevelSizeControls.Refresh();
        // Camera framing is recomputed last, after the centering extent has been updated.
        UpdateEditorCameraFraming();
    }

    // Scales orthographicSize by however much the centering extent has grown
    // relative to what it was when the framing baseline was established.  The
    // camera is re-resolved on every call, and a new baseline is taken whenever
    // the main camera has changed.
    private static Camera cameraForFramingBaseline = null;
    private static float baselineOrthographicSize;
    private static int baselineCenteringWidth;
    private static int baselineCenteringHeight;
    private static void UpdateEditorCameraFraming()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        // The first call records the camera's size together with the centering extent of that
        // moment; later sizes scale from that record.
        if (cameraForFramingBaseline != cam) // first call (or the main camera was swapped out by a scene change) - establish a new baseline now
        {
            cameraForFramingBaseline = cam;
            baselineOrthographicSize = cam.orthographicSize;
            baselineCenteringWidth = LevelInfo.GetCenteringWidth();
            baselineCenteringHeight = LevelInfo.GetCenteringHeight();
        }
        // Example: a baseline of 9x9 and a current extent of 18x9 give factors of 2 and 1, so
        // orthographicSize doubles. The larger factor keeps both axes in view.
        float widthFactor = (float)LevelInfo.GetCenteringWidth() / baselineCenteringWidth;
        float heightFactor = (float)LevelInfo.GetCenteringHeight() / baselineCenteringHeight;
        cam.orthographicSize = baselineOrthographicSize * Mathf.Max(widthFactor, heightFactor);
    }

    /* Event Function(s) Beginning */
    void Start()
    {
        //This code block initializes the Level.
        LevelInfo.LoadLevel(0, false);
        UpdateEditorCameraFraming();
        // A blueprint with no name falls back to the level's file name.
        LevelEditorInfo.currentDisplayName = !string.IsNullOrEmpty(LevelEditorInfo.currentLevelBlueprint?.name) ? LevelEditorInfo.currentLevelBlueprint.name : LevelEditorInfo.currentName;
        // The layout stacks downwards: the size controls come first, the tool grid starts below
        // them, and the palette starts below the tool grid.
        float paletteStartY = Tool.Build(LevelSizeControls.Build());
        LevelEditorPalette.Build(paletteStartY);
        // The selected machine type is set after Tool.Build, because constructing Brush resets it
        // to null.
        selectedMachineType = MachineType.DISPENSER;
        LevelEditorPalette.RefreshSelection();

        if (LevelEditorInfo.currentLevelBlueprint != null)
        {
            /* Clear the current level. This should only be in effect when round starting. */
            ClearBoard();

            // The board is resized before machines are created, so machines near the far edge are
            // not removed as out of bounds.
            ResizeLevel(LevelEditorInfo.currentLevelBlueprint.GetWidth(), LevelEditorInfo.currentLevelBlueprint.GetHeight());

            /* Real Level Information */
            foreach (Dictionary<string, object> machineBlueprint in LevelEditorInfo.currentLevelBlueprint.GetMachineBlueprints())
            {
                LevelInfo.LevelBlueprint.CreateMachineBlueprint(machineBlueprint);
            }
        }

        // Baseline for "unsaved changes?" checks, read back through the same
        // serializer the save path uses.
        lastSavedLevelJson = GenerateLevelBlueprint().Serialize();

        // A freshly created level gets its preview screenshot right away.
        if (LevelEditorInfo.justCreated)
        {
            LevelEditorInfo.justCreated = false;
            RunOnDisposableHost(CaptureAndReturnCoroutine());
        }
    }

    private static IEnumerator CaptureAndReturnCoroutine()
    {
        yield return CaptureScreenshotCoroutine();
        yield return SceneManager.LoadSceneAsync("LevelEditor", LoadSceneMode.Single);
    }

    // Preview image path for a custom level.
    private static string GetScreenshotPath()
    {
        return Utility.GetLevelImagePath(LevelEditorInfo.currentPath);
    }

    // Mainline-level thumbnails live under Resources/Levels/Thumbnails/<name>.png.
    private static string GetMainlineThumbnailPath()
    {
        return Application.dataPath + "/Resources/Levels/Thumbnails/" + LevelEditorInfo.currentName + ".png";
    }

    // Loads the level into the Gameplay scene and captures a screenshot of it
    // in photo mode.  Mainline levels also get a blurred copy of the thumbnail.
    private static IEnumerator CaptureScreenshotCoroutine()
    {
        // A level counts as mainline when its path lies under Application.dataPath; separators are
        // normalised to '/' first so a Windows path with backslashes still matches the prefix
        // test.
        string projectContentRoot = Application.dataPath.Replace('\\', '/');
        string currentPath = (LevelEditorInfo.currentPath ?? "").Replace('\\', '/');
        bool isMainline = currentPath.StartsWith(projectContentRoot); // mainline path, not users/... path
        string outputPath = isMainline ? GetMainlineThumbnailPath() : GetScreenshotPath();
        if (isMainline)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outputPath));
        }

        // These flags are reset before Gameplay loads so that scene resolves the level the normal
        // way instead of as an editor playtest.
        LevelInfo.editorLevelLoad = false;            // back to SaveFile/custom-folder resolution from now on
        Main.lastLoadedLevel = LevelInfo.CustomLevelId; // force a fresh lock/type decision in GamePlay()
        Main.lastLoadedLevelTimeTraveler = true;
        yield return SceneManager.LoadSceneAsync("Gameplay", LoadSceneMode.Single);

        // Waits one frame so the Gameplay scene's objects have started before photo mode is
        // entered.
        yield return null;
        MainlineThumbnailGenerator.EnterPhotoMode();
        // The short waits on either side of the capture let photo mode settle before the shot and
        // let the file write finish before photo mode is left.
        yield return new WaitForSeconds(MainlineThumbnailGenerator.SettleSeconds);
        yield return LevelScreenshotter.CaptureFromCamera(Camera.main, outputPath);
        yield return new WaitForSeconds(MainlineThumbnailGenerator.SettleSeconds);
        MainlineThumbnailGenerator.ExitPhotoMode();
        // Reset after the capture so the next gameplay entry makes a fresh load decision.
        Main.lastLoadedLevel = Main.NoLevelSelected;
        // Custom levels stop here; only mainline thumbnails get the blurred copy.
        if (!isMainline)
        {
            yield break;
        }
        string blurredPath = MainlineThumbnailGenerator.GetBlurredPath(outputPath);
        GaussianBlur.CreateBlurredCopy(outputPath, blurredPath, MainlineThumbnailGenerator.LockedBlurRadius);
    }

    // Per-frame input handling: the Quit key, tool updates, popup positions
    // and mouse events routed to the selected tool.
    void Update()
    {
        // Quit is checked before the input state is updated, and returns at once so no tool acts
        // on a frame where a scene load has begun.
        if (InputInfo.QuitButtonClick())
        {
            QuitAction();
            return;
        }
        InputInfo.Update();
        Tool.Update();
        if (tool != null)
        {
            foreach (var uiElement in tool.GetUIElements())
            {
                uiElement.UpdateScreenPosition();
            }
        }
        //Track whether a press started over the UI so palette/toolbar clicks
        //never become board paint.
        if (InputInfo.MouseLeftClick())
        {
            // The UI state is latched only on the frame the press starts. A drag that begins on a
            // panel stays ignored by the board until the next press, even if it moves onto the
            // grid.
            leftPressStartedOverUI = InputInfo.MouseOverUIThisFrame();
        }
        if (InputInfo.MouseRightClick())
        {
            rightPressStartedOverUI = InputInfo.MouseOverUIThisFrame();
        }
        if (!leftPressStartedOverUI)
        {
            if (InputInfo.MouseLeftClick())
            {
                // These calls assume a tool is always selected; Tool.Build selects Brush during
                // Start.
                tool.MouseLeftClickEvent();
            }
            if (InputInfo.MouseLeft())
            {
                tool.MouseLeftDownEvent();
            }
            if (InputInfo.MouseLeftUp())
            {
                tool.MouseLeftUpEvent();
            }
        }
        if (!rightPressStartedOverUI)
        {
            if (InputInfo.MouseRightClick())
            {
                tool.MouseRightClickEvent();
            }
            if (InputInfo.MouseRight())
            {
                tool.MouseRightDownEvent();
                if (Tool.OverTileMap())
                {
                    // Right-drag erases with every tool, after the tool's own right-button handler
                    // has run.
                    LevelInfo.RemoveMachine(InputInfo.GetHoveredTile());
                }
            }
        }
        //Simulate one gameplay tick while editing.
        LevelInfo.GameUpdateTick();
    }

    private static bool leftPressStartedOverUI;
    private static bool rightPressStartedOverUI;

    /* Event Function(s) End*/

    /* Primary Function(s) Beginning */
    private static void MouseLeftClickEvent()
    {
    }

    private static void MouseLeftDownEvent()
    {
    }

    private static void MouseLeftUpEvent()
    {
    }

    private static void MouseRightClickEvent()
    {
    }

    private static void MouseRightDownEvent()
    {
    }

    private static LevelInfo.LevelBlueprint GenerateLevelBlueprint()
    {
        Rectangle playArea = LevelInfo.GetBoundingBoxes()[0];
        LevelInfo.LevelBlueprint levelBlueprint = new LevelInfo.LevelBlueprint(new Rectangle[1] { playArea.Clone() });
        //a blank display name falls back to the level's file name
        levelBlueprint.name = string.IsNullOrWhiteSpace(LevelEditorInfo.currentDisplayName) ? LevelEditorInfo.currentName : LevelEditorInfo.currentDisplayName;
        foreach (MachineManager.Machine machine in LevelInfo.GetPlacedMachines())
        {
            // Only the x2 and y2 bounds are checked here, so machines left outside a shrunk area
            // are not written to the blueprint.
            if (machine.GetX() <= playArea.x2 && machine.GetY() <= playArea.y2)
            {
                levelBlueprint.AddMachine(machine.GenerateBlueprint());
            }
        }
        // This has a side effect: every call, including the unsaved-changes check, replaces the
        // stored currentLevelBlueprint.
        LevelEditorInfo.currentLevelBlueprint = levelBlueprint;
        return levelBlueprint;
    }

    public static LevelInfo.LevelBlueprint GenerateEmptyLevelBlueprint()
    {
        // This is a 9x9 area, since x2 and y2 are the inclusive values 8.
        return new LevelInfo.LevelBlueprint(new Rectangle[1] { new Rectangle(0, 0, 8, 8) });
    }

    private static void ClearBoard()
    {
        Rectangle playArea = LevelInfo.GetBoundingBoxes()[0];
        // Scans the inclusive play area tile by tile, so a multi-tile machine is found at its
        // first occupied tile; later tiles already return null.
        for (int x = 0; x <= playArea.x2; x++)
        {
            for (int y = 0; y <= playArea.y2; y++)
            {
                MachineManager.Machine machine = LevelInfo.GetMachineAt(x, y);
                if (machine != null)
                {
                    LevelInfo.RemoveMachine(machine);
                }
            }
        }
    }
    /* Primary Function(s) End*/
}
