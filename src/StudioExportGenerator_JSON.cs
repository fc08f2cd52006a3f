/*
 * Serialises the base generator's per-controller results into one JSON array, with an object per
 * controller holding its name, setup commands and animations. Save writes that array to
 * AnimationCommands.json in the chosen folder. It first asks through a modal when the file already
 * exists, then remembers a copy of the config and closes the export modal.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class StudioExportGenerator_JSON : AbstractBaseExportGenerator
{
    /// <summary>
    /// Array set by Build and written by WriteOutAndCloseJSON, with one object per controller.
    /// </summary>
    public JToken buildResultToken;

    /// <summary>
    /// Line breaks stay raw here, and Newtonsoft escapes them when the token is written out.
    /// </summary>
    protected override bool EscapeNewline => false;

    public override void Build(StudioExportConfig exportConfig)
    {
        base.Build(exportConfig);

        JArray exportedControllersToken = new JArray();
        foreach (var controller in buildResult.Keys)
        {
            var buildForController = buildResult[controller];
            AnimStrings setup = null;

            // The first setup entry is used. Each controller's results are expected to contain
            // one, because setup.data is read without a check.
            foreach (var item in buildForController)
            {
                if (item.isSetup)
                {
                    setup = item;
                    break;
                }
            }

            JObject controllerObject = new JObject();

            controllerObject.Add("Controller Name", controller.Name);
            JObject setupObject = new JObject();
            setupObject.Add("Controller Setup Commands", setup.data.ToString());
            controllerObject.Add("Setup", setupObject);

            JArray animationsForControllerToken = new JArray();
            // Animations keep buildResult order, and the setup entry is skipped.
            for (int a = 0; a < buildForController.Count; a++)
            {
                var item = buildForController[a];
                if (!item.isSetup)
                {
                    JObject anim = new JObject();
                    anim.Add("Animation Name", item.clip.name);
                    anim.Add("Animation Commands", item.data.ToString());
                    anim.Add("Animation Loop Commands", item.loop.ToString());

                    animationsForControllerToken.Add(anim);
                }
            }

            controllerObject.Add("Animations", animationsForControllerToken);
            exportedControllersToken.Add(controllerObject);
        }

        buildResultToken = exportedControllersToken;

    }



    public override void Save(string openedFilePath)
    {
        this.openedFilePath = openedFilePath;

        bool fileAlreadyExists = false;
        // The path is built by appending "/AnimationCommands.json" to the folder path.
        if (System.IO.File.Exists(openedFilePath + "/AnimationCommands.json"))
        {
            fileAlreadyExists = true;
        }

        if (fileAlreadyExists)
        {
            var modalData = new GenericModalData("Overwrite exported json?",
                "The selected directory contains exported json already. Would you like to overwrite the existing exported json?",
                () =>
                {
                    WriteOutAndCloseJSON();
                });

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
        }
        else
        {
            WriteOutAndCloseJSON();
        }
    }


    protected override void GenerateConfigString(AnimStrings anim)
    {
        // configString is left unset because the JSON output has no config section.
        return; //JSON does not provide configuration.
    }

    private void WriteOutAndCloseJSON()
    {
        // Opened with append set to false, so an existing file is overwritten.
        System.IO.StreamWriter writer = new System.IO.StreamWriter(openedFilePath + "/AnimationCommands.json", false);
        writer.WriteLine(this.buildResultToken.ToString());
        writer.Close();

        ProjectDefaults.Instance.defaults.lastExportedConfig = exportConfig.Clone();
        EventsManager.Instance.SendEvent(new UIEvent_HideExportModal());
    }
}
