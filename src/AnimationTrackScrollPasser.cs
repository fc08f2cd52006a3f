using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#nullable enable

/// <summary>
/// Allows mouse scroll over the cells on the lefg side to refer the scroll input to the spropper object
/// (as of now, this actually resides within a mask)
/// </summary>
public class AnimationTrackScrollPasser : MonoBehaviour, IScrollHandler, IEventResponder
{
    /// <summary>
    /// The scroll rect object for the indopee view
    /// </summary>
    public ScrollRect indopeScrollRect = null!;

    /// <summary>
    /// The scroll rect object for the graph view
    /// </summary>
    public ScrollRect ingraphScrollRect = null!;

    /// <summary>
    /// The scroll rect object for the simulate view
    /// </summary>
    public ScrollRect insimulateScrollRect = null!;

    /// <summary>
    /// The scroll rect active during mouse scroll
    /// </summary>
    ScrollRect targetScrollRect = null!;

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Picks the scroll target for the current view, then follows view-change events. Scrolling
    /// before Configure has been called has no target.
    /// </summary>
    public void Configure(ActiveAnimationView activeAnimationView)
    {
        if (activeAnimationView == ActiveAnimationView.Dope)
            targetScrollRect = indopeScrollRect;
        else if(activeAnimationView == ActiveAnimationView.Graph)
            targetScrollRect = ingraphScrollRect;
        else
            targetScrollRect = insimulateScrollRect;

        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredGraph)
            targetScrollRect = ingraphScrollRect;
        else if (baseEvent is UIEvent_AnimationViewEnteredDope)
            targetScrollRect = indopeScrollRect;
        else if (baseEvent is UIEvent_AnimationViewEnteredSimulate)
            targetScrollRect = insimulateScrollRect;
    }

    /// <summary>
    /// Handle scroll up and down
    /// </summary>
    /// <param name="eventData"></param>
    public void OnScroll(PointerEventData eventData)
    {
        // Sends scrolling over the left-side cells to the scroll area of the view that is active.
        targetScrollRect.OnScroll(eventData);
    }
}
