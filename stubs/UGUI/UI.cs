// Plain stand-in for Unity UGUI (UnityEngine.UI): graphics keep colour and sprite; selectables navigate and answer submit and clicks.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    [System.Serializable]
    public struct Navigation
    {
        [System.Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : MonoBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        public Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, true, 1);
        public Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, true, -1);
        public Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, false, -1);
        public Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, false, 1);

        Selectable Find(Selectable explicitTarget, bool vertical, float sign)
        {
            var mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit)
                return explicitTarget;
            if ((mode & (vertical ? Navigation.Mode.Vertical : Navigation.Mode.Horizontal)) == 0)
                return null;
            Selectable best = null;
            float bestScore = 0;
            var from = transform.position;
            // Each candidate scores its distance along the move axis over its squared distance,
            // measured between transform positions, where UGUI starts from this object's rect
            // edge. Moving up, one at (0,2) scores 2/4 = 0.5, as does one at (1,1), and the first
            // found keeps a tie.
            foreach (var s in FindObjectsByType<Selectable>(FindObjectsSortMode.InstanceID))
            {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None)
                    continue;
                var d = s.transform.position - from;
                float along = (vertical ? d.y : d.x) * sign;
                if (along <= 0)
                    continue;
                float score = along / d.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        public bool IsInteractable()
        {
            if (!interactable)
                return false;
            for (var t = transform; t; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g && g.enabled && !g.interactable)
                    return false;
            }
            return true;
        }

        protected bool Usable => isActiveAndEnabled && IsInteractable();

        public virtual void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir switch
            {
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                _ => null
            };
            if (next && next.isActiveAndEnabled && EventSystem.current)
                EventSystem.current.SetSelected(next.gameObject, eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current)
                EventSystem.current.SetSelected(gameObject, eventData);
        }

        // A selectable is its own select handler, so a click on it deselects whatever else was selected.
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, ISubmitHandler, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        void Press()
        {
            if (Usable)
                onClick.Invoke();
        }

        public void OnSubmit(BaseEventData eventData) => Press();
        public void OnPointerClick(PointerEventData eventData) => Press();
    }

    /// <summary>
    /// There is no ToggleGroup, so a click or submit always flips the value.
    /// </summary>
    public class Toggle : Selectable, ISubmitHandler, IPointerClickHandler
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        void Flip()
        {
            if (Usable)
                isOn = !isOn;
        }

        public void OnSubmit(BaseEventData eventData) => Flip();
        public void OnPointerClick(PointerEventData eventData) => Flip();
    }

    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1;
        [SerializeField] private float m_Value;

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public override void OnMove(AxisEventData eventData)
        {
            // Always acts as a horizontal slider and steps a tenth of the range, with no
            // wholeNumbers step of 1 as UGUI has. From 0.95 in 0 to 1, Right gives 1.05, which is
            // clamped to 1.
            if (IsInteractable() && eventData.moveDir is MoveDirection.Left or MoveDirection.Right)
                value += (maxValue - minValue) * (eventData.moveDir == MoveDirection.Left ? -0.1f : 0.1f);
            else
                base.OnMove(eventData);
        }
    }
}
