/*
 * Target contract covering its driver, cloning, equivalence checks, and relinking to a driver
 * after deserialization.
 */
using UnityEngine;

public interface IAnimatableDriverTarget
{
    IAnimatableDriver GetAnimatableDriver();

    IAnimatableDriverTarget Clone();

    void RebuildAfterDesierialization(IAnimatableDriver driver);

    bool IsEquivilent(IAnimatableDriverTarget other);
}
