/*
 * Holds an effector part's live-on-launch flag for undo and redo. The constructor reads the
 * current flag, the caller sets the new one, and Apply and Revert write it back. The part's
 * present live state is left unchanged, and the record falls back to the inherited Configure
 * domain.
 */
using UnityEngine;

public class EffectorLiveOnLaunchCommandState : MotorCommandState
{
    public bool oldLiveOnLaunch;
    public bool newLiveOnLaunch;

    EffectorPart effectorPart;

    public override void Apply() {
        effectorPart.liveOnLaunch = newLiveOnLaunch;
    }

	public override bool IsEquivilent()
	{
        return (this.oldLiveOnLaunch == this.newLiveOnLaunch);
    }

    public override void Revert()
    {
        effectorPart.liveOnLaunch = oldLiveOnLaunch;
    }

    public EffectorLiveOnLaunchCommandState(EffectorPart effectorPart)
    {
        this.effectorPart = effectorPart;
        this.oldLiveOnLaunch = effectorPart.liveOnLaunch;
    }

	public override string GetName()
	{
        return "Effector Live on Launch";
    }
}
