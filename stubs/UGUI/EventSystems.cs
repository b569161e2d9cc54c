// Plain stand-in for Unity UGUI (UnityEngine.EventSystems): selection, event data, handler interfaces and dispatch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        [ModuleInitializer]
        internal static void Hook() => EngineHost.ResetAll += () => current = null;

        /// <summary>
        /// The last system enabled becomes current, and disabling it leaves none. UGUI instead
        /// keeps every enabled system in a list and falls back to another.
        /// </summary>
        void OnEnable() => current = this;

        void OnDisable()
        {
            if (ReferenceEquals(current, this))
                current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelected(selected, new BaseEventData(this));

        internal void SetSelected(GameObject selected, BaseEventData data)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == currentSelectedGameObject)
                return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(currentSelectedGameObject, data, ExecuteEvents.deselectHandler);
                currentSelectedGameObject = selected;
                ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
            }
            finally
            {
                alreadySelecting = false;
            }
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system is ignored, while UGUI's event data keeps it and offers the selected
        /// object and the current input module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir;

        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, d) => h.OnMove((AxisEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            // A handler that throws stops the loop, and the exception reaches the caller; UGUI's
            // Execute catches and logs it for each handler and goes on.
            foreach (var h in handlers)
                functor(h, eventData);
            return handlers.Count > 0;
        }

        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            if (go && go.activeInHierarchy)
                foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(true))
                    if (c.gameObject == go && c.isActiveAndEnabled && c is T h)
                        list.Add(h);
            return list;
        }

        internal static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (var t = go ? go.transform : null; t; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            return null;
        }
    }

    public enum EventTriggerType { PointerEnter, Select }

    public class EventTrigger : MonoBehaviour, ISelectHandler, IPointerEnterHandler
    {
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        [field: SerializeField] public List<Entry> triggers { get; set; } = new List<Entry>();

        void Run(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id)
                    e.callback.Invoke(data);
        }

        public void OnSelect(BaseEventData eventData) => Run(EventTriggerType.Select, eventData);
        public void OnPointerEnter(PointerEventData eventData) => Run(EventTriggerType.PointerEnter, eventData);
    }

    public static class UIHost
    {
        /// <summary>
        /// No raycast is sent: the click goes straight to the object unless it or a parent has an
        /// enabled CanvasGroup with blocksRaycasts off. Enter then reaches every ancestor, a
        /// selection the object doesn't own is cleared, and pointer down and click follow.
        /// </summary>
        public static bool Click(GameObject go)
        {
            if (!go || !go.activeInHierarchy)
                return false;
            for (var t = go.transform; t; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g && g.enabled && !g.blocksRaycasts)
                    return false;
            }
            var es = EventSystem.current;
            var data = new PointerEventData(es);
            for (var t = go.transform; t; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            if (es && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject)
                es.SetSelected(null, data);
            ExecuteEvents.Execute(ExecuteEvents.GetEventHandler<IPointerDownHandler>(go), data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(ExecuteEvents.GetEventHandler<IPointerClickHandler>(go), data, ExecuteEvents.pointerClickHandler);
            return true;
        }

        public static void Select(GameObject go)
        {
            if (EventSystem.current)
                EventSystem.current.SetSelectedGameObject(go);
        }

        public static void Navigate(MoveDirection direction)
        {
            var es = EventSystem.current;
            if (es)
                ExecuteEvents.Execute(es.currentSelectedGameObject, new AxisEventData(es) { moveDir = direction }, ExecuteEvents.moveHandler);
        }

        public static void Submit()
        {
            var es = EventSystem.current;
            if (es)
                ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.submitHandler);
        }
    }
}
