/*
 * Brings the open project in line with a bundled template project chosen by the project's BoltKey.
 * The template's parts are indexed by name, and parts missing from the depot are spawned. Settings
 * are then copied onto existing parts with the same name: home transforms and sizes, reference
 * display types, motor signals, horn settings and joint offsets. After that, USB controllers set
 * to search are switched to the first available port, and Cogbrow video effectors get an audio
 * export path. Undo/redo is turned off before the first change.
 */
using System.Linq;
using CalveVan;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango;

public static class BoltProjectUpconvertUtility
{

    /// <summary>
    /// Runs top to bottom and can stop early at two points: when the stored revision already
    /// matches the key's template, or for early Maxwell revisions.
    /// </summary>
    public static void Upconvert()
    {
        string boltKey = ProjectDefaults.Instance.defaults.BoltKey;
        string fileName = string.Empty;
        // Each known key names a template asset and returns when the stored BoltProjectRev equals
        // that template's revision. For example, Cogbrow at rev "2" loads nothing and changes
        // nothing. A key matching no case leaves fileName empty.
        switch (boltKey)
        {
            case "Maxwell":
                fileName = "Maxwell Template";
                if (ProjectDefaults.Instance.defaults.BoltProjectRev == "6")
                {
                    return;
                }
                break;
            case "Cogbrow":
                fileName = "Cogbrow Template";
                if (ProjectDefaults.Instance.defaults.BoltProjectRev == "2")
                {
                    return;
                }
                break;
            case "Louie_p1":
                fileName = "Louie Template";
                if (ProjectDefaults.Instance.defaults.BoltProjectRev == "1")
                {
                    return;
                }
                break;
        }

        string boltProjectRev = ProjectDefaults.Instance.defaults.BoltProjectRev;


        // The template is parsed before the Maxwell revision check, so that check returns only
        // after this load.
        ProjectHolder templateProjectHolder = StudioSaveLoad.GenerateProjectHolderFromJson(UnityEngine.Resources.Load<TextAsset>(fileName).text);


        if (ProjectDefaults.Instance.defaults.BoltKey == "Maxwell")
        {
            // Maxwell projects at revision 1 or 2 leave here with the project untouched.
            if (boltProjectRev == "1" || boltProjectRev == "2")
            {
                //need to restructure maxwell head before rev3
                return;
            }
        }

        // Both dictionaries are filled together under the same name keys, so any name found in
        // partLookup can also be looked up in partHolderLookup. The first part with a given name
        // wins; later duplicates are only logged.
        var partLookup = new System.Collections.Generic.Dictionary<string, Part>();
        var partHolderLookup = new System.Collections.Generic.Dictionary<string, PartHolder>();
        foreach (var holder in templateProjectHolder.parts)
        {

            if (partLookup.ContainsKey(holder.part.Name))
            {
                Debug.LogWarning("Duplicate template project part name " + holder.part.Name);
            }
            else
            {
                partLookup.Add(holder.part.Name, holder.part);
                partHolderLookup.Add(holder.part.Name, holder);
            }

            // Descendants are added flat, so name lookups reach every level of the template
            // hierarchy, not just its roots.
            foreach (var child in holder.GetAllChildHoldersRecursiveNoReinitializationOfHolder())
            {
                if (partLookup.ContainsKey(child.part.Name))
                {
                    Debug.LogWarning("Duplicate template project part name " + child.part.Name);
                }
                else
                {
                    partLookup.Add(child.part.Name, child.part);
                    partHolderLookup.Add(child.part.Name, child);
                }
            }
        }

        StudioUndo.Instance.DisableUndoRedo();

        var supportedPartsToAdd = new System.Collections.Generic.List<PartHolder>();
        // A template name counts as present if any depot part has the same Name. Part type and
        // position in the hierarchy are ignored.
        foreach (var part in partLookup.Keys)
        {
            bool exist = false;
            foreach (var existingPart in PartDepot.Instance.GetAllParts())
            {
                if (existingPart.Name == part)
                {
                    exist = true;
                    break;
                }
            }
            if (!exist)
            {
                supportedPartsToAdd.Add(partHolderLookup[part]);
            }
        }

        // Missing parts whose ancestor is also missing are dropped here. For example, if both
        // "arm" and its child "hand" are missing, only the arm holder is passed to Restore.
        var partsToAdd = GetAllTopLevelPartsFromListOfParts(supportedPartsToAdd);

        PartSpawner.Instance.Restore(partsToAdd);

        //foreach part, if part name not found, add it to spawner. 
        //also if root part name not found, add it to spawner as a root

        //for each part in the template, set the global parameters, then
        //for motors, set min max home and 
        //for joints, set offset min offset max and motor conflict strategy / require rebalance call

        foreach (var depotPart in PartDepot.Instance.GetAllParts())
        {
            // Matching is by name only, so every depot part whose name is in the template takes
            // its home position, rotation and size, whatever its type.
            if (partLookup.ContainsKey(depotPart.Name))
            {
                //for all parts, we update the base transform
                depotPart.HomeLocalPosition = partLookup[depotPart.Name].HomeLocalPosition;
                depotPart.HomeLocalRotation = partLookup[depotPart.Name].HomeLocalRotation;
                depotPart.Size = partLookup[depotPart.Name].Size;
            }
        }

        foreach (var depotPart in PartDepot.Instance.GetParts<ReferenceMedia>())
        {
            if (partLookup.ContainsKey(depotPart.Name))
            {
                var templatePart = partLookup[depotPart.Name];
                // The type check covers a template part with the same name but a different type;
                // in that case the depot part is left alone.
                if (templatePart is ReferenceMedia)
                {
                    var referenceMedia = templatePart as ReferenceMedia;
                    depotPart.displayType = referenceMedia.displayType;
                }
            }
        }

        foreach (var depotMotor in PartDepot.Instance.GetParts<Motor>())
        {
            if (partLookup.ContainsKey(depotMotor.Name))
            {
                var templatePart = partLookup[depotMotor.Name];
                if (templatePart is Motor)
                {
                    var motor = templatePart as Motor;
                    // Each signal is the template value plus this motor's own calibration offset,
                    // and a null offset adds 0. For example, a template min of 1000 with an offset
                    // of 15 gives 1015, and a template home of 1500 gives 1515. The horn fields
                    // below are copied without any offset.
                    depotMotor.SetMinSignal(motor.GetMinSignal() + depotMotor.boltCalibrationOffset.GetValueOrDefault());
                    depotMotor.SetMaxSignal(motor.GetMaxSignal() + depotMotor.boltCalibrationOffset.GetValueOrDefault());
                    depotMotor.SetHomeSignal(motor.GetHomeSignal() + depotMotor.boltCalibrationOffset.GetValueOrDefault());
                    depotMotor.hornClockwise = motor.hornClockwise;
                    depotMotor.HornRange = motor.hornRange;
                    depotMotor.hornOffset = motor.hornOffset;
                }
            }
        }

        foreach (var depotJoint in PartDepot.Instance.GetParts<ArticulationJoint>())
        {
            if (partLookup.ContainsKey(depotJoint.Name))
            {
                var templatePart = partLookup[depotJoint.Name];
                if (templatePart is ArticulationJoint)
                {
                    var joint = templatePart as ArticulationJoint;
                    // Offsets change only when they differ, and they go through ModifyOffset
                    // rather than a plain field assignment.
                    if (depotJoint.offsetMin != joint.offsetMin)
                    {
                        depotJoint.ModifyOffset(joint.offsetMin, ArticulationJoint.OffsetType.Minimum);
                    }
                    if (depotJoint.offsetMax != joint.offsetMax)
                    {
                        depotJoint.ModifyOffset(joint.offsetMax, ArticulationJoint.OffsetType.Maximum);
                    }
                    // The conflict strategy is copied only when both joints have a motor link, and
                    // Reballance runs right after the strategy changes.
                    if (depotJoint.motorLink != null && joint.motorLink != null)
                    {
                        depotJoint.motorLink.conflictResolutionStrategy = joint.motorLink.conflictResolutionStrategy;
                        depotJoint.motorLink.Reballance();
                    }
                }
            }
        }

        //making sure that sd cards of we have usb port searching turned on we set to first available
        foreach (var controllerID in SerialCommsManager.Instance.GetAllControllers())
        {
            var metaData = SerialCommsManager.Instance.GetMetaDataForController(controllerID);
            // Controllers without port connection metadata are skipped. Only the Search strategy
            // is changed; any other strategy is kept.
            if (metaData.communicationTypeMetaData.portConnectionMetaData != null)
            {
                if (metaData.communicationTypeMetaData.portConnectionMetaData.portStrategy == USBPortConnectionMetaData.PortStrategy.Search)
                {
                    metaData.communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.FirstAvailable;
                }
            }
        }

        foreach (var bme in MediaManager.Instance.GetAllMediaEffectors())
        {
            // All four conditions must hold. Because the export path must still be null, running
            // this again does not replace a path that is already set.
            if (bme is BotVideoEffector &&
                bme.mediaPath.IsStreamingAsset &&
                ((BotVideoEffector)bme).videoAudioExportMediaPath == null &&
                ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow")
            {
                ((BotVideoEffector)bme).videoAudioExportMediaPath = new MediaPath("CogbrowSongAud.ogg", "BoltProjectAssets/pirate");
                bme.userSetIdentifier = "ballad";
            }
        }
    }

    /// <summary>
    /// Returns the listed holders that are not descendants of another listed holder, in list order.
    /// For each holder, it removes any of its descendants already kept and marks listed descendants
    /// as found, so a child listed before its parent is dropped later. For example, with [hand,
    /// arm] where hand is under arm, hand is kept first, then removed while arm is processed, and
    /// the result is [arm].
    /// </summary>
    private static System.Collections.Generic.List<PartHolder> GetAllTopLevelPartsFromListOfParts(System.Collections.Generic.List<PartHolder> parts)
    {
        var partTops = new System.Collections.Generic.List<PartHolder>();
        var foundOtherParts = new System.Collections.Generic.List<PartHolder>();

        foreach (var part in parts)
        {
            foreach (var child in part.GetAllChildHoldersRecursiveNoReinitializationOfHolder())
            {
                if (partTops.Contains(child))
                {
                    partTops.Remove(child);
                }
                if (parts.Contains(child))
                {
                    if (!foundOtherParts.Contains(child))
                    {
                        foundOtherParts.Add(child);
                    }
                }
            }
            if (!foundOtherParts.Contains(part))
            {
                partTops.Add(part);
            }
        }
        return partTops;
    }
    
}
