using System;
using System.Collections.Generic;
using System.Linq;
using CalveVan;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;
using static StudioExport;

/// <summary>
/// Builds one list per output controller. Index 0 is the setup entry, followed by one entry per
/// selected clip in GetSelectedClips order. Relay peers have their entries merged into their
/// bridge's list.
/// </summary>
public abstract class AbstractBaseExportGenerator : IStudioExportGenerator
{
    protected AbstractBaseExportGenerator() { }

    /// <summary>
    /// Keys are only bridges and non-peer controllers. A peer's output lives in its bridge's list.
    /// </summary>
    protected Dictionary<SerialController, List<AnimStrings>> buildResult = new Dictionary<SerialController, List<AnimStrings>>();

    protected Dictionary<SerialController, List<IHardwareEffector>> controllersToEffectors = new Dictionary<SerialController, List<IHardwareEffector>>();
    protected Dictionary<SerialController, SerialController> peerToBridge = new Dictionary<SerialController, SerialController>();
    protected Dictionary<SerialController, Dictionary<SerialController, int>> bridgesToPeersWithIds = new Dictionary<SerialController, Dictionary<SerialController, int>>();

    protected List<SerialController> controllersToProcessInOrder = new List<SerialController>();

    protected string openedFilePath;

    protected StudioExportConfig exportConfig;

    protected abstract bool EscapeNewline { get; }

    public abstract void Save(string openedFilePath);


    /// <summary>
    /// Expects a fresh instance. A second call would find buildResult already keyed, and Add would
    /// throw.
    /// </summary>
    public virtual void Build(StudioExportConfig exportConfig)
    {
        this.exportConfig = exportConfig;
        SetupDictionaries();

        List<BotAnimationClip> selectedClips = exportConfig.GetSelectedClips();

        foreach (SerialController controllerToProcess in controllersToProcessInOrder)
        {
            List<AnimStrings> strings = new List<AnimStrings>();
            strings.Add(GetSetupAnimStringsForController(controllerToProcess));

            for (int i = 0; i < selectedClips.Count; i++)
            {
                strings.Add(GetAnimationAnimStringsForController(controllerToProcess, selectedClips[i]));
            }

            // Relies on controllersToProcessInOrder listing bridges first, so buildResult[bridge]
            // already exists here.
            if (peerToBridge.ContainsKey(controllerToProcess))
            {
                // this is a peer controller, so it will share a build result with its bridge
                SerialController bridge = peerToBridge[controllerToProcess];

                List<AnimStrings> bridgeList = buildResult[bridge];
                foreach (AnimStrings animString in strings)
                {
                    // A setup entry matches the bridge's setup entry, and a clip entry matches by
                    // clip reference.
                    AnimStrings runningToEdit = null;
                    foreach (var running in bridgeList)
                    {
                        if ((animString.isSetup && running.isSetup)
                            || (!animString.isSetup
                                && !running.isSetup
                                && animString.clip == running.clip
                            ))
                        {
                            runningToEdit = running;
                            break;
                        }
                    }

                    if (runningToEdit != null)
                    {
                        // Only data and loop are merged, so the bridge's configOptions and
                        // configString stand for the combined entry.
                        runningToEdit.data.Merge(animString.data);

                        if (!animString.isSetup)
                        {
                            // Setup entries never get a loop, so loop is merged only for clip
                            // entries.
                            runningToEdit.loop.Merge(animString.loop);
                        }
                    }
                    else
                    {
                        buildResult[bridge].Add(animString);
                    }

                }
            }
            else
            {
                buildResult.Add(controllerToProcess, strings);
            }
        }
    }

