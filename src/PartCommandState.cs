/*
 * Abstract base class for part-level command records. It holds the target part and provides
 * defaults: Apply and Revert do nothing, the record is never equivalent, the domain is Configure,
 * and it affects save state.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public abstract class PartCommandState : ICommandState
{
    public Part target;

    public virtual void Apply()
	{
    }

	public virtual void Revert()
	{
    }

	/// <summary>
	/// Any subclass without an override always reports a change.
	/// </summary>
	public virtual bool IsEquivilent()
	{
        return false;
    }

	public virtual CommandStateDomain GetDomain()
	{
		return CommandStateDomain.Configure;
    }

	public virtual string GetName()
	{
        return "Override name for Part Command State";
    }

	public virtual bool EffectsSaveState()
	{
        return true;
    }
}
