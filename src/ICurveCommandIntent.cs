/*
 * Command intent that can additionally be flagged to force sending.
 */
using UnityEngine;

public interface ICurveCommandIntent : ICommandIntent
{
    void SetForceSend();
}
