using System.Collections.Generic;

/// <summary>
/// Several command states recorded as one undo step: applied in order, and reverted in order too
/// unless revertIsBackToFront is set. Nested wrappers are searched by the typed lookups.
/// </summary>
public class MultipleCommandWrapper : ICommandState
{
    public List<ICommandState> constituantCommands;
    private string name;

    /// <summary>
    /// True reverts the last part first; false (the default) reverts in the order of Apply.
    /// </summary>
    public bool revertIsBackToFront = false;

    /// <summary>
    /// When set, the domain of the whole step, whatever its parts name.
    /// </summary>
    public CommandStateDomain? forceDomain = null;

    public MultipleCommandWrapper(List<ICommandState> constituantCommands, string name)
    {
        this.constituantCommands = constituantCommands ?? new List<ICommandState>();
        this.name = name;
    }

    public virtual void Apply()
    {
        foreach (ICommandState command in constituantCommands)
        {
            command.Apply();
        }
    }

    public virtual void Revert()
    {
        if (!revertIsBackToFront)
        {
            foreach (ICommandState command in constituantCommands)
            {
                command.Revert();
            }
            return;
        }

        for (int i = constituantCommands.Count - 1; i >= 0; i--)
        {
            constituantCommands[i].Revert();
        }
    }

    /// <summary>
    /// Equivalent only when every part is, so an empty wrapper is never recorded.
    /// </summary>
    public virtual bool IsEquivilent()
    {
        foreach (ICommandState command in constituantCommands)
        {
            if (!command.IsEquivilent())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The forced domain if set, else the first domain of a part that names one; Any when none does.
    /// </summary>
    public virtual CommandStateDomain GetDomain()
    {
        if (forceDomain != null)
        {
            return (CommandStateDomain)forceDomain;
        }

        foreach (ICommandState command in constituantCommands)
        {
            CommandStateDomain domain = command.GetDomain();
            if (domain != CommandStateDomain.Any)
            {
                return domain;
            }
        }
        return CommandStateDomain.Any;
    }

    public virtual string GetName()
    {
        return name;
    }

    public virtual bool EffectsSaveState()
    {
        foreach (ICommandState command in constituantCommands)
        {
            if (command.EffectsSaveState())
            {
                return true;
            }
        }
        return false;
    }

    public bool ContainsCommandType<T>() where T : ICommandState
    {
        return GetCommands<T>().Count > 0;
    }

    public List<T> GetCommands<T>() where T : ICommandState
    {
        List<T> result = new List<T>();
        foreach (ICommandState command in constituantCommands)
        {
            if (command is T typed)
            {
                result.Add(typed);
            }
            else if (command is MultipleCommandWrapper wrapper)
            {
                result.AddRange(wrapper.GetCommands<T>());
            }
        }
        return result;
    }
}
