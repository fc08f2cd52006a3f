/*
 * Command state that can be applied and reverted, and reports equivalence, domain, name and effect
 * on saving.
 */
using UnityEngine;

public interface ICommandState
{
    void Apply();
    void Revert();

    bool IsEquivilent();
    CommandStateDomain GetDomain();
    string GetName();
    bool EffectsSaveState();
}
