/*
 * Row in the export stage's code list showing a controller's name and the formatted size of its
 * generated code.
 */
using TMPro;
using UnityEngine;

public class ExportAnimationStage_ExportDriverCell : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI driverName;
    [SerializeField]
    TextMeshProUGUI memSize;

    public void Configure(string driverName, string size)
    {
        this.driverName.text = driverName;
        memSize.text = size;
    }
}