    protected void SetupDictionaries()
    {
        // Peer ids per bridge start at 0 and follow the order each peer is first met among the
        // selected effectors. With effectors from peers A, A, B under bridge X, A gets 0 and B
        // gets 1.
        Dictionary<SerialController, int> bridgesToNextId = new Dictionary<SerialController, int>();

        // based on the selected effectors, get the serial controllers sorted
        foreach (IHardwareEffector effector in exportConfig.selectedEffectors)
        {
            SerialController parentController = SerialCommsManager.Instance.GetControllerForHardwareEffector(effector);
            if (parentController != null)
            {
                SerialControllerMetaData metaData = SerialCommsManager.Instance.GetMetaDataForController(parentController);

                if (metaData.IsRelayPeer())
                {
                    // Peer!  This should be a bridge so let's map it
                    SerialController bridgeController = metaData.GetBridgeController();

                    if (bridgeController != null)
                    {
                        if (!peerToBridge.ContainsKey(parentController))
                        {
                            peerToBridge.Add(parentController, bridgeController);
                        }

                        // setup for commands
                        if (!controllersToEffectors.ContainsKey(bridgeController))
                        {
                            // The bridge gets an entry even when none of its own effectors are
                            // selected, so it still gets a setup string and is processed.
                            controllersToEffectors.Add(bridgeController, new List<IHardwareEffector>());
                        }

                        // setup the incremental id for this peer to bridge mapping
                        if (!bridgesToNextId.ContainsKey(bridgeController))
                        {
                            bridgesToNextId.Add(bridgeController, 0);
                        }

                        // setup the mapping to the incremental id
                        if (!bridgesToPeersWithIds.ContainsKey(bridgeController))
                        {
                            bridgesToPeersWithIds.Add(bridgeController, new Dictionary<SerialController, int>());
                        }
                        
                        int idForPeer = bridgesToNextId[bridgeController];

                        Dictionary<SerialController, int> peersToIds = bridgesToPeersWithIds[bridgeController];
                        if (peersToIds.ContainsKey(parentController))
                        {
                            if(peersToIds[parentController] != idForPeer)
                            {
                                CalveVan.Utils.Log("Got a different id for a peer while exporting...", LogLevel.Warning);
                            }
                        }
                        else
                        {
                            peersToIds.Add(parentController, idForPeer);
                            bridgesToNextId[bridgeController] = idForPeer + 1;

                        }
                    }
                }

                // generate a list of the effectors for each serial controller
                if (!controllersToEffectors.ContainsKey(parentController))
                {
                    controllersToEffectors.Add(parentController, new List<IHardwareEffector>());
                }
                // Duplicate effectors are ignored.
                if (!controllersToEffectors[parentController].Contains(effector))
                {
                    controllersToEffectors[parentController].Add(effector);
                }
            }
        }


        // set the ORDER of operations for the controllers by bridges first so when the peers check, they can update the string from their bridge

        // so first add the bridges
        foreach (var bridge in bridgesToPeersWithIds.Keys)
        {
            // Bridges go first so their buildResult entry exists before any peer merges into it.
            if (!controllersToProcessInOrder.Contains(bridge))
            {
                controllersToProcessInOrder.Add(bridge);
            }
        }

        // now add the actual controllers in any order
        foreach (var controller in controllersToEffectors.Keys)
        {
            if (!controllersToProcessInOrder.Contains(controller))
            {
                controllersToProcessInOrder.Add(controller);
            }
        }
    }

    protected AnimStrings GetSetupAnimStringsForController(SerialController controller)
    {
        AnimationExportDataResultContainer setupString;
        // A bridge gets the full peer-id map. A peer gets that same map plus its bridge. A plain
        // controller gets neither.
        if (bridgesToPeersWithIds.ContainsKey(controller))
        {
            Dictionary<SerialController, int> bridgesToPeers = bridgesToPeersWithIds[controller];

            setupString = StudioExport.GetSetupCommandString(exportConfig, controllersToEffectors, controller, EscapeNewline, bridgesToPeers);
        }
        else if (peerToBridge.ContainsKey(controller))
        {
            SerialController bridge = peerToBridge[controller];
            Dictionary<SerialController, int> bridgesToPeers = bridgesToPeersWithIds[bridge];

            setupString = StudioExport.GetSetupCommandString(exportConfig, controllersToEffectors, controller, EscapeNewline, bridgesToPeers, bridge);
        }
        else
        {
            setupString = StudioExport.GetSetupCommandString(exportConfig, controllersToEffectors, controller, EscapeNewline);
        }

        return new AnimStrings
        {
            isSetup = true,
            data = setupString,
        };
    }


