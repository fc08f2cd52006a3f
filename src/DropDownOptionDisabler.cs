using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Sits on a dropdown and keeps some of its options from being chosen (headers, drivers that
/// can't take a part): choosing one puts the last allowed value back.
/// </summary>
public class DropDownOptionDisabler : MonoBehaviour
{
    public List<int> indexesToDisable = new List<int>();

    private TMP_Dropdown dropdown;
    private int lastAllowedValue;

    private void Awake()
    {
        dropdown = GetComponent<TMP_Dropdown>();
        if (dropdown != null)
        {
            lastAllowedValue = dropdown.value;
            dropdown.onValueChanged.AddListener(HandleValueChanged);
        }
    }

    private void OnDestroy()
    {
        if (dropdown != null)
        {
            dropdown.onValueChanged.RemoveListener(HandleValueChanged);
        }
    }

    public bool IsDisabled(int index)
    {
        return indexesToDisable != null && indexesToDisable.Contains(index);
    }

    private void HandleValueChanged(int value)
    {
        if (IsDisabled(value))
        {
            dropdown.SetValueWithoutNotify(lastAllowedValue);
        }
        else
        {
            lastAllowedValue = value;
        }
    }
}
