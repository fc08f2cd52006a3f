/*
 * Fills a tooltip with a title, optional hotkey text, a description and an image, hiding each part
 * that is empty, then places it at the mouse inside containterTransform. The horizontal pivot
 * switches to pivotRight when the tooltip would pass the container's right edge. The vertical
 * pivot flips when the tooltip would fall below the bottom, so the tooltip opens toward the side
 * with room.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TooltipTemplate : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI titleText;

    [SerializeField]
    TextMeshProUGUI descriptionText;

    [SerializeField]
    Image image;

    [SerializeField]
    float pivotLeft;

    [SerializeField]
    float pivotRight;

    [SerializeField]
    float spacingTop;
    [SerializeField]
    float spacingBottom;

    public RectTransform containterTransform;

    RectTransform rectTransform;

    public void Configure(TooltipSerializedData data)
    {
        if (rectTransform == null)
        {
            rectTransform = transform as RectTransform;
        }

        string fullTitleText = data.titleText;

        // Modifier names are joined in list order, each followed by " + ". Title "Copy", modKeys
        // [CommandCntrl] and hotKey "C" give "Copy (cmnd + C)".
        if (data.hotKey != string.Empty)
        {
            fullTitleText += " (";

            for (int i = 0; i < data.modKeys.Count; i++)
            {
                switch (data.modKeys[i])
                {
                    case (TooltipSerializedData.ModKey.CommandCntrl):
                        fullTitleText += "cmnd";
                        break;
                    case (TooltipSerializedData.ModKey.Alt):
                        fullTitleText += "option";
                        break;
                    case (TooltipSerializedData.ModKey.Shift):
                        fullTitleText += "shift";
                        break;
                }

                fullTitleText += " + ";
            }

            fullTitleText += data.hotKey + ")";
        }

        if (fullTitleText != string.Empty)
        {
            titleText.text = fullTitleText;
            titleText.gameObject.SetActive(true);
        }
        else
        {
            titleText.gameObject.SetActive(false);
        }

        if (data.descriptionText != string.Empty)
        {
            descriptionText.text = data.descriptionText;
            descriptionText.gameObject.SetActive(true);
        }
        else
        {
            descriptionText.gameObject.SetActive(false);
        }

        if (data.sprite != null)
        {
            image.sprite = data.sprite;
            image.gameObject.SetActive(true);
        }
        else
        {
            image.gameObject.SetActive(false);
        }

        // The layout is rebuilt first so that the sizeDelta read below reflects the new text and
        // image.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

        Vector2 canvasSize = containterTransform.rect.size;
        Vector2 selfSize = rectTransform.sizeDelta;

        Vector2 mousePos = Vector2.zero;
        // The mouse position is converted into the container's local space with a null camera, as
        // for a screen-space overlay canvas. The edge checks below treat that space as running
        // from 0 to the container size.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(containterTransform, Input.mousePosition, null, out mousePos);

        if (mousePos.x + selfSize.x > canvasSize.x)
        {
            rectTransform.pivot = new Vector2(pivotRight, rectTransform.pivot.y);
        }
        else
        {
            rectTransform.pivot = new Vector2(pivotLeft, rectTransform.pivot.y);
        }

        // If the tooltip would drop below 0 when hung under the mouse, pivot y 0 makes it grow
        // upward from spacingBottom above the mouse. Otherwise pivot y 1 hangs it spacingTop below
        // the mouse.
        if (mousePos.y - selfSize.y - spacingTop < 0)
        {
            rectTransform.pivot = new Vector2(rectTransform.pivot.x, 0);
            mousePos.y += spacingBottom;
        }
        else
        {
            rectTransform.pivot = new Vector2(rectTransform.pivot.x, 1);
            mousePos.y -= spacingTop;
        }

        rectTransform.anchoredPosition = mousePos;
    }
}
