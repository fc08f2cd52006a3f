/*
 * Saves and loads whole projects as JSON files and keeps autosave and recent-project state. Saving
 * builds a ProjectHolder snapshot from the managers and writes it with shared serializer settings.
 * Loading reads the text, upgrades old save versions, sanitizes the holder and clears the current
 * project, then restores models, controllers, parts, media, clips and control schemes in order.
 * openedFilePath, the autosave path and text, and the unsaved-changes flag are static state shared
 * by every method here. SetSettings must run before any serialization, and ClearProject resets the
 * path and the dirty flag.
 */
using Newtonsoft.Json;

using UnityEngine;

using Crosstales.FB;

using System.Collections.Generic;
using System.IO;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using System.Linq;

using JalveVio.Bottango.Articulation;

using CalveVan;

using BottangoLegacy;
using Newtonsoft.Json.Linq;
using System;
using JalveVio.Bottango;


public static class StudioSaveLoad
{
    /// <summary>
    /// Version stamped into every save; the migrations registered in SetSettings carry version 12
    /// and 13 files up to this number.
    /// </summary>
    public const int CURRENT_SAVE_VERSION = 14;
    public const string SAVE_VERSION_KEY = "saveVersion";
    public const string MAXWELL_PROJECT_REVISION = "6";
    public const string LOUIE_PROJECT_REVISION = "1";
    public const string COGBROW_PROJECT_REVISION = "2";

    public static bool UnsavedChanged => _unsavedChanges;
    /// <summary>
    /// An empty openedFilePath means the project has never been saved to or opened from a file.
    /// </summary>
    public static bool FilePathExists => openedFilePath != string.Empty;

    public static string FilePath => openedFilePath;

    static string openedFilePath = string.Empty;

    static string[] extensions = new string[] { "btngo" };

    /// <summary>
    /// Guards SetSettings so the shared settings and converter list are built only once.
    /// </summary>
    static bool settingsSet = false;


    /// <summary>
    /// Latest serialized project text, refreshed on every AutoSave even when the project has no
    /// file yet.
    /// </summary>
    static string autoSave;

    /// <summary>
    /// File the autosave text is written to; chosen lazily on the first autosave and cleared by
    /// TrimAutoSave.
    /// </summary>
    static string autoSavePath;

    public static JsonSerializerSettings settings;

