/*
 * Turns the per-controller command strings from the base generator into one C++ source file per
 * controller, filled in from text templates loaded from Resources. Build caches the templates,
 * runs the base build, then assembles a CppResult for each controller. Save looks for earlier
 * exports and, if it finds any, shows a confirmation modal whose callback does the writing.
 * WriteOutAndClose writes straight into the chosen folder for a single controller, or into one
 * subfolder per controller when there are several. It also writes a readme, remembers a copy of
 * the config and closes the export modal.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class StudioExportGenerator_CPPCode : AbstractBaseExportGenerator
{
    /// <summary>
    /// Names of TextAsset resources loaded through Resources.Load.
    /// </summary>
    const string GENERATED_H_BASEFILE = "BASE_H_FILE";
    const string GENERATED_CPP_BASEFILE = "BASE_CPP_FILE";

    const string KEY_TEMPLATE = "KEY_TEMPLATE";
    const string ANIM_DATA_TEMPLATE = "ANIM_TEMPLATE";
    const string ANIM_DATA_LINE_TEMPLATE = "ANIM_DATA_LINE";
    const string ANIM_CONFIG_TEMPLATE = "ANIM_CONFIG_TEMPLATE";
    const string ANIM_SWITCH_TEMPLATE = "SWITCH_TEMPLATE";

    /// <summary>
    /// Name format of each clip's C++ config array: index 2 gives ANIM_2_CONFIG.
    /// </summary>
    const string CONFIG_ARRAY_NAME = "ANIM_{0}_CONFIG";

    const string FILE_NAME_H = "GeneratedCodeAnimations.h";
    const string FILE_NAME_CPP = "GeneratedCodeAnimations.cpp";

    /// <summary>
    /// A chunk closes once its length reaches this value, so a chunk can run past it by up to one
    /// line.
    /// </summary>
    private const int MAX_CHAR_COUNT = 15000;


    /// <summary>
    /// size is the total character count of the setup and animation command data, not the length of
    /// the finished file.
    /// </summary>
    public class CppResult
    {
        public string cppFile;
        public int size;
        public SerialController controller;
        public CppResult(string cppFile, int size, SerialController controller)
        {
            this.cppFile = cppFile;
            this.size = size;
            this.controller = controller;
        }
    }    

    /// <summary>
    /// Rebuilt on every Build, with one entry per controller in buildResult.
    /// </summary>
    public Dictionary<SerialController, CppResult> controllersToGeneratedCPP = new();
    private string hFile;

    protected override bool EscapeNewline => true;

    /// <summary>
    /// Template texts cached by Build. configTemplateString is the template GenerateConfigString
    /// formats with.
    /// </summary>
    private string animLineString = string.Empty;
    private string animTemplateString = string.Empty;
    private string configTemplateString = string.Empty;
    private string switchLineTemplate = string.Empty;

    /// <summary>
    /// Templates are loaded before base.Build. The header text is shared by every controller's
    /// output.
    /// </summary>
    public override void Build(StudioExportConfig exportConfig)
    {
        animLineString = (Resources.Load(ANIM_DATA_LINE_TEMPLATE) as TextAsset).text;
        animTemplateString = (Resources.Load(ANIM_DATA_TEMPLATE) as TextAsset).text;
        configTemplateString = (Resources.Load(ANIM_CONFIG_TEMPLATE) as TextAsset).text;
        switchLineTemplate = (Resources.Load(ANIM_SWITCH_TEMPLATE) as TextAsset).text;

        base.Build(exportConfig);

        var headerFile = (Resources.Load(GENERATED_H_BASEFILE) as TextAsset);
        hFile = headerFile.text;

        controllersToGeneratedCPP = new();
        foreach (var controller in this.buildResult.Keys)
        {
            controllersToGeneratedCPP.Add(controller, GenerateCPPFile(controller));
        }
    }

    /// <summary>
    /// Fills the base template's six placeholders, in order: clip keys, setup commands, animation
    /// data, the config-array list, switch cases and the clip count.
    /// </summary>
    private CppResult GenerateCPPFile(SerialController controller)
    {
        var buildForController = buildResult[controller];
        var selectedClips = exportConfig.GetSelectedClips();

        string baseFile = (Resources.Load(GENERATED_CPP_BASEFILE) as TextAsset).text;
        string keyTemplate = (Resources.Load(KEY_TEMPLATE) as TextAsset).text;

        string keySection = "";
        for (int a = 0; a < selectedClips.Count; a++)
        {
            // Each key line gets the clip's index and name. Lines are joined with newlines, with
            // none after the last.
            keySection += string.Format(keyTemplate, a, selectedClips[a].name);
            if (a < selectedClips.Count - 1)
            {
                keySection += "\n";
            }                
        }

        string setupString = string.Empty;
        // If more than one setup entry is present, the last one wins. Its length starts the size
        // count.
        int totalBuildSteps = 0;
        List<AnimStrings> animStrings = new();
        foreach (var animString in buildForController)
        {
            if (animString.isSetup)
            {
                setupString = animString.data.ToString();
                totalBuildSteps = setupString.Length;
            }
            else
            {
                animStrings.Add(animString);
            }
        }
  
        StringBuilder animSection = new StringBuilder();
        StringBuilder switchCaseSection = new StringBuilder();
        for (int clipCount = 0; clipCount < animStrings.Count; clipCount++)
        {
            var animString = animStrings[clipCount];
            string name = animString.clip.name;

            List<string> animChunks = new();
            string animData = animString.data.ToString();
            totalBuildSteps += animData.Length;
            // Lines are re-joined with a literal backslash and n, two characters, so the generated
            // C++ string literal holds escape sequences rather than real line breaks.
            string[] animLines = animData.Split('\n');
            StringBuilder tempAnimData = new StringBuilder();
            for (int a = 0; a < animLines.Length; a++)
            {
                tempAnimData.Append(animLines[a]);
                tempAnimData.Append(@"\n");
                if (tempAnimData.Length >= MAX_CHAR_COUNT)
                {
                    animChunks.Add(tempAnimData.ToString());
                    tempAnimData.Clear();
                }
            }
            if (tempAnimData.Length > 0)
                animChunks.Add(tempAnimData.ToString());

            StringBuilder chunkSection = new StringBuilder();
            StringBuilder chunkSectionNames = new StringBuilder();
            for (int a = 0; a < animChunks.Count; a++)
            {
                // Each chunk becomes ANIM_{clip}_DATA{chunk} through the line template. For two
                // chunks the names list reads "ANIM_0_DATA0, ANIM_0_DATA1".
                chunkSection.Append(string.Format(animLineString, clipCount.ToString(), a.ToString(), animChunks[a]));
                chunkSectionNames.Append($"ANIM_{clipCount}_DATA{a}");
                if (a < animChunks.Count - 1)
                {
                    chunkSection.Append('\n');
                    chunkSectionNames.Append(", ");
                }
            }            

            // The name comes from selectedClips at the same index, so the animation entries are
            // read in selected-clip order.
            var fullAnim = string.Format(animTemplateString, clipCount, selectedClips[clipCount].name, chunkSection, chunkSectionNames, animString.loop.ToString(), animString.configString);
            animSection.Append(fullAnim);
            // Each switch line receives the clip index and its chunk count.
            switchCaseSection.Append(string.Format(switchLineTemplate, clipCount, animChunks.Count));
        }

        // Example: three clips give "{ANIM_0_CONFIG, ANIM_1_CONFIG, ANIM_2_CONFIG}".
        string clipConfigs = "{";
        for (int a = 0; a < selectedClips.Count; a++)
        {
            clipConfigs += string.Format(CONFIG_ARRAY_NAME, a);
            if (a < selectedClips.Count - 1)
            {
                clipConfigs += ", ";
            }
        }
        clipConfigs += "}";

        string resultFile = string.Format(baseFile,
            keySection, setupString, animSection.ToString(), clipConfigs, switchCaseSection.ToString(),
            selectedClips.Count);

        var ret = new CppResult(resultFile, totalBuildSteps, controller);

        return ret;
    }    


    protected override void GenerateConfigString(AnimStrings anim)
    {
        // The config options become the format arguments. The template's placeholders must not
        // reference more arguments than there are options, or string.Format throws a
        // FormatException.
        object[] args = anim.configOptions.Cast<object>().ToArray();
        anim.configString = string.Format(configTemplateString, args);
    }


    /// <summary>
    /// With several controllers it checks each controller's subfolder, named by
    /// GetUniqueControllerNames. Finding either the .h or the .cpp file is enough to ask before
    /// overwriting.
    /// </summary>
    public override void Save(string openedFilePath)
    {
        this.openedFilePath = openedFilePath;

        bool fileAlreadyExists = false;
        if (controllersToGeneratedCPP.Count > 1)
        {
            var controllers = controllersToGeneratedCPP.Keys.ToList(); //need to preserve list order
            var controllerNames = StudioExport.GetUniqueControllerNames(controllers);

            for (int a = 0; a < controllers.Count; a++)
            {
                var filePath = System.IO.Path.Combine(openedFilePath, controllerNames[a], FILE_NAME_H);
                var filePath2 = System.IO.Path.Combine(openedFilePath, controllerNames[a], FILE_NAME_CPP);
                if (File.Exists(filePath) || File.Exists(filePath2))
                {
                    fileAlreadyExists = true;
                }
            }
        }
        else
        {
            var filePath = System.IO.Path.Combine(openedFilePath, FILE_NAME_H);
            var filePath2 = System.IO.Path.Combine(openedFilePath, FILE_NAME_CPP);
            if (File.Exists(filePath) || File.Exists(filePath2))
            {
                fileAlreadyExists = true;
            }
        }
        


        if (fileAlreadyExists)
        {
            var modalData = new GenericModalData("Overwrite exported Code?",
                "The selected directory contains exported code already. Would you like to overwrite the existing exported code?",
                () =>
                {
                    WriteOutAndClose();
                });

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }
        else
        {
            WriteOutAndClose();
        }
    }

    /// <summary>
    /// Every file is opened with append set to false, so existing exports are overwritten. The
    /// readme always goes in the chosen folder, even when code goes into subfolders.
    /// </summary>
    private void WriteOutAndClose()
    {
        var controllers = controllersToGeneratedCPP.Keys.ToList(); //need to preserve list order
        if (controllersToGeneratedCPP.Count > 1)
        {
            var controllerNames = StudioExport.GetUniqueControllerNames(controllers);

            for (int a = 0; a < controllers.Count; a++)
            {
                var directoryPath = System.IO.Path.Combine(openedFilePath, controllerNames[a]);
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                System.IO.StreamWriter writerHeader = new System.IO.StreamWriter(System.IO.Path.Combine(directoryPath, FILE_NAME_H), false);
                writerHeader.WriteLine(this.hFile);
                writerHeader.Close();

                System.IO.StreamWriter writerCPP = new System.IO.StreamWriter(System.IO.Path.Combine(directoryPath, FILE_NAME_CPP), false);
                writerCPP.WriteLine(controllersToGeneratedCPP[controllers[a]].cppFile);
                writerCPP.Close();
            }
        }
        else
        {
            System.IO.StreamWriter writerHeader = new System.IO.StreamWriter(System.IO.Path.Combine(openedFilePath, FILE_NAME_H), false);
            writerHeader.WriteLine(this.hFile);
            writerHeader.Close();

            System.IO.StreamWriter writerCPP = new System.IO.StreamWriter(System.IO.Path.Combine(openedFilePath, FILE_NAME_CPP), false);
            writerCPP.WriteLine(controllersToGeneratedCPP[controllers[0]].cppFile);
            writerCPP.Close();
        }

        System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.Path.Combine(openedFilePath, "HowToUseThisCode.txt"), false);
        var readmeAsset = Resources.Load("GeneratedCodeReadMe") as TextAsset;
        writer.WriteLine(readmeAsset.text);
        writer.Close();

        // A copy is stored so that later edits to the live config do not change the remembered
        // export.
        ProjectDefaults.Instance.defaults.lastExportedConfig = exportConfig.Clone();
        EventsManager.Instance.SendEvent(new UIEvent_HideExportModal());
    }
}