    protected AnimStrings GetAnimationAnimStringsForController(SerialController controller, BotAnimationClip clip)
    {
        AnimStrings strings = new AnimStrings();
        strings.isSetup = false;

        // first translate all commands, finding any non-bridged peer and using the array id for them
        if (peerToBridge.ContainsKey(controller))
        {
            SerialController bridge = peerToBridge[controller];

            // This is the id assigned to this peer in SetupDictionaries.
            int arrayIndex = bridgesToPeersWithIds[bridge][controller];

            strings.data = StudioExport.GetAnimationCommandString(clip, controllersToEffectors[controller], controller, EscapeNewline, arrayIndex, bridge);
            strings.loop = StudioExport.GetAnimationLoopCommandString(clip, controllersToEffectors[controller], controller, EscapeNewline, arrayIndex, bridge);
        }
        else
        {
            // since this is a normal controller, we don't need an array index and can reverse translate normally
            strings.data = StudioExport.GetAnimationCommandString(clip, controllersToEffectors[controller], controller, EscapeNewline);
            strings.loop = StudioExport.GetAnimationLoopCommandString(clip, controllersToEffectors[controller], controller, EscapeNewline);
        }

        strings.clip = clip;

        // build the config option strings
        StudioExportConfig.PlaybackClipSetting clipSettings = exportConfig.GetClipSettings(clip);
        // Cloned so the per-controller overrides below don't change the settings stored in
        // exportConfig.
        clipSettings = clipSettings.Clone();

        // BIG NOTE: temp override for names trigger buttons since these values are non-controller specific and might be different by board
        clipSettings.UpdateClipSettingsForNamedButtonToBaseValues(controller);

        clipSettings.ValidateForExport();

        if (clipSettings.triggerType == StudioExportConfig.PlaybackClipSetting.TriggerType.None)
        {
            // make sure the onslot is 255 (false) in this case, since it might have been set to true at some point while we tested an export
            clipSettings.ClearTriggerDataForNone();
        }


        // configOptions is positional: play on start, looped on start, idle, pin, looped, trigger
        // type, analog low, analog high. GenerateConfigString reads them in this order.
        strings.configOptions.Add(exportConfig.playOnStart && exportConfig.startingClip == clip           ? 1 : 0);      // play on start
        // Looped on start is set only when this clip is also the one played on start.
        strings.configOptions.Add(exportConfig.playOnStart && exportConfig.startingClip == clip && exportConfig.loopOnStart == true ? 1 : 0);      // looped on start
        strings.configOptions.Add((exportConfig.idleClip == clip)                                           ? 1 : 0);      // set as idle
        strings.configOptions.Add(clipSettings.pin);
        strings.configOptions.Add(clipSettings.loop                                                         ? 1 : 0);      // looped

        // Only PinHigh maps to 1 and Analog to 2. Every other trigger type, including PinLow and
        // NamedBoardButton, is written as 0.
        switch (clipSettings.triggerType)
        {
            case StudioExportConfig.PlaybackClipSetting.TriggerType.None:
                // set all trigger values to zero for None
                strings.configOptions.Add(0);      // trigger type (0 none, 1 pin high, 2 analog)
                break;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.PinHigh:
                strings.configOptions.Add(1);      // trigger type (0 none, 1 pin high, 2 analog)
                break;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.PinLow:
                strings.configOptions.Add(0);      // trigger type (0 none, 1 pin high, 2 analog)
                break;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.Analog:
                strings.configOptions.Add(2);      // trigger type (0 none, 1 pin high, 2 analog)
                break;
            case StudioExportConfig.PlaybackClipSetting.TriggerType.NamedBoardButton:
                strings.configOptions.Add(0);      // trigger type (0 none, 1 pin high, 2 analog)
                break;
            default:
                strings.configOptions.Add(0);      // trigger type (0 none, 1 pin high, 2 analog)
                break;
        }

        strings.configOptions.Add(clipSettings.analogLow);     // analog low
        strings.configOptions.Add(clipSettings.analogHigh);     // analog high

        // Subclasses turn configOptions into configString.
        GenerateConfigString(strings);

        return strings;
    }

    /// <summary>
    /// For setup entries, loop and clip stay null and configOptions stays empty.
    /// </summary>
    protected class AnimStrings
    {
        public AnimationExportDataResultContainer data;
        public AnimationExportDataResultContainer loop;
        public bool isSetup;
        public BotAnimationClip clip;
        public List<int> configOptions = new List<int>();
        public string configString = string.Empty;
    }

    protected abstract void GenerateConfigString(AnimStrings anim);
}
