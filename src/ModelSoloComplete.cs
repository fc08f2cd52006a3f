/*
 * Ends model solo mode through CustomModelManager when the button is clicked.
 */
using JalveVio.Core.UI;
using UnityEngine;

public class ModelSoloComplete : BaseMenu
{
    public void HandleClick()
    {
        CustomModelManager.Instance.EndSolo();
    }
}
