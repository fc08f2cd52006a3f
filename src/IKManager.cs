/*
 * A scene singleton that holds the IKEquivilent built for each valid IK chain, finds one by its
 * chain, and destroys them all together.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using UnityEngine;

public class IKManager : MonoBehaviour
{
    private List<IKEquivilent> spawnedEquivilents = new List<IKEquivilent>();

    private static IKManager _instance;
    public static IKManager Instance
    {
        get
        {
            // The instance is looked up on first access and cached. This returns null when no
            // IKManager exists in the scene.
            if (_instance == null)
            {
                _instance = FindObjectOfType<IKManager>();
            }
            return _instance;
        }
    }

    public void BuildChainEquivilent(IKChain iKChain)
    {
        // A chain that fails validation is skipped silently, so GetIKEquivilent later returns null
        // for it.
        if (iKChain.ValidateChain() != IKChain.ErrorState.None)
        {
            return;
        }
        spawnedEquivilents.Add(new IKEquivilent(iKChain, transform, null));
    }

    public void ClearAllChains()
    {
        foreach (var chain in spawnedEquivilents)
        {
            chain.Destroy();
        }
        spawnedEquivilents = new List<IKEquivilent>();
    }

    public IKEquivilent GetIKEquivilent(IKChain chain)
    {
        // Matching is by reference, and the first match wins.
        foreach (var ik in spawnedEquivilents)
        {
            if (ik.iKChain == chain)
            {
                return ik;
            }
        }
        return null;
    }
}
