/*
 * Serial effector that can begin and end position polling and say whether polling is wanted.
 */
using CalveVan;
using UnityEngine;


public interface IClosedLoopSerialEffector : ISerialEffector, ISerialEffectorInternal
{
    void BeginPollingPosition();
    void EndPollingPosition();

    bool ShouldPollPosition();
}
