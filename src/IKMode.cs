/// <summary>
/// How a HybridInverseKinematicsNode moves its joints toward the target. PBD works in passes
/// from the tip back to the root, each joint turning (or sliding) to bring the tip closer and
/// then being put back inside its limits.
/// </summary>
public enum IKMode
{
    PBD
}
