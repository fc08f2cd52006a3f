/*
 * Holds a whole project for JSON serialization: imported models, part trees, media effectors,
 * animation clips, defaults, serial controller metadata and control schemes. Sanitize walks these
 * after loading. It flattens every part tree into one list and lets each part check itself first.
 * It then checks serial metadata against all hardware effectors (parts plus media effectors),
 * control schemes against the parts, and animation clips against all animatables (animatable parts
 * plus media effectors). It reports whether any of those checks found a problem.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class ProjectHolder
{
    public string saveVersion;
    public string bottangoVersion;
    [JsonIgnore]
    public int? deserializedSaveVersion = null; //will only have a value if it was deserialized

    public List<CustomModelMedia> importedModels = new List<CustomModelMedia>();
    public List<PartHolder> parts = new List<PartHolder>();
    public List<BotMediaEffector> mediaEffectors = new List<BotMediaEffector>();
    public List<BotAnimationClip> animationClips = new List<BotAnimationClip>();
    public ProjectDefaults.Defaults projectDefaults = new ProjectDefaults.Defaults();

    public List<SerialControllerMetaData> serialControllerMetaDatas = new List<SerialControllerMetaData>();
    public List<ControlScheme> controlSchemes = new List<ControlScheme>();

    /// <summary>
    /// Convert all hardware configurations to the latest version, assigns new parts from the loaded data,
    /// and asks for serial controllers to try and reconnect
    /// </summary>
    public bool Sanitize()
    {
        //gather our lists of parts into a collections
        bool somethingWasWrong = false;
        // Shadows the field of the same name: the field holds holders, while this flat list gets
        // each holder's part followed by the parts of all its descendant holders.
        List<Part> parts = new List<Part>();
        foreach (PartHolder partHolder in this.parts)
        {
            parts.Add(partHolder.part);
            foreach (PartHolder child in partHolder.GetAllChildHoldersRecursiveNoReinitializationOfHolder())
            {
                parts.Add(child.part);
            }
        }

        // fix our configurations
        List<IHardwareEffector> allHardwareEffectors = new List<IHardwareEffector>();
        foreach (Part part in parts)
        {
            if (part is IHardwareEffector)
                allHardwareEffectors.Add(part as IHardwareEffector);

            // Each part is checked against the complete flat list and the clips, so its check sees
            // every part, not only its own subtree.
            if (part.Sanitize(parts, animationClips))
                somethingWasWrong = true;
        }

        // Media effectors join the hardware effector list so serial metadata is checked against
        // them as well as against hardware parts.
        allHardwareEffectors.AddRange(mediaEffectors);

        // fixs our serial controller metadata
        foreach (SerialControllerMetaData soMetadata in serialControllerMetaDatas)
        {
            if (soMetadata.Sanitize(allHardwareEffectors))
                somethingWasWrong = true;
        }

        // fix our control schemes
        foreach (ControlScheme controlScheme in controlSchemes)
        {
            if (controlScheme.Sanitize(parts))
                somethingWasWrong = true;
        }

        // fix our animations
        List<IAnimatable> allAnimatables = new List<IAnimatable>();
        foreach (Part part in parts)
        {
            if (part is IAnimatable)
                allAnimatables.Add(part as IAnimatable);
        }
        foreach (BotMediaEffector effector in mediaEffectors)
        {
            allAnimatables.Add(effector);
        }

        foreach (BotAnimationClip clip in animationClips)
            if (clip.Sanitize(allAnimatables))
                somethingWasWrong = true;

        // True when any part, metadata, scheme or clip reported a problem; every one of them is
        // still checked after the first does.
        return somethingWasWrong;
    }
}
