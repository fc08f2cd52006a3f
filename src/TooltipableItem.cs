/*
 * Shows a tooltip once the pointer rests still over the object. Pointer enter only sets a flag.
 * Update starts a 0.35 second coroutine when two consecutive frames see the same mouse position,
 * and cancels it and hides the tooltip if the mouse then moves. Pointer exit or disabling stops
 * everything and resets the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipableItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public const float TOOLTIP_TIME = 0.35f;

    public TooltipSerializedData tooltipData;

    private Coroutine hoverCoroutine;

    private bool mouseIn;
    private bool timerStarted;

    /// <summary>
    /// Sentinel whose z of -100 cannot equal Input.mousePosition, so the first frame after entry
    /// never counts as still; Stop restores it.
    /// </summary>
    private Vector3 lastMousePos = new Vector3(-100, -100, -100);

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseIn = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Stop();
    }

    private void OnDisable()
    {
        Stop();
    }

    void Stop()
    {
        if(hoverCoroutine != null)
        {
            StopCoroutine(hoverCoroutine);
        }
        mouseIn = false;
        timerStarted = false;
        lastMousePos = new Vector3(-100, -100, -100);
        TooltipManager.Instance.HideTooltip();
    }

    private IEnumerator StartHoverTimer()
    {
        yield return new WaitForSeconds(TOOLTIP_TIME);
        // Data falls back to a component on the same object and is cached in the field; without
        // one, nothing is shown.
        if(tooltipData == null)
        {
            tooltipData = GetComponent<TooltipSerializedData>();
        }
        if(tooltipData != null)
        {
            TooltipManager.Instance.ShowTooltip(tooltipData);
        }
    }

    private void Update()
    {
        if (mouseIn)
        {
            Vector3 newMousePos = Input.mousePosition;
            // Example: on the first frame after entry at (10,10) the position differs from the
            // sentinel and is only stored; a second frame at (10,10) starts the timer; a third at
            // (11,10) cancels it.
            if (!timerStarted && lastMousePos == newMousePos)
            {
                hoverCoroutine = StartCoroutine(StartHoverTimer());
                timerStarted = true;
            }
            else if (timerStarted && newMousePos != lastMousePos)
            {
                StopCoroutine(hoverCoroutine);
                timerStarted = false;
                TooltipManager.Instance.HideTooltip();
            }
            lastMousePos = newMousePos;
        }
    }
}
