/*
 * Final export stage. Three toggles pick code, SD or JSON as a radio group, and each pick writes
 * the format into the menu's shared config and redraws the view. For the code format the view
 * builds a generator straight away and lists one row per serial controller with the size of its
 * generated code. For the other formats the generator is built only when Export runs. Export asks
 * for a folder, starting next to the current project file, and saves from the dialog's callback.
 */
using System;
using System.Collections.Generic;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;

public class ExportAnimationStage_Export : MonoBehaviour
{
    [SerializeField]
    JalveVioToggle toggleCode;
    [SerializeField]
    JalveVioToggle toggleSD;
    [SerializeField]
    JalveVioToggle toggleJSON;
    [SerializeField]
    GameObject detailsParentCode;
    [SerializeField]
    GameObject detailsParentJSON;
    [SerializeField]
    GameObject detailsParentSD;
    [SerializeField]
    GameObject driverTemplateCode;

    AnimationExportMenu exportMenu;
    /// <summary>
    /// Kept from SetView so Export can reuse it; null whenever the format is not code, in which
    /// case Export builds one from the current config.
    /// </summary>
    IStudioExportGenerator exportGenerator;

    public void Configure(AnimationExportMenu exportMenu)
    {
        this.exportMenu = exportMenu;
        SetView(false);
    }

    /// <summary>
    /// Rows cloned from driverTemplateCode; destroyed on disable and before each rebuild so rows do
    /// not pile up.
    /// </summary>
    List<GameObject> spawnedCells = new List<GameObject>();

    public void OnDisable()
    {
        foreach (GameObject cell in spawnedCells)
        {
            Destroy(cell);
        }
        spawnedCells = new List<GameObject>();
    }


    /// <summary>
    /// animated is false for the first draw from Configure and true when the user changes the
    /// format.
    /// </summary>
    void SetView(bool animated)
    {
        toggleCode.SetState(exportMenu.exportConfig.format == StudioExportConfig.Format.code, animated);
        toggleSD.SetState(exportMenu.exportConfig.format == StudioExportConfig.Format.sd, animated);
        toggleJSON.SetState(exportMenu.exportConfig.format == StudioExportConfig.Format.json, animated);
        detailsParentCode.SetActive(exportMenu.exportConfig.format == StudioExportConfig.Format.code);
        detailsParentSD.SetActive(exportMenu.exportConfig.format == StudioExportConfig.Format.sd);
        detailsParentJSON.SetActive(exportMenu.exportConfig.format == StudioExportConfig.Format.json);

        exportGenerator = null;
        if (exportMenu.exportConfig.format == StudioExportConfig.Format.code)
        {
            foreach (GameObject cell in spawnedCells)
            {
                Destroy(cell);
            }
            spawnedCells = new List<GameObject>();

            exportGenerator = StudioExport.Build(exportMenu.exportConfig);
            // The template is active while cloning so the copies start active, then hidden again
            // so only the copies show.
            driverTemplateCode.SetActive(true);
            StudioExportGenerator_CPPCode exportGeneratorCPP = exportGenerator as StudioExportGenerator_CPPCode;
            foreach (CalveVan.SerialController controller in exportGeneratorCPP.controllersToGeneratedCPP.Keys)
            {
                GameObject newCell = Instantiate(driverTemplateCode, driverTemplateCode.transform.parent);
                // Size divided by 1024 and printed to one decimal, e.g. 2560 becomes "2.5k".
                float sizeFloat = ((float)exportGeneratorCPP.controllersToGeneratedCPP[controller].size) / (1024.0f);
                string sizeStr = string.Format("{0:0.0}k", sizeFloat);
                newCell.GetComponent<ExportAnimationStage_ExportDriverCell>().Configure(SerialCommsManager.Instance.GetMetaDataForController(controller).Name, sizeStr);
                spawnedCells.Add(newCell);
            }
            driverTemplateCode.SetActive(false);
        }

    }


    public void Export()
    {
        Action<string> returnFunction = (returnedPath) =>
        {
            openedFilePath = returnedPath;
            // An empty returned path ends the callback with nothing saved.
            if (openedFilePath == string.Empty)
            {
                return;
            }
            if (exportGenerator == null)
            {
                exportGenerator = StudioExport.Build(exportMenu.exportConfig);
            }
            exportGenerator.Save(returnedPath);
        };

        // The dialog starts in the folder containing the current project file, or with an empty
        // directory when there is no project path.
        string directory = StudioSaveLoad.FilePath;
        if (directory == string.Empty)
        {
            directory = "";
        }
        else
        {
            directory = System.IO.Path.GetDirectoryName(directory);
        }

        FileBrowserSingleton.Instance.OpenFolder("Choose a folder to export animations", directory, returnFunction);
    }


    /// <summary>
    /// Turning the code toggle off is refused by switching it back on; the format changes only when
    /// another toggle is turned on, and SetView then switches this one off. The JSON and SD
    /// handlers follow the same rule.
    /// </summary>
    public void SetFormatCode(bool on)
    {
        if (!on)
        {
            toggleCode.SetState(true, true);
            return;
        }
        exportMenu.exportConfig.format = StudioExportConfig.Format.code;
        SetView(true);
    }

    public void SetFormatJSON(bool on)
    {
        if (!on)
        {
            toggleJSON.SetState(true, true);
            return;
        }
        exportMenu.exportConfig.format = StudioExportConfig.Format.json;
        SetView(true);
    }

    public void SetFormatSD(bool on)
    {
        if (!on)
        {
            toggleSD.SetState(true, true);
            return;
        }
        exportMenu.exportConfig.format = StudioExportConfig.Format.sd;
        SetView(true);
    }

    string openedFilePath = string.Empty;
}