    public static void SetSettings()
    {
        if (settingsSet)
            return;

        settings = JsonConvert.DefaultSettings();
        // Type names are written for every object, and ProjectSerializationBinder resolves them
        // back to types on load.
        settings.TypeNameHandling = TypeNameHandling.All;
        settings.Converters.Add(new Newtonsoft.Json.Converters.ColorConverter());
        settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
        settings.Converters.Add(new Newtonsoft.Json.Converters.QuaternionConverter());
        settings.Converters.Add(new Newtonsoft.Json.Converters.VectorConverter());
        settings.TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
        settings.SerializationBinder = new ProjectSerializationBinder();
        // Objects reached more than once are written once and then referenced, so shared objects
        // and reference loops survive a round trip.
        settings.PreserveReferencesHandling = PreserveReferencesHandling.All;
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Serialize;
        // Unknown members raise an error, which goes to the Error handler below.
        settings.MissingMemberHandling = MissingMemberHandling.Error;
        // The handler logs and shows a modal but does not mark the error handled, so Json.NET
        // still throws; GenerateProjectHolderFromJson catches that.
        settings.Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            Debug.LogWarning(args.ErrorContext.Error);
            GenericModalData genericModalData = new GenericModalData("Invalid File", "This file cannot be read.");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
        };
        List<BottangoLegacy.CompositeJsonMigration> _versionMigrationsToRun = new List<BottangoLegacy.CompositeJsonMigration>()
            { new BottangoLegacy.V12toV13.VersionMigration_v12_to_v13(), new BottangoLegacy.V13toV14.VersionMigration_v13_to_v14() };
        // Inserted first so this converter is tried before the others for the project holder; it
        // runs the v12 to v13 and v13 to v14 migrations up to CURRENT_SAVE_VERSION.
        settings.Converters.Insert(0, new VersionedProjectHolderConverter(_versionMigrationsToRun, CURRENT_SAVE_VERSION, SAVE_VERSION_KEY));
        settingsSet = true;
    }

    public static void SerializeProject(bool saveAs, Action<bool> onComplete = null)
    {
        //set the settings for reading / writing
        //raises event if settings are broken
        SetSettings();
        // A file dialog is needed when there is no file yet or when Save As was chosen; otherwise
        // the save goes straight to the open path.
        if (openedFilePath == string.Empty || saveAs)
        {
            Action<string> onSave = delegate (string returnedPath)
            {
                // An empty returned path means the dialog was canceled; onComplete gets false and
                // nothing is written.
                if (returnedPath == string.Empty)//canceled
                {
                    onComplete?.Invoke(false);
                    return;
                }

                // The new path is stored before the autosave steps so GenerateAutoSavePath names
                // the new autosave after the new file and folder.
                openedFilePath = returnedPath;

                if (saveAs)
                {
                    // On Save As, the autosave of the previous path is removed and its path
                    // cleared, then a fresh autosave is written beside the new file.
                    TrimAutoSave();
                    AutoSave();
                }

                FinalizeSave(saveAs, onComplete);
            };

            // An existing file opens the dialog in its folder with its name prefilled; otherwise a
            // default untitled dialog is shown.
            if (saveAs && openedFilePath != string.Empty)
                FileBrowserSingleton.Instance.SaveFile("Save File", openedFilePath, Path.GetFileNameWithoutExtension(openedFilePath), new ExtensionFilter("Bottango Project File", extensions), onSave);
            else
                FileBrowserSingleton.Instance.SaveFile("Untitled Project", "btngo", onSave);
        }

        else
            FinalizeSave(saveAs, onComplete);
    }

    private static void FinalizeSave(bool saveAs, Action<bool> onComplete)
    {
        //Serialize project holder

        string Json = JsonConvert.SerializeObject(GenerateProjectHolderForProject(), Formatting.Indented, settings);

        //Write json to file 
        StreamWriter writer = new StreamWriter(openedFilePath, false, System.Text.Encoding.UTF8, 65536);
        // The writer was opened with append false, so the file is fully overwritten with the UTF-8
        // JSON.
        writer.WriteLine(Json);
        writer.Close();

        EventsManager.Instance.SendEvent(new UIEvent_FileSaved(Path.GetFileNameWithoutExtension(openedFilePath), saveAs));
        // The dirty flag is cleared only after the file is written, then the path moves to the top
        // of the recent list.
        _unsavedChanges = false;
        AddRecentItem(openedFilePath);
        onComplete?.Invoke(true);
        return;
    }

    public static void AutoSave()
    {
        //set the settings for reading / writing
        //raises event if settings are broken
        SetSettings();

        //Serialize project holder
        autoSave = JsonConvert.SerializeObject(GenerateProjectHolderForProject(), Formatting.Indented, settings);
        // Without a project file the text is only kept in memory, where ExportAutoSave and
        // HasAutosave can use it.
        if (openedFilePath != string.Empty)
        {
            // The path is picked once and then reused, so later autosaves overwrite the same file.
            if(autoSavePath == null || autoSavePath == string.Empty)
            {
                autoSavePath = GenerateAutoSavePath();
            }
            StreamWriter writer = new StreamWriter(autoSavePath, false, System.Text.Encoding.UTF8, 65536);
            writer.WriteLine(autoSave);
            writer.Close();
            return;
        }
    }

    static string GenerateAutoSavePath()
    {
        // Picks a free name beside the project file; e.g. /proj/robot.btngo gives
        // /proj/robot_autosave.btngo, or robot_autosave2, robot_autosave3 and so on when those
        // names already exist.
        var projName = Path.GetFileNameWithoutExtension(openedFilePath) + "_autosave";
        var appendix = projName;
        var projNum = 2;
        while (System.IO.File.Exists(GetFullPath(openedFilePath) + appendix + ".btngo"))
        {
            appendix = projName + projNum.ToString();
            projNum++;
        }
        return GetFullPath(openedFilePath) + appendix + ".btngo";
    }

    static string GetFullPath(string path)
    {
        string fileName = Path.GetFileName(path);
        // Keeps the full path only up to where the file name starts; e.g. /proj/robot.btngo gives
        // /proj/ with its trailing separator.
        return Path.GetFullPath(path).Remove(path.Length - fileName.Length);

    }

    public static void TrimAutoSave()
    {
        // The file is deleted only if it exists, ends in .btngo, has _autosave in its path and its
        // text contains ProjectHolder, so other files at that path are left alone.
        if(autoSavePath != null && autoSavePath != string.Empty && System.IO.File.Exists(autoSavePath) && autoSavePath.EndsWith(".btngo") && autoSavePath.Contains("_autosave"))
        {
            StreamReader reader = new StreamReader(autoSavePath);
            var text = reader.ReadToEnd();
            reader.Close();
            if (text.Contains("ProjectHolder"))
            {
                System.IO.File.Delete(autoSavePath); ;
            }
        }
        // Always cleared, so the next AutoSave chooses a new path.
        autoSavePath = string.Empty;
    }


    public static string GetAutoSavePath()
    {
        return autoSavePath;
    }
    

    public static void ExportAutoSave()
    {
        // Writes the in-memory autosave text to a user-chosen file and makes that file the
        // autosave target for later autosaves.
        Action<string> onSave = delegate (string returnedPath)
        {
            if (returnedPath == string.Empty)//canceled
            {
                return;
            }
            StreamWriter writer = new StreamWriter(returnedPath, false, System.Text.Encoding.UTF8, 65536);
            writer.WriteLine(autoSave);
            writer.Close();
            autoSavePath = returnedPath;
        };
        FileBrowserSingleton.Instance.SaveFile("Untitled_autosave", "btngo", onSave);
    }

    public static bool HasAutosave()
    {
        return autoSave != null && autoSave != string.Empty;
    }

    public static void OpenAProject()
    {
        Action<string> onOpen = delegate (string openPath)
        {
            // An empty path means the dialog was canceled and nothing is loaded.
            if (openPath != string.Empty)
                DeserializeProjectFromPath(openPath);
        };
        if (openedFilePath == string.Empty)
            FileBrowserSingleton.Instance.OpenFile("btngo", onOpen);
        else
            FileBrowserSingleton.Instance.OpenFile("Open File", openedFilePath, "project", new ExtensionFilter("Bottango Project File", extensions), onOpen);
    }

    public static void DeserializeProjectFromPath(string filePathOfProject)
    {
        // A missing file shows a modal and leaves the current project untouched.
        if (!File.Exists(filePathOfProject))
        {
            var genericModalData = new GenericModalData("File Missing", $"The selected file does not exist and can't be opened");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
            return;
        }

        //Read json from file
        StreamReader reader = new StreamReader(filePathOfProject);
        string json = reader.ReadToEnd();
        reader.Close();

        DeserializeProjectFromJson(json, filePathOfProject, null, false);
    }

    public static void DeserializeFromResourcesJSON(string jsonFileName, string userFacingFileName)
    {
        // Loads from a Unity resource, so the project has no file path; the user-facing name
        // replaces the file name, and this is the only path that offers a previous Bolt
        // calibration.
        DeserializeProjectFromJson(Resources.Load<TextAsset>(jsonFileName).text, string.Empty, userFacingFileName, true);
    }

    public static ProjectHolder GenerateProjectHolderFromJson(string Json)
    {
        SetSettings();

        try
        {
            JObject json = JObject.Parse(Json);
            // A file with no version field is treated as version 1.
            string saveVersion = json.Value<string>(SAVE_VERSION_KEY) ?? "1";

            int saveAsInt = 0;
            // If the version is not a number, saveAsInt stays 0 and the legacy converter is chosen
            // with the pre0 key.
            bool validVersionParse = int.TryParse(saveVersion, out saveAsInt);

            if (!validVersionParse)
            {//pre0
                CalveVan.Utils.Log("Unable to parse version of file, starting at pre0", LogLevel.Info);
                saveVersion = "pre0";
            }
            // Files older than 12 are upgraded recursively, then stamped 12 so the versioned
            // converter applies the remaining migrations; e.g. version 7 is upconverted, stamped
            // 12, then migrated to 13 and 14 during deserialization.
            if(saveAsInt < 12)
            {
                //I understand that this perhaps should be done lazily, but given the website output shape because presented as json, there's not an easy way to do this.
                //if it proves to be a performance problem, we can optimize this
                VersionConverterFactory.GetVersonConverter(saveVersion).UpconvertRecursive(json);
                json[SAVE_VERSION_KEY] = "12";
            }

            ProjectHolder legacyProjectHolder = JsonConvert.DeserializeObject<ProjectHolder>(json.ToString(), settings);
            // Only a numeric version is recorded, so pre0 files never trigger the preview-build
            // warning.
            if (validVersionParse) { legacyProjectHolder.deserializedSaveVersion = saveAsInt; }


            // Versions 8 and below, including pre0 as 0, get an extra legacy post-processing pass
            // after deserialization.
            if (saveAsInt <= 8)
            {
                new CombinedLegacyPostProcessor().Run(legacyProjectHolder, saveAsInt);
            }

            return legacyProjectHolder;
        }
        catch (Exception e)
        {
            GenericModalData genericModalData = new GenericModalData("Invalid File", $"This file cannot be read: {e.Message}");
            Debug.Log(e);
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
            return null;
        }

    }

    static void DeserializeProjectFromJson(string Json, string filePathOfProject, string overrideFileName = null, bool checkBoltCalibration = false)
    {
        //set the settings for reading / writing
        //raises event if settings are broken
        SetSettings();

        string prevOpenedFilePath = openedFilePath;
        ProjectHolder proj = null;

        try
        {
            //holds whatever was in the serialized file
            openedFilePath = filePathOfProject;
            proj = GenerateProjectHolderFromJson(Json);

            if (proj == null)
            {
                string bpath = PlayerPrefsHelper.GetSingleTagForKey("DefaultLaunchProject");
                // If the file that failed is the stored default launch project, that default is
                // cleared.
                if (bpath != string.Empty && openedFilePath == bpath)
                {
                    CalveVan.Utils.Log("Clearing invalid default project.", LogLevel.Info);
                    PlayerPrefsHelper.ResetKey("DefaultLaunchProject");
                }
                CalveVan.Utils.Log("Unable to create project holder from json.", LogLevel.Info);
                openedFilePath = prevOpenedFilePath;
                return;
            }

        }
        catch
        {
            openedFilePath = prevOpenedFilePath;
            
            return;
        }
        
        //sanitize the project
        bool needsSotreSave = false;
        // Sanitize returns true when it repaired something; the project is then marked dirty after
        // loading so the user is prompted to save.
        if (proj.Sanitize())
        {
            GenericModalData genericModalData = new GenericModalData("Corrupt Project File Fixed", $"A fixable error was detected in your project file. We have fixed the error, but you should backup your project file before saving any changes.");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
            needsSotreSave = true;
        }
        //clear all parts on the screen and visuals
        ClearProject();

        openedFilePath = filePathOfProject;

        // In preview builds, a numeric save version other than the current one shows a backup
        // warning.
        if(AppVersionState.Instance.versionState == AppVersionState.VersionState.Preview && proj.deserializedSaveVersion.HasValue && proj.deserializedSaveVersion != CURRENT_SAVE_VERSION)
        {
            GenericModalData genericModalData = new GenericModalData("Back Up Your File", $"Heads Up! You are opening a project from a previous version of Bottango in this preview build. Because preview builds can be unstable, it's best to back up your project file before saving any changes.");
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
        }

        //deserialize, create,and assemble the imported custom models
        //actually a callback so they finish loading before the rest of the project
        CustomModelManager.Instance.RecieveDeserializedMedia(proj.importedModels);

        // Everything else is restored in this callback, after all imported models have loaded.
        CustomModelManager.Instance.LoadAllUnloadedModels(() =>
        {
            ProjectDefaults.Instance.SetDefaults(proj.projectDefaults);

            //set up the controllers
            SerialCommsManager.Instance.InitAsRestore(proj.serialControllerMetaDatas);

            //deserialize, and assemble the parts
            for (int i = 0; i < proj.parts.Count; i++)
            {
                //root parent holders are have null parent and sibling index is their list index
                DeserializePartHolder(proj.parts[i], null, i);
            }

            //deserialize, add, and assemble the non part media
            for (int i = 0; i < proj.mediaEffectors.Count; i++)
            {
                MediaManager.Instance.RestoreMediaEffector(proj.mediaEffectors[i], true);
            }

            //validate the effectors for all the controllers, to remove any unused effectors (for example if a part was deleted but the effector did not get saved)
            foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
            {
                SerialCommsManager.Instance.GetMetaDataForController(controller).ValidateEffectors();
            }

            // Clips are only assigned when at least one exists, and the first one becomes the
            // selected clip.
            if (proj.animationClips.Count > 0)
            {
                AnimationManager.Instance.animationClips = proj.animationClips;
                AnimationManager.Instance.selectedAnimationClip = proj.animationClips[0];
                foreach (BotAnimationClip clip in proj.animationClips)
                {
                    clip.InitAsRestored();
                }
            }

            ControlSchemeManager.Instance.RestoreControlSchemes(proj.controlSchemes);

            string projectNameForPass = Path.GetFileNameWithoutExtension(openedFilePath);

            // Resource-loaded projects have an empty path, so the override supplies the name shown
            // in the UI.
            if (overrideFileName != null)
            {
                projectNameForPass = overrideFileName;
            }

            if (ProjectDefaults.Instance.BoltProject)
            {
                BoltProjectUpconvertUtility.Upconvert();

                var serializedCalibrationPreference = ProjectDefaults.Instance.GetSerializedBoltCalibrationPreference();
                // The calibration offer is shown only when a stored preference exists and the
                // project came from resources; the modal's action applies it.
                if(serializedCalibrationPreference != null && checkBoltCalibration)
                {
                    var genericModalData = new GenericModalData("Restore Previous Calibration?",
                            $"You've previously calibrated a kit of the same kind before. " +
                            $"Would you like to apply that previous calibration to this project?",
                            () => {
                                serializedCalibrationPreference.Apply();
                            });
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
                }
            }

            ProjectDefaults.Instance.defaults.Validate();

            EventsManager.Instance.SendEvent(new UIEvent_FileOpened(projectNameForPass));
            LogManager.Instance.Log("--- PROJECT LOAD ---", 0L, null, LogLevel.Info);
            // Only projects opened from a file are added to the recent list.
            if (openedFilePath != string.Empty && openedFilePath != null)
            {
                AddRecentItem(openedFilePath);
            }

        });

        // Runs right after the load is started, so the dirty state set here is not reset by the
        // earlier ClearProject.
        if (needsSotreSave)
        {
            SetSaveStateDirty();
        }
    }

    public static void ClearProject()
    {
        // Movement is stopped before the managers are cleared.
        MovementManager.Instance.Stop();
        PartDepot.Instance.Clear();
        AnimationManager.Instance.Clear();
        MediaManager.Instance.Clear();
        SerialCommsManager.Instance.Clear();

        _unsavedChanges = false;
        openedFilePath = string.Empty;

        // After clearing, the app is always back in Configure mode with an empty selection and no
        // file path.
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);

        StudioSelectionManager.Instance.Clear();
        EventsManager.Instance.SendEvent(new UIEvent_ClearForFileOpening());
        LogManager.Instance.Log("--- PROJECT CLEAR ---", 0L, null, LogLevel.Info);
    }

    private static ProjectHolder GenerateProjectHolderForProject()
    {
        ProjectHolder proj = new ProjectHolder();

        proj.importedModels = CustomModelManager.Instance.customModelMedias;

        //save the parts
        List<Part> parts = PartDepot.Instance.GetTopLevelParts();
        foreach (Part part in parts)
        {
            PartHolder ph = new PartHolder(part);
            proj.parts.Add(ph);
        }

        //save the non part media
        proj.mediaEffectors = MediaManager.Instance.mediaEffectors;

        //save the animations
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            // Each clip is prepared before it is added to the holder.
            clip.PrepareForSerialization();
        }

        proj.animationClips.AddRange(AnimationManager.Instance.animationClips);

        //save the controllers
        foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            proj.serialControllerMetaDatas.Add(SerialCommsManager.Instance.GetMetaDataForController(controller));
        }


        proj.controlSchemes = new List<ControlScheme>();
        proj.controlSchemes.AddRange(ControlSchemeManager.Instance.controlSchemes);


        //all other saved project data
        proj.projectDefaults.Validate();
        proj.projectDefaults = ProjectDefaults.Instance.defaults;


        // Always stamped with the current save version as text, along with the running app
        // version.
        proj.saveVersion = CURRENT_SAVE_VERSION.ToString();
        proj.bottangoVersion = Application.version;

        return proj;
    }

    /// <summary>
    /// Restores a part and then its children depth-first; each child's sibling index is its
    /// position in the parent's children list.
    /// </summary>
    private static void DeserializePartHolder(PartHolder partHolder, PartHolder parentParthold, int siblingIndex)
    {
        //create the parts necessary
        Part part = partHolder.part;
        //add them to the depot, add children then hide if needed
        PartSpawner.Instance.Restore(part, parentParthold == null ? null : parentParthold.part, siblingIndex);

        //recursively go down to children
        for (int i = 0; i < partHolder.children.Count; i++)
        {
            DeserializePartHolder(partHolder.children[i], partHolder, i);
        }
    }

    public class RecentProjects
    {
        /// <summary>
        /// The recent list never holds more than 15 paths.
        /// </summary>
        private const int MAX_PROJECTS = 15;

        public List<string> recentItems = new List<string>();

        public RecentProjects() { }

        public void AddProject(string project)
        {
            // When the list is full the oldest entry is dropped before the duplicate check; e.g.
            // 15 entries with the path at index 3 become 14, then 13, then 14 with the path moved
            // to the front.
            if (recentItems.Count >= MAX_PROJECTS)
            {
                recentItems.RemoveAt(recentItems.Count - 1);
            }

            if (recentItems.Contains(project))
            {
                recentItems.Remove(project);
            }

            recentItems.Insert(0, project);
        }

        public void Validate()
        {
            // Missing files are collected first and removed afterwards, since removing inside the
            // foreach would invalidate the enumerator.
            List<string> toRemove = new List<string>();
            foreach (var item in recentItems)
            {
                if (!File.Exists(item))
                {
                    toRemove.Add(item);
                }
            }
            foreach (var item in toRemove)
            {
                recentItems.Remove(item);
            }
        }
    }

    public static RecentProjects GetRecentProjects()
    {
        // The stored list is pruned of missing files and written back; when nothing is stored, a
        // new empty list is returned without saving it.
        RecentProjects recent = PlayerPrefsHelper.GetObjectForKey<RecentProjects>("RecentItems");
        if (recent != null)
        {
            recent.Validate();
            PlayerPrefsHelper.SetObjectForKey("RecentItems", recent);
            return recent;
        }

        return new RecentProjects();
    }

    public static void ClearRecentProjects()
    {
        PlayerPrefsHelper.ResetKey("RecentItems");
    }

    static void AddRecentItem(string path)
    {
        RecentProjects recentItems = GetRecentProjects();
        recentItems.AddProject(path);
        PlayerPrefsHelper.SetObjectForKey("RecentItems", recentItems);
    }

    /// <summary>
    /// Marks the project as having unsaved changes and notifies the UI; FinalizeSave and
    /// ClearProject reset the flag.
    /// </summary>
    public static void SetSaveStateDirty()
    {
        _unsavedChanges = true;
        EventsManager.Instance.SendEvent(new UIEvent_SaveStateDirty());
    }

    static bool _unsavedChanges = false;
}
