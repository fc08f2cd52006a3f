// Stand-in for UnityEngine.UI layout: the layout components hold their settings; LayoutRebuilder places a vertical group's children top to bottom, where the program reads them, and sizes a horizontal group that fits its content, the one size the program reads of it (its children are not placed, as nothing is drawn).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
    }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode = AspectMode.None;

        // Sizes the rect from the ratio for the modes where one side follows the other.
        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                m_AspectRatio = value;
                RectTransform rt = transform as RectTransform;
                if (rt == null || value <= 0f)
                {
                    return;
                }
                Rect r = rt.rect;
                if (aspectMode == AspectMode.WidthControlsHeight)
                {
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.width / value);
                }
                else if (aspectMode == AspectMode.HeightControlsWidth)
                {
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.height * value);
                }
            }
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit = FitMode.Unconstrained;
    }

    public static class LayoutRebuilder
    {
        // A vertical group's laid out children are placed from its top, below its padding, each
        // its height below the one before. A horizontal group whose fitter takes its preferred
        // width is as wide as its padding and its laid out children's preferred widths; children
        // destroyed this frame are gone by the layout pass.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            VerticalLayoutGroup column = layoutRoot.GetComponent<VerticalLayoutGroup>();
            if (column != null)
            {
                float y = column.padding.top;
                foreach (RectTransform child in LaidOut(layoutRoot))
                {
                    child.anchorMin = new Vector2(child.anchorMin.x, 1f);
                    child.anchorMax = new Vector2(child.anchorMax.x, 1f);
                    child.anchoredPosition = new Vector2(child.anchoredPosition.x, -y - child.rect.height * (1f - child.pivot.y));
                    y += child.rect.height;
                }
            }
            HorizontalLayoutGroup group = layoutRoot.GetComponent<HorizontalLayoutGroup>();
            ContentSizeFitter fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (group == null || fitter == null || fitter.horizontalFit != ContentSizeFitter.FitMode.PreferredSize)
            {
                return;
            }
            float width = group.padding.left + group.padding.right;
            foreach (RectTransform child in LaidOut(layoutRoot))
            {
                LayoutElement element = child.GetComponent<LayoutElement>();
                width += element != null ? Mathf.Max(element.minWidth, element.preferredWidth, 0f) : 0f;
            }
            layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        // The children a layout pass lays out: active, not destroyed this frame, not ignoring layout.
        private static IEnumerable<RectTransform> LaidOut(RectTransform layoutRoot)
        {
            for (int i = 0; i < layoutRoot.childCount; i++)
            {
                RectTransform child = (RectTransform)layoutRoot.GetChild(i);
                LayoutElement element = child.GetComponent<LayoutElement>();
                if (child.gameObject.activeSelf && !EngineLoop.IsQueuedForDestroy(child.gameObject) && (element == null || !element.ignoreLayout))
                {
                    yield return child;
                }
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
