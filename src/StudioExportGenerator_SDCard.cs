/*
 * Writes built animation strings in the folder layout used for SD card playback. For each
 * controller, an anim folder holds setup/data.txt and numbered folders with data, loop and config
 * files. A readme goes in the chosen folder. Save adjusts the path and checks for files that would
 * be overwritten, then either asks through a modal or writes at once. WriteOutAndClose writes
 * every controller, stores the export config as the last one exported and hides the export modal.
 * With more than one controller, each goes into its own subfolder; a single controller writes
 * straight into the chosen folder.
 */
using CalveVan;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using UnityEngine;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;

public class StudioExportGenerator_SDCard : AbstractBaseExportGenerator
{
    private const string ROOT_DIRECTORY = "anim";
    private const string SETUP_DIRECTORY = "setup";
    private const string DATA_FILENAME = "data.txt";
    private const string LOOP_FILENAME = "loop.txt";
    private const string CONFIG_FILENAME = "config.txt";
    private const string GENERATED_CONFIG_BASEFILE = "sd_export_config";
    protected override bool EscapeNewline => false;

    /// <summary>
    /// Fills the sd_export_config text with string.Format. Placeholder {0} gets the clip name, and
    /// {1} onward get the config options in order. For example, options [1, 0] give the arguments
    /// ("clip", "1", "0").
    /// </summary>
    protected override void GenerateConfigString(AnimStrings anim)
    {
        TextAsset generatedConfigBase = Resources.Load(GENERATED_CONFIG_BASEFILE) as TextAsset;
        
        List<string> configOptionsList = new List<string>();
        configOptionsList.Add(anim.clip.name);
        for (int i = 0; i < anim.configOptions.Count; i++)
        {
            configOptionsList.Add(anim.configOptions[i].ToString());
        }

        object[] configOptions = configOptionsList.Cast<object>().ToArray();
        anim.configString = string.Format(generatedConfigBase.text, configOptions);
    }

    public override void Save(string openedFilePath)
    {
        if (!string.IsNullOrEmpty(openedFilePath))
        {
            DirectoryInfo dirInfo = new DirectoryInfo(openedFilePath);
            // If the picked folder is itself named anim (case-insensitive), the path moves up to
            // its parent so files don't land in anim/anim. For example, ".../Card/ANIM" becomes
            // ".../Card".
            if (String.Equals(dirInfo.Name, ROOT_DIRECTORY, StringComparison.CurrentCultureIgnoreCase) && dirInfo.Parent != null)
            {
                openedFilePath = dirInfo.Parent.FullName;
            }
        }
        this.openedFilePath = openedFilePath;

        bool isOverwrite = false;
        if (buildResult.Count > 1)
        {
            var keys = buildResult.Keys.ToList();
            List<string> controllerSubDirectories = StudioExport.GetUniqueControllerNames(keys);
            // Keys and subfolder names are paired by index. The loop stops at the first controller
            // with an existing file.
            for (int i = 0; i < keys.Count; i++)
            {
                isOverwrite = IsOverwrite(keys[i], openedFilePath, controllerSubDirectories[i]);
                if(isOverwrite)
                {
                    break;
                }
            }
        }
        else if (buildResult.Count == 1)
        {
            var key = buildResult.Keys.First();
            isOverwrite = IsOverwrite(key, openedFilePath, String.Empty);
        }

        if (isOverwrite)
        {
            // Writing waits for the modal, which is handed WriteOutAndClose as its callback.
            GenericModalData modalData = new GenericModalData("Overwrite exported files?", "The selected directory contains at least one already existing animation file. Would you like to overwrite the existing animation files?", WriteOutAndClose);
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }
        else
        {
            WriteOutAndClose();
        }
    }

