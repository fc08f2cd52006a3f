using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A drag handle on a panel's edge: dragging it changes the panel's width between minSize and
/// maxSize.
/// </summary>
public class UIPanelResizer : MonoBehaviour, IDragHandler
{
    /// <summary>
    /// The panel to resize; the handle's parent when not set.
    /// </summary>
    public RectTransform panel;
    public float minSize = 200f;
    public float maxSize = 800f;
    /// <summary>
    /// -1 for a handle on the left edge, where dragging left widens the panel.
    /// </summary>
    public float direction = 1f;

    private RectTransform Panel
    {
        get { return panel != null ? panel : transform.parent as RectTransform; }
    }

    public void OnDrag(PointerEventData eventData)
    {
        Resize(eventData.delta.x * direction);
    }

    public void Resize(float widthChange)
    {
        RectTransform target = Panel;
        if (target == null)
        {
            return;
        }
        float width = Mathf.Clamp(target.sizeDelta.x + widthChange, minSize, maxSize);
        target.sizeDelta = new Vector2(width, target.sizeDelta.y);
    }
}
