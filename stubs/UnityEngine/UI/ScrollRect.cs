// Stand-in for UnityEngine.UI: ScrollRect moves its content within the viewport by scroll wheel, drag or normalized position, clamped to the content's bounds.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        /// <summary>
        /// Only ever cleared here; Unity computes it from movement and uses it for inertia after a
        /// drag.
        /// </summary>
        public Vector2 velocity;

        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;

        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;
        private bool m_Dragging;

        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set
            {
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar = value;
                if (m_HorizontalScrollbar != null && isActiveAndEnabled) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null && isActiveAndEnabled) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            velocity = Vector2.zero;
            base.OnDisable();
        }

        // Content and view rectangles, both in the view's local space.
        private void GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax)
        {
            Rect v = viewRect.rect;
            viewMin = new Vector2(v.xMin, v.yMin);
            viewMax = new Vector2(v.xMax, v.yMax);
            contentMin = viewMin;
            contentMax = viewMax;
            if (content == null)
            {
                return;
            }
            Vector3[] corners = new Vector3[4];
            content.GetWorldCorners(corners);
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = viewRect.InverseTransformPoint(corners[i]);
                if (i == 0)
                {
                    contentMin = new Vector2(p.x, p.y);
                    contentMax = contentMin;
                }
                contentMin = new Vector2(Mathf.Min(contentMin.x, p.x), Mathf.Min(contentMin.y, p.y));
                contentMax = new Vector2(Mathf.Max(contentMax.x, p.x), Mathf.Max(contentMax.y, p.y));
            }
        }

        private float GetNormalized(int axis)
        {
            GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax);
            float vMin = axis == 0 ? viewMin.x : viewMin.y, vSize = axis == 0 ? viewMax.x - viewMin.x : viewMax.y - viewMin.y;
            float cMin = axis == 0 ? contentMin.x : contentMin.y, cSize = axis == 0 ? contentMax.x - contentMin.x : contentMax.y - contentMin.y;
            if (cSize <= vSize || Mathf.Approximately(cSize, vSize))
            {
                return vMin > cMin ? 1f : 0f;
            }
            return (vMin - cMin) / (cSize - vSize);
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null)
            {
                return;
            }
            GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax);
            float vMin = axis == 0 ? viewMin.x : viewMin.y, vSize = axis == 0 ? viewMax.x - viewMin.x : viewMax.y - viewMin.y;
            float cMin = axis == 0 ? contentMin.x : contentMin.y, cSize = axis == 0 ? contentMax.x - contentMin.x : contentMax.y - contentMin.y;
            float hidden = cSize - vSize;
            float newMin = vMin - value * hidden;
            float offset = newMin - cMin;
            if (Mathf.Abs(offset) > 0.01f)
            {
                Vector2 p = content.anchoredPosition;
                content.anchoredPosition = axis == 0 ? new Vector2(p.x + offset, p.y) : new Vector2(p.x, p.y + offset);
                velocity = Vector2.zero;
                PositionChanged();
            }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(value, 1); }
        }

        private void SetHorizontalNormalizedPosition(float value) { SetNormalized(value, 0); }
        private void SetVerticalNormalizedPosition(float value) { SetNormalized(value, 1); }

        // Moves the content to a position, kept inside the view unless unrestricted, and reports the change.
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (content == null)
            {
                return;
            }
            Vector2 current = content.anchoredPosition;
            if (!horizontal) position = new Vector2(current.x, position.y);
            if (!vertical) position = new Vector2(position.x, current.y);
            if (position == current)
            {
                return;
            }
            content.anchoredPosition = position;
            // Elastic acts like Clamped here, so content never overshoots its bounds while dragged
            // or scrolled; Unity lets elastic content overshoot and eases it back each frame.
            if (movementType != MovementType.Unrestricted)
            {
                Vector2 offset = CalculateOffset();
                content.anchoredPosition = content.anchoredPosition + offset;
            }
            PositionChanged();
        }

        // How far the content must move so it covers the view (or sits at its top-left when smaller).
        private Vector2 CalculateOffset()
        {
            GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax);
            float ox = 0f, oy = 0f;
            if (horizontal)
            {
                if (contentMax.x - contentMin.x <= viewMax.x - viewMin.x) ox = viewMin.x - contentMin.x;
                else if (contentMin.x > viewMin.x) ox = viewMin.x - contentMin.x;
                else if (contentMax.x < viewMax.x) ox = viewMax.x - contentMax.x;
            }
            if (vertical)
            {
                if (contentMax.y - contentMin.y <= viewMax.y - viewMin.y) oy = viewMax.y - contentMax.y;
                else if (contentMin.y > viewMin.y) oy = viewMin.y - contentMin.y;
                else if (contentMax.y < viewMax.y) oy = viewMax.y - contentMax.y;
            }
            return new Vector2(ox, oy);
        }

        /// <summary>
        /// Scrollbars and onValueChanged update right after each move, so setting
        /// normalizedPosition can fire the event twice, once per axis; Unity does this once per
        /// frame in LateUpdate.
        /// </summary>
        private void PositionChanged()
        {
            GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax);
            Vector2 n = normalizedPosition;
            if (m_HorizontalScrollbar != null)
            {
                float cw = contentMax.x - contentMin.x;
                m_HorizontalScrollbar.size = cw > 0 ? Mathf.Clamp01((viewMax.x - viewMin.x) / cw) : 1f;
                m_HorizontalScrollbar.SetValueWithoutNotify(n.x);
            }
            if (m_VerticalScrollbar != null)
            {
                float ch = contentMax.y - contentMin.y;
                m_VerticalScrollbar.size = ch > 0 ? Mathf.Clamp01((viewMax.y - viewMin.y) / ch) : 1f;
                m_VerticalScrollbar.SetValueWithoutNotify(n.y);
            }
            onValueChanged.Invoke(n);
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null)
            {
                return;
            }
            Vector2 delta = data.scrollDelta;
            float dx = delta.x, dy = -delta.y;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(dx) > Mathf.Abs(dy)) dy = dx;
                dx = 0f;
            }
            if (horizontal && !vertical)
            {
                if (Mathf.Abs(dy) > Mathf.Abs(dx)) dx = dy;
                dy = 0f;
            }
            Vector2 position = content.anchoredPosition;
            SetContentAnchoredPosition(new Vector2(position.x + dx * scrollSensitivity, position.y + dy * scrollSensitivity));
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor))
            {
                return;
            }
            SetContentAnchoredPosition(m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            // Cleared for any button here; Unity ignores the end of a drag by a button other than
            // the left.
            m_Dragging = false;
        }
    }
}
