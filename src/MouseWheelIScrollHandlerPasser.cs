/*
 * Forwards scroll events to the first IScrollHandler component on a target object, looking it up
 * on the first scroll and caching the result.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseWheelIScrollHandlerPasser : MonoBehaviour, IScrollHandler //implements IScrollHandler but does not pass on to ScrollRect for scroll
{
    [SerializeField]
    private GameObject scrollHandlerTarget;

    IScrollHandler handler;

    /// <summary>
    /// Stops a failed lookup from repeating on every scroll; SetTarget clears it and the handler so
    /// the next scroll searches the new target.
    /// </summary>
    private bool didSearch = false;

    public void SetTarget(GameObject target)
    {
        scrollHandlerTarget = target;
        didSearch = false;
        handler = null;
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (handler == null && !didSearch)
        {
            didSearch = true;
            handler = scrollHandlerTarget.GetComponent(typeof(IScrollHandler)) as IScrollHandler;
        }

        if (handler != null)
        {
            handler.OnScroll(eventData);
        }
    }
}
