/*
 * Collects Dynamixel register commands into groups that share protocol version, address and data
 * width, and indexes them by servo id. Split returns this wrapper unchanged whatever the length
 * limit, and the relay and completion members do nothing. Every added command must be an
 * ExecutableCommand_Dynamixel, since matching and indexing read its fields through an as-cast.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExecutableCommand_DynamixelSyncWrapper : ISyncronizableExecutableCommand<int>
{
    private string name;
    public string Name => name;
    public string Dump => GenerateDump();

    List<UniqueCommandWrapper> commandWrappers = new List<UniqueCommandWrapper>();

    private ICommandIntent originatingIntent;

    public ExecutableCommand_DynamixelSyncWrapper(string name, ICommandIntent originatingIntent)
    {
        this.name = name;
        this.originatingIntent = originatingIntent;
    }

    public int GetUniqueCommandTypesCount()
    {
        return commandWrappers.Count;
    }

    /// <summary>
    /// Returns only the first group's commands, so at least one command must have been added.
    /// </summary>
    public List<IExecutableCommand> GetSingleTypeWrappedCommands()
    {
        List<IExecutableCommand> commandList = new List<IExecutableCommand>();
        commandList.AddRange(commandWrappers[0].commands);
        return commandList;
    }

    /// <summary>
    /// Keys every wrapped command by servo id across all groups, so a servo with writes to two
    /// addresses gets both commands in its list.
    /// </summary>
    public Dictionary<int, List<IExecutableCommand>> GetAllWrappedCommandsById()
    {
        Dictionary<int, List<IExecutableCommand>> commandsById = new Dictionary<int, List<IExecutableCommand>>();
        foreach (var wrapper in commandWrappers)
        {
            foreach (var command in wrapper.commands)
            {
                // The as-cast yields null for any other command type, and reading id then throws.
                int id = (command as ExecutableCommand_Dynamixel).id;
                if (!commandsById.ContainsKey(id))
                {
                    commandsById.Add(id, new List<IExecutableCommand>());
                }
                commandsById[id].Add(command);
            }
        }
        return commandsById;
    }

    public CalveVan.SerialController PeerController => null;

    ICommandIntent IExecutableCommand.OriginatingIntent => originatingIntent;

    public CommandIntent_PassCommandToPeer PassThroughIntent => null;
    public CalveVan.SerialController PassThroughBridge => null;
    public CalveVan.SerialController PassThroughPeer => null;

    public void AddCommand(IExecutableCommand command)
    {
        foreach(var wrapper in commandWrappers)
        {
            if (wrapper.MatchesCommand(command))
            {
                wrapper.AddCommand(command);
                return;
            }
        }

        // A command that matches no group starts a new one at the end, so group order follows
        // first arrival.
        commandWrappers.Add(new UniqueCommandWrapper(command));
    }

    private string GenerateDump()
    {
        // Example: two commands in one group dump as Wrapped Commands: wrapped command 0: <dump>;
        // wrapped command 1: <dump>; and the count restarts at 0 for each group.
        string dumpStrings = "Wrapped Commands: ";
        foreach (var wrapper in commandWrappers)
        {
            for (int i = 0; i < wrapper.commands.Count; i++)
            {
                dumpStrings += "wrapped command " + i + ": ";

                dumpStrings += wrapper.commands[i].Dump;
                dumpStrings += "; ";
            }
        }
        return dumpStrings;
    }

    public void FlagAsRelayPeer(CalveVan.SerialController childController, CalveVan.SerialController bridgeController)
    {
    }

    /// <summary>
    /// No length-based splitting is done here: the maximum length is ignored, and the result is a
    /// list holding only this wrapper.
    /// </summary>
    public List<ISyncronizableExecutableCommandBase> Split(int maxLength)
    {
        return new List<ISyncronizableExecutableCommandBase> { this };
    }

    public void SetIDAndFinalizePeerCmd(string prefix, int id, CommandIntent_PassCommandToPeer passThroughIntent)
    {
    }

    public void MarkTXComplete()
    {
    }

    public void MarkRXComplete()
    {
    }

    public void HandlePassThroughComplete()
    {
    }

    public bool IsRelayPeer => false;

    private class UniqueCommandWrapper
    {
        public List<IExecutableCommand> commands;


        public UniqueCommandWrapper(IExecutableCommand initialCommand)
        {
            commands = new List<IExecutableCommand>()
            {
                initialCommand
            };
        }

        /// <summary>
        /// Servo id is not compared, so commands for different servos with the same protocol,
        /// address and width share a group.
        /// </summary>
        public bool MatchesCommand(IExecutableCommand command)
        {
            ExecutableCommand_Dynamixel dynamixelCmd = commands[0] as ExecutableCommand_Dynamixel;
            ExecutableCommand_Dynamixel dynamixelCmdToMatch = command as ExecutableCommand_Dynamixel;

            if (dynamixelCmd.protocol_version != dynamixelCmdToMatch.protocol_version)
            {
                return false;
            }
            if (dynamixelCmd.mem_address != dynamixelCmdToMatch.mem_address)
            {
                return false;
            }
            if (dynamixelCmd.dataLength != dynamixelCmdToMatch.dataLength)
            {
                return false;
            }

            return true;
        }

        public void AddCommand(IExecutableCommand command)
        {
            commands.Add(command);
        }
    }
}
