using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An interface for grouping commands together into one for transmission.
/// Whents togethe all commands must have the same id. 
/// 
/// This is for cases where a type of group command for same-id commands is ok,
/// but where a group command for disparate (based on distinct global ids)
/// would not be.
/// </summary>
public interface ISyncronizableExecutableCommandBase : IExecutableCommand
{
    /// <summary>
    /// Counts the distinct command types this group holds.
    /// </summary>
    int GetUniqueCommandTypesCount();
    List<IExecutableCommand> GetSingleTypeWrappedCommands();
    void AddCommand(IExecutableCommand command);
    /// <summary>
    /// Splits the group into groups that each fit within maxLength.
    /// </summary>
    List<ISyncronizableExecutableCommandBase> Split(int maxLength);
}

/// <summary>
/// Group that indexes its commands by ID.
/// </summary>
public interface ISyncronizableExecutableCommand<TKey> : ISyncronizableExecutableCommandBase, IExecutableCommand
{
    Dictionary<TKey, List<IExecutableCommand>> GetAllWrappedCommandsById();

}
