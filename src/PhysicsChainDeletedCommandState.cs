/// <summary>
/// Undo step for a deleted physics chain. Deletion only unlinks the chain, so undo links the same
/// chain back.
/// </summary>
public class PhysicsChainDeletedCommandState : PartCommandState
{
    public PhysicsChain chain;

    public PhysicsChainDeletedCommandState(PhysicsChain chain)
    {
        this.chain = chain;
        target = chain.root.rootStructure;
    }

    public override void Apply()
    {
        SimulationManager.Instance.DeleteChain(chain);
    }

    public override void Revert()
    {
        SimulationManager.Instance.RestoreChain(chain);
    }

    public override bool IsEquivilent()
    {
        return chain == null;
    }

    public override string GetName()
    {
        return "Physics Chain Deleted";
    }
}
