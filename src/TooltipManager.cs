/*
 * Scene-wide tooltip display: a lazily found instance configures one shared template with the
 * given data and hides it as soon as the mouse leaves the position it had when shown.
 */
using UnityEngine;

public class TooltipManager : MonoBehaviour
{
    private bool isShown;

    static TooltipManager _instance;

    /// <summary>
    /// Looks up the scene object on first use and caches it; it returns null if no TooltipManager
    /// exists in the scene.
    /// </summary>
    public static TooltipManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TooltipManager>();
            }
            return _instance;
        }
    }

    public TooltipTemplate template;

    Vector3 mousePosAtShow = Vector3.zero;

    public void Awake()
    {
        template.gameObject.SetActive(false);
    }

    public void ShowTooltip(TooltipSerializedData data)
    {
        template.gameObject.SetActive(true);
        template.Configure(data);
        // Records the show position that Update compares against.
        mousePosAtShow = Input.mousePosition;
        isShown = true;
    }
    public void HideTooltip()
    {
        template.gameObject.SetActive(false);
        isShown = false;
    }

    private void Update()
    {
        if(isShown)
        {
            // Any movement, even by one pixel, hides the tooltip.
            if(Input.mousePosition != mousePosAtShow)
            {
                HideTooltip();
            }
        }
    }
}
