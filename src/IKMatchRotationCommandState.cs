/*
 * Records an IK chain's match-rotation flag before and after a change. Apply and Revert both set
 * the flag through one helper that also sends a UI event with the value being set, and the step
 * counts as equivalent when the old and new values are equal.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for whether an IK chain's tip matches the target's rotation.
/// </summary>
public class IKMatchRotationCommandState : PartCommandState
{
    public IKChain chain;
    public bool oldMatchRotation;
    public bool newMatchRotation;

    public IKMatchRotationCommandState(IKChain chain, bool oldMatchRotation, bool newMatchRotation)
    {
        target = chain;
        this.chain = chain;
        this.oldMatchRotation = oldMatchRotation;
        this.newMatchRotation = newMatchRotation;
    }

    public override void Apply()
    {
        Set(newMatchRotation);
    }

    public override void Revert()
    {
        Set(oldMatchRotation);
    }

    private void Set(bool matchRotation)
    {
        chain.matchTargetRotation = matchRotation;
        // Sent on revert as well as apply, so listeners also see the undo.
        EventsManager.Instance.SendEvent(new UIEvent_IKMatchRotationChanged(chain, matchRotation));
    }

    public override bool IsEquivilent()
    {
        return oldMatchRotation == newMatchRotation;
    }

    public override string GetName()
    {
        return "IK Match Rotation";
    }
}
