// Stand-in for UnityEngine.UI: Slider keeps value within min/max, calls onValueChanged, and follows pointer drags.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Clamps a value to its range, moves the fill and handle anchors and follows left-button
    /// presses and drags; there is no wholeNumbers rounding, unlike Unity's Slider.
    /// </summary>
    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;

        public Direction direction = Direction.LeftToRight;
        public RectTransform fillRect;
        public RectTransform handleRect;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>
        /// Unlike Unity, which also redraws here, Set returns early when the clamped value is
        /// unchanged, so the fill and handle keep their old anchors after a range change.
        /// </summary>
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private float ClampValue(float input)
        {
            return m_MinValue <= m_MaxValue ? Mathf.Clamp(input, m_MinValue, m_MaxValue) : Mathf.Clamp(input, m_MaxValue, m_MinValue);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }

        private bool Reversed { get { return direction == Direction.RightToLeft || direction == Direction.TopToBottom; } }
        private bool Vertical { get { return direction == Direction.BottomToTop || direction == Direction.TopToBottom; } }

        // Fill and handle are anchored to the part of their parent the value covers.
        private void UpdateVisuals()
        {
            float n = Reversed ? 1f - normalizedValue : normalizedValue;
            if (fillRect != null)
            {
                Vector2 min = fillRect.anchorMin, max = fillRect.anchorMax;
                if (Vertical) { min = new Vector2(min.x, Reversed ? n : 0f); max = new Vector2(max.x, Reversed ? 1f : n); }
                else { min = new Vector2(Reversed ? n : 0f, min.y); max = new Vector2(Reversed ? 1f : n, max.y); }
                fillRect.anchorMin = min;
                fillRect.anchorMax = max;
            }
            if (handleRect != null)
            {
                Vector2 min = handleRect.anchorMin, max = handleRect.anchorMax;
                if (Vertical) { min = new Vector2(min.x, n); max = new Vector2(max.x, n); }
                else { min = new Vector2(n, min.y); max = new Vector2(n, max.y); }
                handleRect.anchorMin = min;
                handleRect.anchorMax = max;
            }
        }

        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            RectTransform area = handleRect != null && handleRect.parent is RectTransform p ? p : rectTransformOfSelf;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, cam, out Vector2 local))
            {
                return;
            }
            Rect r = area.rect;
            float n = Vertical ? (r.height > 0 ? (local.y - r.yMin) / r.height : 0f) : (r.width > 0 ? (local.x - r.xMin) / r.width : 0f);
            n = Mathf.Clamp01(n);
            normalizedValue = Reversed ? 1f - n : n;
        }

        private RectTransform rectTransformOfSelf { get { return transform as RectTransform; } }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            base.OnPointerDown(eventData);
            // The value always jumps to the pointer, unlike Unity, which keeps a grab offset when
            // the press lands on the handle.
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            UpdateDrag(eventData, eventData.pressEventCamera);
        }
    }
}
