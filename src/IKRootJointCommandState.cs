/// <summary>
/// Undo step for the root joint of an IK chain; either joint may be null.
/// </summary>
public class IKRootJointCommandState : PartCommandState
{
    public IKChain chain;
    public ArticulationJoint oldRoot;
    public ArticulationJoint newRoot;

    public IKRootJointCommandState(IKChain chain, ArticulationJoint oldRoot, ArticulationJoint newRoot)
    {
        target = chain;
        this.chain = chain;
        this.oldRoot = oldRoot;
        this.newRoot = newRoot;
    }

    public override void Apply()
    {
        chain.rootJoint = newRoot;
    }

    public override void Revert()
    {
        chain.rootJoint = oldRoot;
    }

    public override bool IsEquivilent()
    {
        return oldRoot == newRoot;
    }

    public override string GetName()
    {
        return "IK Root Joint";
    }
}
