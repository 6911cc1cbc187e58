// Stand-in for Unity's EventSystem, BaseEventData, PointerEventData and RaycastResult (not the engine itself): the
// current selection and the pointer data the scripts read; input is not routed through it.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable() { if (!current) current = this; }
        void OnDisable() { if (current == this) current = null; }
    }

    public class BaseEventData
    {
        readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        public GameObject selectedObject => eventSystem ? eventSystem.currentSelectedGameObject : null;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position;
        public Vector2 delta;
        public Vector2 scrollDelta;
        public GameObject pointerEnter;
        public int clickCount;
        public float clickTime;
        public bool dragging;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
