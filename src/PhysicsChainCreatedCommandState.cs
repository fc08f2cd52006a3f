/// <summary>
/// Undo step for a new physics chain. Made after the chain was made; undo unlinks it from its
/// structure and joints and redo links the same chain again.
/// </summary>
public class PhysicsChainCreatedCommandState : PartCommandState
{
    public PhysicsChain chain;

    public PhysicsChainCreatedCommandState(PhysicsChain chain)
    {
        this.chain = chain;
        target = chain.root.rootStructure;
    }

    public override void Apply()
    {
        SimulationManager.Instance.RestoreChain(chain);
    }

    public override void Revert()
    {
        SimulationManager.Instance.DeleteChain(chain);
    }

    public override bool IsEquivilent()
    {
        return chain == null;
    }

    public override string GetName()
    {
        return "Physics Chain Created";
    }
}
