// Stand-in for UnityEngine.RectTransform: the rectangle of a UI element, laid out from anchors, pivot and size within its parent's rect.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        private Rect ParentRect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                // With no RectTransform parent the parent rect is empty, so anchors add nothing
                // and the size comes from sizeDelta alone; Unity drives a root canvas's rect from
                // the screen.
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        // Where in the parent's space anchoredPosition is measured from: the anchors blended by the pivot.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                // localPosition is what is stored here and anchoredPosition is derived from it, so
                // when the parent's rect changes the child stays put and its anchoredPosition
                // shifts, while in Unity the element keeps its anchoredPosition and follows its
                // anchors.
                Vector3 local = localPosition;
                Vector2 reference = AnchorReference;
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Vector2 p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; DimensionsChanged(); }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Vector2 p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; DimensionsChanged(); }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Vector2 p = anchoredPosition; m_Pivot = value; anchoredPosition = p; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set
            {
                if (m_SizeDelta == value)
                {
                    return;
                }
                m_SizeDelta = value;
                DimensionsChanged();
            }
        }

        public Vector2 offsetMin
        {
            get { Vector2 p = anchoredPosition; return new Vector2(p.x - m_SizeDelta.x * m_Pivot.x, p.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 old = offsetMin;
                float dx = value.x - old.x, dy = value.y - old.y;
                Vector2 p = anchoredPosition;
                sizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
                anchoredPosition = new Vector2(p.x + dx * (1f - m_Pivot.x), p.y + dy * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { Vector2 p = anchoredPosition; return new Vector2(p.x + m_SizeDelta.x * (1f - m_Pivot.x), p.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                Vector2 old = offsetMax;
                float dx = value.x - old.x, dy = value.y - old.y;
                Vector2 p = anchoredPosition;
                sizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
                anchoredPosition = new Vector2(p.x + dx * m_Pivot.x, p.y + dy * m_Pivot.y);
            }
        }

        // The rect in local space: its size from the parent's size between the anchors plus sizeDelta, placed by the pivot.
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            if (axis == Axis.Horizontal)
            {
                sizeDelta = new Vector2(size - pr.width * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y);
            }
            else
            {
                sizeDelta = new Vector2(m_SizeDelta.x, size - pr.height * (m_AnchorMax.y - m_AnchorMin.y));
            }
        }

        // Tells this element's UI components, and children stretched with it, that the rect changed size.
        private void DimensionsChanged()
        {
            if (gameObject == null)
            {
                return;
            }
            foreach (UIBehaviour behaviour in GetComponents<UIBehaviour>())
            {
                behaviour.NotifyRectTransformDimensionsChange();
            }
            for (int i = 0; i < childCount; i++)
            {
                RectTransform child = GetChild(i) as RectTransform;
                if (child != null && child.m_AnchorMin != child.m_AnchorMax)
                {
                    child.DimensionsChanged();
                }
            }
        }
    }
}
