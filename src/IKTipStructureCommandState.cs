using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for the tip structure of an IK chain; either structure may be null.
/// </summary>
public class IKTipStructureCommandState : PartCommandState
{
    public IKChain chain;
    public Structure oldTip;
    public Structure newTip;

    public IKTipStructureCommandState(IKChain chain, Structure oldTip, Structure newTip)
    {
        target = chain;
        this.chain = chain;
        this.oldTip = oldTip;
        this.newTip = newTip;
    }

    public override void Apply()
    {
        chain.TipPoint = newTip;
    }

    public override void Revert()
    {
        chain.TipPoint = oldTip;
    }

    public override bool IsEquivilent()
    {
        return oldTip == newTip;
    }

    public override string GetName()
    {
        return "IK Tip Structure";
    }
}
