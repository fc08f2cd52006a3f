// Stand-in for UnityEngine.UI: Scrollbar keeps a 0..1 value and a handle size, calling onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps a clamped 0 to 1 value and handle size and turns left-button drags into a value;
    /// unlike Unity's Scrollbar, it moves no handleRect and has no numberOfSteps.
    /// </summary>
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;

        public Direction direction = Direction.LeftToRight;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float previous = value;
            m_Value = Mathf.Clamp01(input);
            if (previous == value)
            {
                return;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            RectTransform area = transform as RectTransform;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out Vector2 local))
            {
                return;
            }
            Rect r = area.rect;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            float span = (vertical ? r.height : r.width) * (1f - m_Size);
            float n = span > 0f ? ((vertical ? local.y - r.yMin : local.x - r.xMin) - (vertical ? r.height : r.width) * m_Size * 0.5f) / span : 0f;
            n = Mathf.Clamp01(n);
            value = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1f - n : n;
        }
    }
}