    private bool IsOverwrite(SerialController c, string openedFilePath, string controllerSubDirectory)
    {
        // Returns true as soon as any target file exists. Setup entries check setup/data.txt, and
        // other entries check the folder named by their index i in this controller's full list.
        for (int i = 0; i < buildResult[c].Count; i++)
        {
            if (buildResult[c][i].isSetup)
            {
                if (File.Exists(Path.Combine(openedFilePath, controllerSubDirectory, ROOT_DIRECTORY, SETUP_DIRECTORY, DATA_FILENAME)))
                {
                    return true;
                }
            }
            else
            {
                if (File.Exists(Path.Combine(openedFilePath, controllerSubDirectory, ROOT_DIRECTORY, i.ToString(), DATA_FILENAME)))
                {
                    return true;
                }
                if (File.Exists(Path.Combine(openedFilePath, controllerSubDirectory, ROOT_DIRECTORY, i.ToString(), CONFIG_FILENAME)))
                {
                    return true;
                }

                if (File.Exists(Path.Combine(openedFilePath, controllerSubDirectory, ROOT_DIRECTORY, i.ToString(), LOOP_FILENAME)))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void WriteOutAndClose()
    {
        // Uses the same key-to-subfolder pairing as Save, so the files checked there are the ones
        // written here.
        var keys = buildResult.Keys.ToList();
        if(buildResult.Count > 1)
        {
            List<string>controllerSubDirectories = StudioExport.GetUniqueControllerNames(keys);
            for(int i = 0; i < keys.Count; i++)
            {
                WriteController(keys[i], controllerSubDirectories[i]);
            }
        }
        else if(buildResult.Count == 1)
        {
            WriteController(keys[0], string.Empty);
        }
                    
        //Write Out Instructions
        var instructionsFile = new StreamWriter(Path.Combine(openedFilePath, "HowToUseThisData.txt"), false);
        TextAsset configBase = Resources.Load("SDAnimsReadMe") as TextAsset;
        instructionsFile.WriteLine(configBase.text);
        instructionsFile.Close();


        // A clone is stored, so later edits to exportConfig don't change the saved last export.
        ProjectDefaults.Instance.defaults.lastExportedConfig = exportConfig.Clone();
        UIEvent_HideExportModal hideModalEvent = new UIEvent_HideExportModal();
        EventsManager.Instance.SendEvent(hideModalEvent);
    }

    private void WriteController(SerialController controller, string controllerName)
    {
        List<AnimStrings> animList = new List<AnimStrings>();
        AnimStrings setupAnim = null;

        // Entries are split into setup and animations. If there is more than one setup entry, the
        // last one is used.
        foreach (var anim in buildResult[controller])
        {
            if (anim.isSetup)
            {
                setupAnim = anim;
            }
            else
            {
                animList.Add(anim);
            }
        }

        string setupDir = Path.Combine(openedFilePath, controllerName, ROOT_DIRECTORY, SETUP_DIRECTORY);
        if (!Directory.Exists(setupDir))
        {
            // CreateDirectory also creates the anim and controller folders above setup.
            Directory.CreateDirectory(setupDir);
        }
        var setupDataFile = new StreamWriter(Path.Combine(openedFilePath, controllerName, ROOT_DIRECTORY, SETUP_DIRECTORY, DATA_FILENAME));
        setupDataFile.WriteLine(setupAnim.data.ToString(), false);
        setupDataFile.Close();

        // Animation folders are numbered 0, 1, 2 and so on in list order, with setup entries left
        // out. Each gets data, loop and config files, and any older files with those names are
        // overwritten.
        for (int i = 0; i < animList.Count; i++)
        {
            var anim = animList[i];
            string animDir = Path.Combine(openedFilePath, controllerName, ROOT_DIRECTORY, i.ToString());
            if (!Directory.Exists(animDir))
            {
                Directory.CreateDirectory(animDir);
            }
            var dataFile = new StreamWriter(Path.Combine(openedFilePath, controllerName, ROOT_DIRECTORY, i.ToString(), DATA_FILENAME));
            dataFile.WriteLine(anim.data.ToString(), false);
            dataFile.Close();

            var loopFile = new StreamWriter(Path.Combine(openedFilePath, controllerName, ROOT_DIRECTORY, i.ToString(), LOOP_FILENAME));
            loopFile.WriteLine(anim.loop.ToString(), false);
            loopFile.Close();

            var configFile = new StreamWriter(Path.Combine(openedFilePath, controllerName, ROOT_DIRECTORY, i.ToString(), CONFIG_FILENAME));
            configFile.WriteLine(anim.configString, false);
            configFile.Close();
            
        }

    }
}
