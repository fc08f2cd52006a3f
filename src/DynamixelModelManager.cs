/*
 * Looks up a control table by model name. Instance finds the scene component on first use and
 * caches it, and GetControlTableForModel returns the first table in controlTables whose modelName
 * matches exactly, or null if none does.
 */
using UnityEngine;
using System.Collections.Generic;
using CalveVan;

public class DynamixelModelManager : MonoBehaviour
{
    private static DynamixelModelManager _instance;
    public static DynamixelModelManager Instance 
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<DynamixelModelManager>(); }
            return _instance;
        }
    }
    public List<DynamixelControlTableDataObject> controlTables;

    public DynamixelControlTable GetControlTableForModel(string model)
    {
        foreach(DynamixelControlTableDataObject dataObject in controlTables)
        {
            if (dataObject.controlTable.modelName == model)
            {
                return dataObject.controlTable;
            }
        }
        return null;
    }
}
