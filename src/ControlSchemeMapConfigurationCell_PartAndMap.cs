using DG.Tweening;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This component has empty Start and Update methods and does nothing at runtime.
/// </summary>
public class ControlSchemeMapConfigurationCell_PartAndMap : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
