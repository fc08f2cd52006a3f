/*
 * Collects many protocol commands into one sync command and splits it into pieces that fit a
 * length limit. AddCommand groups commands by their intent's UniqueCommandID and keeps the groups
 * in order of first arrival. Split writes all groups after the sSY, prefix: each group is its ID
 * followed by each command's fields, every command ends in a semicolon, and groups are separated
 * by an asterisk. A new piece starts whenever the next entry would pass the limit. The pieces are
 * new wrappers that hold only their text in postSplitRaw. They copy this wrapper's relay flags,
 * and SetIDAndFinalizePeerCmd then prefixes each piece's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalveVan;

/// <summary>
/// IExecutableCommand that wraps multiple redundant IExecutableCommands and the generation there of into the SerialAPIv2 sync command.
/// 
/// The special u/fp (URL_SAFE_FLAT_PACK) command must be pre-processed into individual wrapped commands for this to consume it
/// </summary>
public class ExecutableCommand_CalveVanAPISyncWrapper : ISyncronizableExecutableCommand<string>
{
    private const string SYNC_PREFIX = "sSY";
    private const int MAX_RELAY_PREFIX_LENGTH = 6; // maximum relay command id length of "<int>,". this allows command ids up to 99999
    private const string SYNC_CMD_DELINIATOR = ";";
    private const string SYNC_CMD_TYPE_DELINIATOR = "*";

    private string name;
    private ICommandIntent originatingIntent;

    // Variables for use when this command is to be wrapped by a relay communication
    private CommandIntent_PassCommandToPeer passThroughIntent = null;
    private SerialController peerController = null;
    private SerialController bridgeController = null;
    private bool hasBeenRelayConverted = false;

    public string Name => name;

    /// <summary>
    /// The original wrapper's Dump stays empty, since Split fills postSplitRaw only on the pieces
    /// it returns.
    /// </summary>
    public string Dump => postSplitRaw;

    public string postSplitRaw = string.Empty;

    public ICommandIntent OriginatingIntent => originatingIntent;

    public CommandIntent_PassCommandToPeer PassThroughIntent => passThroughIntent;

    public SerialController PassThroughBridge => bridgeController;
    public SerialController PassThroughPeer => peerController;

    List<UniqueCommandWrapper> commandWrappers = new List<UniqueCommandWrapper>();

    public ExecutableCommand_CalveVanAPISyncWrapper(string name, ICommandIntent originatingIntent)
    {
        this.name = name;
        this.originatingIntent = originatingIntent;
    }

    /// <summary>
    /// Counts groups, not commands. It is zero on the pieces Split returns, because their lists are
    /// empty.
    /// </summary>
    public int GetUniqueCommandTypesCount()
    {
        return commandWrappers.Count;
    }

    /// <summary>
    /// Returns only the first group's commands. The wrapper must hold at least one command, or the
    /// index throws.
    /// </summary>
    public List<IExecutableCommand> GetSingleTypeWrappedCommands()
    {
        List<IExecutableCommand> commandList = new List<IExecutableCommand>();
        commandList.AddRange(commandWrappers[0].commands);
        return commandList;
    }

    public Dictionary<string, List<IExecutableCommand>> GetAllWrappedCommandsById()
    {
        Dictionary<string, List<IExecutableCommand>> commandsById = new Dictionary<string, List<IExecutableCommand>>();
        foreach(var wrapper in commandWrappers)
        {
            foreach (var command in wrapper.commands)
            {
                // Only commands from a CommandIntent_SetBezierCurve are indexed, keyed by effector
                // identifier; all other commands are left out of the result.
                if(command.OriginatingIntent is CommandIntent_SetBezierCurve)
                {
                    string id = (command.OriginatingIntent as CommandIntent_SetBezierCurve).GetEffectorIdentifier();
                    if (!commandsById.ContainsKey(id))
                    {
                        commandsById.Add(id, new List<IExecutableCommand>());
                    }
                    commandsById[id].Add(command);
                }
            }
        }
        return commandsById;
    }

    public void AddCommand(IExecutableCommand command)
    {
        foreach (var wrapper in commandWrappers)
        {
            if (wrapper.MatchesCommand(command))
            {
                wrapper.AddCommand(command);
                return;
            }
        }

        // No existing group matched, so the command opens a new group at the end, which Split will
        // write after all earlier groups.
        commandWrappers.Add(new UniqueCommandWrapper(command));
    }

    public List<ISyncronizableExecutableCommandBase> Split(int maxLength)
    {
        // Example: maxLength 64 gives 64 * 127 = 8128, which has four digits, so 64 - 4 - 2 leaves
        // 58 characters; a relay peer then drops to 52.
        int numberOfChecksumBytes = (maxLength * 127);
        maxLength = (maxLength - numberOfChecksumBytes.ToString().Length - 2); // subtract off length of overall checksum and the command  separator ",".

        // if this is to be wrapped for relay communication, subtract off max id length
        if (IsRelayPeer)
        {
            maxLength = maxLength - MAX_RELAY_PREFIX_LENGTH;
        }

        List<ISyncronizableExecutableCommandBase> retCommands = new List<ISyncronizableExecutableCommandBase>();

        ExecutableCommand_CalveVanAPISyncWrapper wrappedCommand = null;

        // Every piece starts with sSY, so comparing workingString with this start tells whether
        // the current piece is still empty.
        string workingString = GetRawStringStart();

        for (int wrapperIdx = 0; wrapperIdx < commandWrappers.Count; wrapperIdx++)
        {
            UniqueCommandWrapper wrapper = commandWrappers[wrapperIdx];
            if(wrapper.commands.Count == 0)
                continue;
            // start new wrapped command
            if (wrappedCommand == null)
            {
                // Pieces are created only once a group with commands is reached. Each copies this
                // wrapper's relay controllers, so IsRelayPeer holds for it too.
                wrappedCommand = new ExecutableCommand_CalveVanAPISyncWrapper(name, originatingIntent);
                // check for and flag relay pass through
                if (IsRelayPeer)
                {
                    wrappedCommand.FlagAsRelayPeer(peerController, bridgeController);
                }
            }

            // Before a second group joins a piece, the asterisk separator plus the group's first
            // command with its ID must fit. Otherwise the piece is closed without the separator
            // and the group starts a fresh piece.
            if (workingString != GetRawStringStart())
            {
                string deliniated = workingString + SYNC_CMD_TYPE_DELINIATOR; // add delineator between types
                if (AddCommandRaw(wrapper, deliniated, 0, true).Length > maxLength)
                {
                    wrappedCommand.postSplitRaw = workingString;
                    retCommands.Add(wrappedCommand);
                    wrappedCommand = new ExecutableCommand_CalveVanAPISyncWrapper(name, originatingIntent);
                    // check for and flag relay pass through
                    if (IsRelayPeer)
                    {
                        wrappedCommand.FlagAsRelayPeer(peerController, bridgeController);
                    }
                    workingString = GetRawStringStart();
                }
                else
                {
                    workingString = deliniated;
                }
            }

            int commandIdx = 0;
            // The group ID is written only before the group's first command in each piece, and
            // again after a split, so later entries carry only their fields.
            bool includeCommandId = true;
            while (commandIdx < wrapper.commands.Count)
            {              
                // Example: Dumps upE,s1,5 and upE,s2,7 in one piece give sSY,upE,s1,5;s2,7;
                string newString = AddCommandRaw(wrapper, workingString, commandIdx, includeCommandId);

                // The overflowing entry is not consumed here: commandIdx stays put, and the loop
                // retries the entry in the new piece with its group ID.
                if (newString.Length > maxLength && workingString != GetRawStringStart())
                {
                    wrappedCommand.postSplitRaw = workingString;
                    retCommands.Add(wrappedCommand);
                    wrappedCommand = new ExecutableCommand_CalveVanAPISyncWrapper(name, originatingIntent);
                    // check for and flag relay pass through
                    if (IsRelayPeer)
                    {
                        wrappedCommand.FlagAsRelayPeer(peerController, bridgeController);
                    }
                    // A single entry longer than maxLength is kept alone in a fresh command, as it
                    // cannot be split further.
                    workingString = GetRawStringStart(); 
                    includeCommandId = true;
                }
                else 
                {
                    workingString = newString;
                    includeCommandId = false;
                    commandIdx++;
                }
            }
        }

        // cleanup the final wrapped command
        if (wrappedCommand == null)
        {
            // With no commands at all no piece was started, so one is made here. Split therefore
            // always returns at least one piece, and in this case it holds just sSY,.
            wrappedCommand = new ExecutableCommand_CalveVanAPISyncWrapper(name, originatingIntent);
            // check for and flag relay pass through
            if (IsRelayPeer)
            {
                wrappedCommand.FlagAsRelayPeer(peerController, bridgeController);
            }
        }
        wrappedCommand.postSplitRaw = workingString;
        retCommands.Add(wrappedCommand);
        return retCommands;
    }

    private string GetRawStringStart()
    {
        return SYNC_PREFIX + ",";
    }

    /// <summary>
    /// Appends one command of the group to workingString and returns the result without changing
    /// any state, which lets Split test a candidate length before accepting it. An out-of-range
    /// index returns the input unchanged.
    /// </summary>
    private string AddCommandRaw(UniqueCommandWrapper wrapper, string workingString, int uniqueCommandIdx, bool includeCommandId)
    {
        if(uniqueCommandIdx >= wrapper.commands.Count)
        {
            return workingString;
        }
        if (wrapper.commands.Count == 0)
        {
            return workingString;
        }
        // add the command ID
        string commandId = wrapper.commands[0].OriginatingIntent.UniqueCommandID;
        if (includeCommandId)
        {
            workingString = workingString + commandId + ",";
        }
        //remove command id
        string[] commandParts = wrapper.commands[uniqueCommandIdx].Dump.Split(',');
        string commandPartString = string.Empty;
        for (int commandIdx = 0; commandIdx < commandParts.Length; commandIdx++)
        {
            if (commandParts[commandIdx] != commandId)
            {
                commandPartString += commandParts[commandIdx];
                if (commandIdx < commandParts.Length - 1)
                {
                    commandPartString += ",";
                }
            }
        }
        // add the command parts
        workingString += commandPartString;
        workingString += SYNC_CMD_DELINIATOR;

        return workingString;
    }

    public void FlagAsRelayPeer(SerialController childController, SerialController bridgeController)
    {
        this.peerController = childController;
        this.bridgeController = bridgeController;
    }

    /// <summary>
    /// Acts on postSplitRaw, which only the pieces returned by Split have filled. It does nothing
    /// unless a peer was flagged. It adds prefix,id, only once but replaces the pass-through intent
    /// on each call.
    /// </summary>
    public void SetIDAndFinalizePeerCmd(string prefix, int id, CommandIntent_PassCommandToPeer passThroughIntent)
    {
        if (peerController == null)
        {
            Utils.Log("Attempting to convert an exe command to relay that has not been flagged", LogLevel.Info);
            return;
        }

        this.passThroughIntent = passThroughIntent;

        if (hasBeenRelayConverted)
        {
            // Already been converted
            return;
        }

        string newString = prefix;
        newString += ",";
        newString += id.ToString();
        newString += ",";
        postSplitRaw = newString + postSplitRaw;

        hasBeenRelayConverted = true;
    }

    public void HandlePassThroughComplete()
    {
        passThroughIntent = null;
    }

    public bool IsRelayPeer => peerController != null;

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
        /// Groups by UniqueCommandID. When both IDs are empty, two commands share a group only if
        /// their runtime types match.
        /// </summary>
        public bool MatchesCommand(IExecutableCommand command)
        {
            string commandId = this.commands[0].OriginatingIntent.UniqueCommandID;
            string newCommandId = command.OriginatingIntent.UniqueCommandID;
            if (commandId == string.Empty && newCommandId == string.Empty)
            {
                // default to the command type
                return (command.GetType() == this.commands[0].GetType());
            }
            return commandId == newCommandId;
        }

        public void AddCommand(IExecutableCommand command)
        {
            commands.Add(command);
        }
    }
}
