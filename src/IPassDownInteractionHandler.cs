using UnityEngine.EventSystems;

/// <summary>
/// A layer of the timeline that takes pointer input its owner did not use, so a click or drag on
/// empty space reaches whatever lies below.
/// </summary>
public interface IPassDownInteractionHandler
{
    void HandleInteraction(EventTriggerType triggerType, PointerEventData eventData);
}
