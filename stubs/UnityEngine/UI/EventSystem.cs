// Stand-in for the Unity engine (not the engine): the EventSystem, pointer events and the pointer model.
// The pointer is over a UI object when the host points at one (PointAt / Click); the UI graphics hit are that
// object and its ancestors that carry a raycast-target Graphic on a canvas with a GraphicRaycaster.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
        public virtual void Use() => m_Used = true;
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) => m_EventSystem = eventSystem;
        internal EventSystem eventSystem => m_EventSystem;
        public BaseInputModule currentInputModule => m_EventSystem != null ? m_EventSystem.currentInputModule : null;
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed = 0, Released = 1, PressedAndReleased = 2, NotChanged = 3 }

        GameObject m_PointerPress;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject pointerPress { get => m_PointerPress; set { if (m_PointerPress == value) return; lastPress = m_PointerPress; m_PointerPress = value; } }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null;
        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
        public override string ToString() => $"<b>Position</b>: {position}\n<b>button</b>: {button}\n<b>pointerEnter</b>: {pointerEnter}\n<b>pointerPress</b>: {pointerPress}\n<b>clickCount</b>: {clickCount}";
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public int displayIndex;
        public bool isValid => module != null && gameObject != null;
        public void Clear() { this = default; worldNormal = Vector3.up; }
        public override string ToString() => isValid ? $"Name: {gameObject}\nmodule: {module}\ndistance: {distance}\nindex: {index}\nsortingOrder: {sortingOrder}" : "";
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
            => data as T ?? throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        // Handlers on an active object; a Behaviour handler must be enabled.
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T t && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(t);
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) { BaseRaycaster r = t.GetComponent<BaseRaycaster>(); if (r != null) root = r; }
                return root;
            }
        }
        public override string ToString() => $"Name: {gameObject}\neventCamera: {eventCamera}\nsortOrderPriority: {sortOrderPriority}\nrenderOrderPriority: {renderOrderPriority}";
    }

    /// <summary>
    /// The input modules are empty in this stub, so pointer events come from ProcessFrame and the
    /// host's PointAt or Click. Unity's StandaloneInputModule reads the mouse itself.
    /// </summary>
    public abstract class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                int index = systems.IndexOf(value);
                if (index > 0) { systems.RemoveAt(index); systems.Insert(0, value); }
                else if (index < 0) Debug.LogError("Failed setting EventSystem.current to unknown EventSystem " + value);
            }
        }

        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => selected;
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting { get; private set; }
        /// <summary>
        /// This is always true in this stub, whereas in Unity it follows whether the application
        /// has focus.
        /// </summary>
        public bool isFocused => true;
        public BaseInputModule currentInputModule
        {
            get { foreach (BaseInputModule m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) return m; return null; }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == this.selected) return;
                pointer = pointer ?? new BaseEventData(this);
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        public bool IsPointerOverGameObject() => Hits(null).Count > 0;
        /// <summary>
        /// This stub ignores the pointer id, so every id answers about the one host pointer. Unity
        /// asks the current input module about the pointer with that id.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        /// <summary>
        /// Unity asks every active raycaster to test the position and then sorts the results. This
        /// stub only copies Hits for the host's pointed object, nearest first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(Hits(eventData));
        }

        protected override void OnEnable() { base.OnEnable(); if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

        public override string ToString() => $"<b>Selected:</b>{currentSelectedGameObject}\n<b>Pointer:</b> {PointerTarget}";

        // ---- host API: the pointer ----
        static GameObject pointerTarget;
        static bool clickQueued;
        static PointerEventData pointerData;

        // What the host points at; null once that object is destroyed.
        public static GameObject PointerTarget
        {
            get { if (pointerTarget == null) pointerTarget = null; return pointerTarget; }
        }

        // Points at a UI object (null: at no UI). Enter/exit events follow on the next frame.
        public static void PointAt(GameObject target) => pointerTarget = target;

        // Points at the object and queues a click (press and release) for the next frame.
        public static void Click(GameObject target) { PointAt(target); clickQueued = true; }

        internal static void ResetState() { pointerTarget = null; clickQueued = false; pointerData = null; systems.Clear(); Canvas.ResetState(); }

        // The graphics under the pointer: the target and its ancestors that carry an enabled raycast-target
        // Graphic whose canvas has an enabled GraphicRaycaster and that no CanvasGroup stops; nearest first.
        internal static List<RaycastResult> Hits(PointerEventData eventData)
        {
            var hits = new List<RaycastResult>();
            GameObject target = PointerTarget;
            if (target == null || !target.activeInHierarchy) return hits;
            Vector2 screen = eventData != null ? eventData.position : (Vector2)Input.mousePosition;
            // The hits come from walking up the pointed object's parents, and the screen position
            // is only recorded in each result. Unity instead hit-tests each Graphic's rectangle at
            // that position and orders the hits by depth.
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                Graphic graphic = null;
                foreach (Graphic g in t.GetComponents<Graphic>()) if (g.isActiveAndEnabled && g.raycastTarget) { graphic = g; break; }
                if (graphic == null) continue;
                Canvas canvas = graphic.canvas;
                if (canvas == null || BlockedByGroup(t)) continue;
                BaseRaycaster raycaster = canvas.GetComponent<BaseRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled) continue;
                hits.Add(new RaycastResult
                {
                    gameObject = t.gameObject, module = raycaster, distance = 0f, index = hits.Count, depth = 0,
                    sortingLayer = canvas.sortingLayerID, sortingOrder = canvas.sortingOrder, screenPosition = screen, worldNormal = Vector3.up,
                    worldPosition = t.position,
                });
            }
            return hits;
        }

        static bool BlockedByGroup(Transform from)
        {
            for (Transform t = from; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.blocksRaycasts) return true;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) return false;
            }
            return false;
        }

        // Called by the engine once a frame, before the Updates: lays out the canvases, then (with an active
        // EventSystem) sends enter/exit for the pointer's move and runs a queued click.
        internal static void ProcessFrame()
        {
            Canvas.ForceUpdateCanvases();
            EventSystem es = current;
            bool click = clickQueued;
            clickQueued = false;
            if (pointerData == null || pointerData.eventSystem != es)
            {
                var data = new PointerEventData(es) { pointerId = -1 };
                if (pointerData != null) { data.pointerEnter = pointerData.pointerEnter; data.hovered.AddRange(pointerData.hovered); }
                pointerData = data;
            }
            PointerEventData pe = pointerData;
            pe.Reset();
            if (es == null)
            {
                HandlePointerExitAndEnter(pe, null);   // the input module going away clears the hover, as in the engine
                return;
            }
            // Only the left button is modelled, and scroll and drag events are never sent, unlike
            // in Unity's input module.
            Vector2 pos = Input.mousePosition;
            pe.delta = pos - pe.position;
            pe.position = pos;
            pe.button = PointerEventData.InputButton.Left;
            List<RaycastResult> hits = Hits(pe);
            pe.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default;
            GameObject over = hits.Count > 0 ? hits[0].gameObject : null;
            HandlePointerExitAndEnter(pe, over);
            if (click) PressAndRelease(es, pe, over);
        }

        static void HandlePointerExitAndEnter(PointerEventData pe, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || pe.pointerEnter == null)
            {
                foreach (GameObject h in pe.hovered.ToArray()) ExecuteEvents.Execute(h, pe, ExecuteEvents.pointerExitHandler);
                pe.hovered.Clear();
                if (newEnterTarget == null) { pe.pointerEnter = null; return; }
            }
            if (pe.pointerEnter == newEnterTarget) return;
            GameObject commonRoot = FindCommonRoot(pe.pointerEnter, newEnterTarget);
            if (pe.pointerEnter != null)
            {
                for (Transform t = pe.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, pe, ExecuteEvents.pointerExitHandler);
                    pe.hovered.Remove(t.gameObject);
                }
            }
            pe.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, pe, ExecuteEvents.pointerEnterHandler);
                pe.hovered.Add(t.gameObject);
            }
        }

        static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        // A press and release on the same object, as the engine's input module handles them.
        static void PressAndRelease(EventSystem es, PointerEventData pe, GameObject over)
        {
            // Press, release and click all arrive in one frame here, with no drag events in
            // between. In Unity the press and the release come on the frames where the button goes
            // down and comes up.
            pe.eligibleForClick = true;
            pe.delta = Vector2.zero;
            pe.dragging = false;
            pe.useDragThreshold = true;
            pe.pressPosition = pe.position;
            pe.pointerPressRaycast = pe.pointerCurrentRaycast;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, pe);
            GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, pe, ExecuteEvents.pointerDownHandler);
            GameObject newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (newPressed == null) newPressed = newClick;
            float time = Time.unscaledTime;
            pe.clickCount = newPressed != null && newPressed == pe.lastPress && time - pe.clickTime < 0.3f ? pe.clickCount + 1 : 1;
            pe.clickTime = time;
            pe.pointerPress = newPressed;
            pe.rawPointerPress = over;
            pe.pointerClick = newClick;

            ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (pe.pointerClick != null && pe.pointerClick == clickHandler && pe.eligibleForClick)
                ExecuteEvents.Execute(pe.pointerClick, pe, ExecuteEvents.pointerClickHandler);
            pe.eligibleForClick = false;
            pe.pointerPress = null;
            pe.rawPointerPress = null;
            pe.pointerClick = null;
        }
    }
}
