// Stand-in for Unity UI's Selectable, Navigation, Button and Toggle (not the engine itself): state holders; a Button's
// onClick listeners run when it is clicked while active and interactable.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public bool IsInteractable() => interactable && enabled && gameObject.activeInHierarchy;

        public virtual void Select()
        {
            if (EventSystem.current)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);
            public void RemoveListener(Action call) => listeners.Remove(call);
            public void RemoveAllListeners() => listeners.Clear();
            public void Invoke() { foreach (Action call in listeners.ToArray()) call(); }
        }

        // Listeners added at run time belong to this button only; a clone starts with none.
        [NonSerialized] ButtonClickedEvent m_OnClick;

        public ButtonClickedEvent onClick => m_OnClick ??= new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }
}
