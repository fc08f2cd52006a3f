using System.Collections.Generic;

/// <summary>
/// Undo step for switching a physics chain between Simple and Advanced. Made before the switch;
/// Capture records the state after it. The switch replaces the configuration objects of the root
/// and nodes, so those objects are what is kept and put back.
/// </summary>
public class PhysicsChainConfigurationTypeChanged : PartCommandState
{
    public PhysicsChain chain;

    private State oldState;
    private State newState;

    public PhysicsChainConfigurationTypeChanged(PhysicsChain chain)
    {
        this.chain = chain;
        target = chain.root.rootStructure;
        oldState = new State(chain);
        newState = oldState;
    }

    public void Capture()
    {
        newState = new State(chain);
    }

    public override void Apply()
    {
        newState.WriteTo(chain);
    }

    public override void Revert()
    {
        oldState.WriteTo(chain);
    }

    public override bool IsEquivilent()
    {
        return oldState.configType == newState.configType;
    }

    public override string GetName()
    {
        return "Physics Chain Type";
    }

    private class State
    {
        public PhysicsChain.ConfigType configType;
        public PhysicsChainConfiguration rootConfiguration;
        public Dictionary<PhysicsChainNode, PhysicsChainConfiguration> nodeConfigurations = new Dictionary<PhysicsChainNode, PhysicsChainConfiguration>();

        public State(PhysicsChain chain)
        {
            configType = chain.configType;
            rootConfiguration = chain.root.configuration;
            foreach (PhysicsChainNode node in chain.nodes)
            {
                nodeConfigurations[node] = node.configuration;
            }
        }

        /// <summary>
        /// Nodes added to the chain after the capture get a fresh configuration when the type
        /// needs one per node.
        /// </summary>
        public void WriteTo(PhysicsChain chain)
        {
            chain.configType = configType;
            chain.root.configuration = rootConfiguration;
            foreach (PhysicsChainNode node in chain.nodes)
            {
                if (nodeConfigurations.TryGetValue(node, out PhysicsChainConfiguration configuration))
                {
                    node.configuration = configuration;
                }
                else if (configType == PhysicsChain.ConfigType.Advanced)
                {
                    node.configuration = new PhysicsChainConfiguration();
                    node.configuration.SetConfigForSimpleValue(2);
                }
                else
                {
                    node.configuration = null;
                }
            }
        }
    }
}
