using TMPro;
using UnityEngine.UI;

//Utility class for quickly seeing if any Input Field is selected - utilizes a
//static array of all Unity Selectables, and reads each once per function call.
public static class InputFieldSelectionHelper
{
    /// <summary>
    /// True if any legacy or TextMeshPro input field has keyboard focus. Every Selectable is
    /// scanned on each call.
    /// </summary>
    public static bool AnyInputFieldSelected()
    {
        foreach (Selectable selectable in Selectable.allSelectablesArray)
        {
            if ((selectable is InputField && (selectable as InputField).isFocused)
                || (selectable is TMP_InputField && (selectable as TMP_InputField).isFocused))
            {
                return true;
            }
        }
        return false;
    }
}
