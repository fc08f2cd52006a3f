/*
 * Turns selected animation clips into serial command strings for hardware controllers, and builds
 * export generators chosen by format. GetDriversAndEffectorsForAnimations maps each controller to
 * the effectors the clips drive. GetSetupCommandString uses that map to emit register commands,
 * while GetAnimationCommandString and GetAnimationLoopCommandString emit curve commands through
 * GetStringForCurves. Each command string is stored in an AnimationExportDataResultContainer with
 * a start time and a force-at-start flag, and sorting puts forced setup lines first and the rest
 * in time order. SerialCommsManager.Instance supplies the controller metadata that all of these
 * steps read.
 */
using CalveVan;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;

public static class StudioExport { 
    /// <summary>
    /// One exported command line plus the two keys the container sorts it by.
    /// </summary>
    public class AnimationExportDataResult {
        /// <summary>
        /// Finished command text, already ending in either a real newline or the two characters
        /// backslash and n, depending on the escapeNewline argument of the method that built it.
        /// </summary>
        public string animationDataString;
        /// <summary>
        /// Sort key in milliseconds. Setup commands use 0, precached curves use their curve or
        /// group start, and sampled commands use the sample time.
        /// </summary>
        public long animationStartTime;
        /// <summary>
        /// When true, the entry sorts ahead of every unforced entry regardless of time. Only the
        /// relay registration lines in GetSetupCommandString set it.
        /// </summary>
        public bool forceAtStart;

        public AnimationExportDataResult(string dataString, long time, bool forceAtStart) {
            animationDataString = dataString;
            animationStartTime = time;
            this.forceAtStart = forceAtStart;
        }
    }

    /// <summary>
    /// Ordered collection of command lines for one controller. Callers merge containers and call
    /// ToString to get the final text.
    /// </summary>
    public class AnimationExportDataResultContainer {

        public List<AnimationExportDataResult> dataResults = new List<AnimationExportDataResult>();

        public void AddResult(string dataString, long time, bool forceAtStart) {
            dataResults.Add(new AnimationExportDataResult(dataString, time, forceAtStart));
        }

        /// <summary>
        /// Joins the strings in their current list order and adds no separator, because each entry
        /// already carries its own line ending. Sort first if time order is needed.
        /// </summary>
        public override string ToString() {
            string value = "";
            foreach (var dataResult in dataResults) {
                value += dataResult.animationDataString;
            }

            return value;
        }

        /// <summary>
        /// Appends the other container's entries without copying them, then re-sorts so that forced
        /// entries and time order hold across both sources.
        /// </summary>
        public void Merge(AnimationExportDataResultContainer mergeInContainer) {
            dataResults.AddRange(mergeInContainer.dataResults);
            Sort();
        }

        /// <summary>
        /// Forced entries come first, then ascending start time. List.Sort is not stable, so
        /// entries with equal keys, such as all setup commands at time 0, have no guaranteed
        /// relative order.
        /// </summary>
        public void Sort() {
            dataResults.Sort(delegate (AnimationExportDataResult a, AnimationExportDataResult b) {
                // if a is forced at start and b isnt then a is first
                if (a.forceAtStart && !b.forceAtStart)
                    return -1;

                // if b is forced at start and a isnt then b is first
                if (!a.forceAtStart && b.forceAtStart)
                    return 1;

                // sort normally
                return a.animationStartTime.CompareTo(b.animationStartTime);
            });
        }
    }


    /// <summary>
    /// Builds a map from each controller to the distinct effectors that the valid tracks of the
    /// given clips drive. Effectors with no controller, and Dynamixel effectors, are left out. A
    /// relay peer's bridge controller is added as a key with an empty list, so the bridge shows up
    /// in the export even when no clip drives it directly.
    /// </summary>
    public static Dictionary<SerialController, List<IHardwareEffector>> GetDriversAndEffectorsForAnimations(List<JalveVio.Bottango.Articulation.BotAnimationClip> animationClips) {
        var controllersToEffectors = new Dictionary<SerialController, List<IHardwareEffector>>();
        foreach (var animationClip in animationClips) {
            foreach (var animationTrack in animationClip.GetValidTracks()) {
                foreach (var effector in animationTrack.GetAnimatableDriver().GetHardwareEffectors(true)) {
                    if (effector is JalveVio.Bottango.Articulation.Dynamixel)
                        continue;

                    // Effectors that resolve to no SerialController are dropped here.
                    if (SerialCommsManager.Instance.GetControllerForHardwareEffector(effector) is SerialController controller) {
                        if (SerialCommsManager.Instance.GetMetaDataForController(controller).IsRelayPeer() &&
                            SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData is SerialCommunicationType_RelayPeer_MetaData metaData) {

                            // Only the key is added for the bridge. It gains effectors only if
                            // some effector maps to it directly.
                            if (SerialCommsManager.Instance.GetMetaDataForController(controller).GetBridgeController() is SerialController bridgeController) {
                                if (!controllersToEffectors.ContainsKey(bridgeController)) {
                                    controllersToEffectors.Add(bridgeController, new List<IHardwareEffector>());
                                }
                            }
                        }

                        if (!controllersToEffectors.ContainsKey(controller)) {
                            controllersToEffectors.Add(controller, new List<IHardwareEffector>());
                        }
                        // The same effector can be reached through several clips or tracks, so
                        // this check keeps each list free of duplicates.
                        if (!controllersToEffectors[controller].Contains(effector)) {
                            controllersToEffectors[controller].Add(effector);
                        }
                    }
                }
            }
        }

        return controllersToEffectors;
    }

    /// <summary>
    /// Picks a generator from the config format and runs its Build with the same config. A format
    /// not listed in the switch returns null, and nothing is built.
    /// </summary>
    public static IStudioExportGenerator Build(StudioExportConfig exportConfig) {

        IStudioExportGenerator exportGenerator = null;
        switch (exportConfig.format) {
            case StudioExportConfig.Format.code:
                exportGenerator = new StudioExportGenerator_CPPCode();
                break;
            case StudioExportConfig.Format.json:
                exportGenerator = new StudioExportGenerator_JSON();
                break;
            case StudioExportConfig.Format.sd:
                exportGenerator = new StudioExportGenerator_SDCard();
                break;

        }

        if (exportGenerator != null) {
            exportGenerator.Build(exportConfig);
        }

        return exportGenerator;
    }

    /// <summary>
    /// Produces the register commands a controller needs before playback. The controller must be a
    /// key in controllersToEffectors, or the indexer throws. For a relay bridge it first adds
    /// forced registration lines for its peers. Each effector is then registered against the first
    /// clip in playback order that drives it, or registered without a target. peersToID and
    /// bridgeController are only used when the controller is a relay peer that has an ID.
    /// </summary>
    public static AnimationExportDataResultContainer GetSetupCommandString(StudioExportConfig exportConfig, Dictionary<SerialController, List<IHardwareEffector>> controllersToEffectors, SerialController controller, bool escapeNewline, Dictionary<SerialController, int> peersToID = null, SerialController bridgeController = null) {
        var result = new AnimationExportDataResultContainer();
        var validEffectors = controllersToEffectors[controller];

        // if this is a bridge controller, register all the peers that havent been registered and should be
        if (SerialCommsManager.Instance.GetMetaDataForController(controller).IsRelayBridge()) {
            // The peer list is rebuilt from the selected clips. A peer is kept only if it is also
            // a key in the map passed in, which limits registration to peers that this export
            // includes.
            var allBridgeRelatedEffectors= GetDriversAndEffectorsForAnimations(exportConfig.GetSelectedClips());
            List<SerialController> bridgePeers = new List<SerialController>();
            foreach (SerialController peerController in allBridgeRelatedEffectors.Keys) {
                if (peerController == controller)
                    continue;

                if (SerialCommsManager.Instance.GetMetaDataForController(peerController).IsRelayPeer() &&
                     SerialCommsManager.Instance.GetMetaDataForController(peerController).GetBridgeController() == controller &&
                     !bridgePeers.Contains(peerController) &&
                     controllersToEffectors.ContainsKey(peerController)) {

                    bridgePeers.Add(peerController);
                }
            }
            foreach (SerialController peerController in bridgePeers) {
                // The peer is registered with the bridge using the MAC address last received from
                // that peer.
                byte[] pMAC = SerialCommsManager.Instance.GetMetaDataForController(peerController).communicationTypeMetaData.sharedSerialAPIMetadata.lastRecievedMACAddress;
                var registerRelayCommand = new CommandIntent_RegisterRelayController(controller, peerController, pMAC);
                var bridgeCommConfig = SerialCommsManager.Instance.GetMetaDataForController(controller).GenerateCommandConfiguration(controller, true);
                // The command is built with the bridge's own configuration, since the bridge is
                // the device that stores the peer.
                var registerCOmmand = registerRelayCommand.GetNextExecutableCommand(SerialCommunicationType.Serial, bridgeCommConfig, 0) as ExecutableCommand_CalveVanAPI;
                var rawString = registerCOmmand.Raw;
                if (escapeNewline)
                    rawString += "\\n";
                else
                    rawString += "\n";

                result.AddResult(rawString, 0, true); // always write at the beginning
            }
        }

        // get list of clips by playback order
        var clipPlaybackOrder = new List<List<IAnimatableDriverTarget>>();
        // The starting clip goes first, so its positions at time 0 win over any other clip that
        // drives the same effector. It is skipped below so that it is not added twice.
        clipPlaybackOrder.Add(exportConfig.startingClip.GetTargetsForPlaytime(0));
        foreach (var playbackClip in exportConfig.playbackClipSettings) {
            if (playbackClip.clip == exportConfig.startingClip) {
                continue; //already added as starting override
            }
            clipPlaybackOrder.Add(playbackClip.clip.GetTargetsForPlaytime(0));
        }

        //separate out the effectors we'll use from starting overrides
        var targetsForEffectors = new Dictionary<IHardwareEffector, IAnimatableDriverTarget>();
        var otherEffectors = new List<IHardwareEffector>();

        // Each effector is tied to the first target found, taking clips in playback order and then
        // targets in clip order. Effectors that no clip target drives fall into otherEffectors.
        foreach (var effector in validEffectors) {
            bool added = false;
            for (int i = 0; i < clipPlaybackOrder.Count; i++) {
                if (added) break;
                foreach (var animatableDriverTarget in clipPlaybackOrder[i]) {
                    if (animatableDriverTarget.GetAnimatableDriver().GetHardwareEffectors(true).Contains(effector)) {
                        targetsForEffectors.Add(effector, animatableDriverTarget);
                        added = true;
                        break;
                    }
                }
            }


            if (!added) {
                otherEffectors.Add(effector);
            }
        }


        // get the serial strings
        var metaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
        foreach (var targetEffector in targetsForEffectors) {
            IAnimatableDriverTarget overrideTarget = null;
            // A target is usable as the register override only if its driver directly owns exactly
            // this one effector. Otherwise its sub-targets are searched for one that does. If
            // neither matches, the effector is registered with no target.
            var parentHardwareEffects = targetEffector.Value.GetAnimatableDriver().GetHardwareEffectors(false);
            if (parentHardwareEffects.Count == 1 && parentHardwareEffects[0] == targetEffector.Key) {
                overrideTarget = targetEffector.Value;
            } else {
                var subAnimatableDrivers = targetEffector.Value.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(targetEffector.Value, true);
                foreach (var subTarget in subAnimatableDrivers) {
                    var possibleHardwareEffectors = subTarget.GetAnimatableDriver().GetHardwareEffectors(false);
                    if (possibleHardwareEffectors.Count == 1 && possibleHardwareEffectors[0] == targetEffector.Key) {
                        overrideTarget = subTarget;
                        break;
                    }
                }
            }

            if (overrideTarget != null) {
                // The hardware configuration is generated from the chosen target, so the register
                // command reflects that clip's starting position.
                var registerCOmmand = targetEffector.Key.GenerateSerialHardwareConfiguration(overrideTarget).GetRegisterCommandIntent().GetNextExecutableCommand(SerialCommunicationType.Serial, metaData.GenerateCommandConfiguration(controller, true), 0);
                var registerCommandString = "";
                // Peer ID and relay flagging apply only when the controller is a relay peer and
                // appears in peersToID. Otherwise the plain command text is used.
                if (metaData.IsRelayPeer() && peersToID != null && peersToID.ContainsKey(controller)) {
                    registerCOmmand.FlagAsRelayPeer(controller, bridgeController);
                    registerCOmmand.SetIDAndFinalizePeerCmd("sR", peersToID[controller], null);
                    registerCommandString += (registerCOmmand as ExecutableCommand_CalveVanAPI).Raw;
                }
                else {
                    registerCommandString += (registerCOmmand as ExecutableCommand_CalveVanAPI).Raw;
                }
                if (escapeNewline)
                    registerCommandString += "\\n";
                else
                    registerCommandString += "\n";

                result.AddResult(registerCommandString, 0, false);
            } else {
                // This adds to otherEffectors, not to the dictionary being iterated, so the loop
                // below still registers this effector without a target.
                otherEffectors.Add(targetEffector.Key);
            }
        }

        foreach (var otherEffector in otherEffectors) {
            // A null target means the configuration is generated without any clip override.
            var registerCOmmand = otherEffector.GenerateSerialHardwareConfiguration(null).GetRegisterCommandIntent().GetNextExecutableCommand(SerialCommunicationType.Serial, metaData.GenerateCommandConfiguration(controller, true), 0);
            if (metaData.IsRelayPeer() && peersToID != null && peersToID.ContainsKey(controller)) {
                registerCOmmand.FlagAsRelayPeer(controller, bridgeController);
                registerCOmmand.SetIDAndFinalizePeerCmd("sR", peersToID[controller], null);
            }
            var registerCommandString = (registerCOmmand as ExecutableCommand_CalveVanAPI).Raw;

            if (escapeNewline)
                registerCommandString += "\\n";
            else
                registerCommandString += "\n";

            result.AddResult(registerCommandString, 0, false);
        }

        return result;
    }

    /// <summary>
    /// Exports a whole clip for one controller. Curves are normalised with the clip length as the
    /// minimum duration, then sorted by start time. That sort is required, because
    /// GetStringForCurves only groups curves with equal start times when they sit next to each
    /// other.
    /// </summary>
    public static AnimationExportDataResultContainer GetAnimationCommandString(JalveVio.Bottango.Articulation.BotAnimationClip clip, List<IHardwareEffector> validEffectors, SerialController controller, bool escapeNewline, int? peerID = null, SerialController bridgeController = null) {

        // Get and format curves
        var allCurves = PrepareCurvesForExport(clip.GetAllCurvesSync(), GetAnimationDurationInMs(clip));

        //sort by starttime
        allCurves.Sort((IMovementCurve c1, IMovementCurve c2) => c1.GetStartTimeInMS().CompareTo(c2.GetStartTimeInMS()));

        return GetStringForCurves(allCurves, validEffectors, controller, escapeNewline, peerID, bridgeController);
    }

    /// <summary>
    /// Exports the move from the clip's final pose back to its first pose, so a looping clip
    /// returns smoothly. The jog curves start at the clip's duration, so they follow the last
    /// frame. Effectors already at their start position get no curve, because
    /// forceIfAlreadyAtTarget is false.
    /// </summary>
    public static AnimationExportDataResultContainer GetAnimationLoopCommandString(JalveVio.Bottango.Articulation.BotAnimationClip clip, List<IHardwareEffector> validEffectors, SerialController controller, bool escapeNewline, int? peerID = null, SerialController bridgeController = null) {

        var startTargets = clip.GetTargetsForPlaytime(0);
        var endTargets = clip.GetTargetsForPlaytime(GetAnimationDurationInMs(clip));

        var jogParams = new Jogger.JogParams(startTargets);
        jogParams.curved = true;
        jogParams.startingOverrideTargets = endTargets;
        jogParams.startTimeOffsetInMS = GetAnimationDurationInMs(clip);
        jogParams.forceIfAlreadyAtTarget = false;

        var jogCurves = Jogger.GetJogCurves(jogParams);
        var formatedCurves = PrepareCurvesForExport(jogCurves, GetAnimationDurationInMs(clip));
        formatedCurves.Sort((IMovementCurve c1, IMovementCurve c2) => c1.GetStartTimeInMS().CompareTo(c2.GetStartTimeInMS()));
        return GetStringForCurves(formatedCurves, validEffectors, controller, escapeNewline, peerID, bridgeController);
    }

    private static List<IMovementCurve> PrepareCurvesForExport(List<IMovementCurve> curves, long minimumDurationInMS) {

        // The curves are passed through a MovementSequence with no extra arguments, and its
        // curvesToPlay list is what gets exported.
        var movementSequence = new MovementManager.MovementSequence(curves, null, null, minimumDurationInMS);
        return movementSequence.curvesToPlay;
    }

    /// <summary>
    /// Returns one name per controller, in input order, with repeats made unique by appending the
    /// lowest free number. For example, Arm, Arm, Arm gives Arm, Arm1, Arm2. Arm1, Arm, Arm gives
    /// Arm1, Arm, Arm2, because Arm1 is already taken.
    /// </summary>
    public static List<string> GetUniqueControllerNames(List<SerialController> controllers) {

        var controllerNames = new List<string>();
        foreach (var controller in controllers) {
            var controllerName = SerialCommsManager.Instance.GetMetaDataForController(controller).Name;
            // append an index if we already have this controller name
            if (controllerNames.Contains(controllerName)) {
                int index = 1;
                var controllerNameIndexFormat = controllerName + "{0}";
                var controllerNameWithIndex = string.Format(controllerNameIndexFormat, index);
                while (controllerNames.Contains(controllerNameWithIndex)) {
                    index++;
                    controllerNameWithIndex = string.Format(controllerNameIndexFormat, index);
                }

                controllerNames.Add(controllerNameWithIndex);


            } else {

                controllerNames.Add(controllerName);
            }
        }
        return controllerNames;
    }

        #region Help Methods
        /// <summary>
        /// Turns sorted curves into command lines for one controller. Precached controllers get
        /// whole curves with their start times, and are grouped into synchronized multi-curve
        /// commands when the metadata allows it. Other controllers get position commands sampled at
        /// a fixed rate. Only effectors in validEffectors produce output. A non-null peerID marks
        /// each command for relay through bridgeController.
        /// </summary>
        private static AnimationExportDataResultContainer GetStringForCurves(List<IMovementCurve> curves, List<IHardwareEffector> validEffectors, SerialController controller, bool escapeNewline, int? peerID = null, SerialController bridgeController = null) {        

        var result = new AnimationExportDataResultContainer();
        var metaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
        var commandConfig = metaData.GenerateCommandConfiguration(controller, true);


        // Precached controllers receive whole curves with start times. Any other strategy
        // falls through to fixed-rate sampling of instantaneous positions.
        if ((commandConfig as CommandConfiguration_CalveVanAPI).DriverCurveStrategy == 
            DriverCurveStrategy.Precached) {

            //sync writing to the device
            if (metaData.communicationTypeMetaData.sharedSerialAPIMetadata != null && 
                metaData.communicationTypeMetaData.sharedSerialAPIMetadata.allowSyncCurves) {
                // Groups consecutive curves that share a start time. This needs the list to be
                // sorted by start time. Start times 0, 0, 100, 100, 250 give the groups [0,0],
                // [100,100] and [250]. Because lastStartTime begins at 0, curves at time 0 never
                // trigger a split before the first group.
                var startCurveGroups = new List<List<IMovementCurve>>();
                long lastStartTime = 0;
                List<IMovementCurve> currentGroup = new List<IMovementCurve>();
                foreach (var curve in curves) {
                    // split up the start times
                    if (curve.GetStartTimeInMS() != lastStartTime) {
                        if (currentGroup.Count > 0) {
                            startCurveGroups.Add(currentGroup);
                            currentGroup = new List<IMovementCurve>();
                        }

                        lastStartTime = curve.GetStartTimeInMS();
                    }

                    // add this curve to the current group
                    currentGroup.Add(curve);
                }

                if (currentGroup.Count > 0) {
                    // add the last group
                    startCurveGroups.Add(currentGroup);
                }

                
                foreach (var curveGroup in startCurveGroups) {
                    // if one in this group, dont do the multicurve
                    if (curveGroup.Count == 1) {
                        // A lone curve needs no wrapper, so it takes the same path as
                        // unsynchronised curves.
                        GetSingleCurveSerialString(curveGroup[0], validEffectors, peerID, controller, escapeNewline, bridgeController, commandConfig, result);
                    }
                    else if (curveGroup.Count > 1) {
                        // multicurve
                        var curveSyncCIntent = new CommandIntent_SyncronizedCurveCommandWrapper();
                        // The intent and the wrapper refer to each other. Commands are collected
                        // in the wrapper, and the intent later yields them as executable commands.
                        var sharedWrap = new ExecutableCommand_CalveVanAPISyncWrapper("Multi Btngo curves wrapper", curveSyncCIntent);
                        curveSyncCIntent.syncWrapperCommand = sharedWrap;
                        if (peerID != null) 
                            sharedWrap.FlagAsRelayPeer(controller, bridgeController);
                        
                        long? curveStartTime = null;

                        int numAdded = 0;
                        IMovementCurve lastCurve = null;

                        foreach (var curve in curveGroup) {
                            if (curve.HasHardwareEffectors() && curve.GetAnimatableDriver() != null) {
                                foreach (var hardwareEffector in curve.GetHardwareEffectors()) {
                                    var serialCurve = curve.GetAnimatableDriver().ConvertMovementCurveToSerialCurve(curve).CloneAndOffsetByTime(0);
                                    // The first converted curve sets the group time. A later curve
                                    // with a different serial start time only logs an error and is
                                    // still added.
                                    if (curveStartTime != null) {
                                        if (serialCurve.StartTime != curveStartTime) {
                                            UnityEngine.Debug.LogError("Mismatched sync curve time error");
                                        }
                                    } else {
                                        curveStartTime = serialCurve.StartTime;
                                    }
                                    
                                    // Each valid effector of a curve counts as one added command,
                                    // so numAdded counts effector commands rather than curves.
                                    if (validEffectors.Contains(hardwareEffector) && serialCurve != null) {
                                        var curveCommand = serialCurve.GetSetCurveCommandIntent(hardwareEffector.GenerateSerialHardwareConfiguration(null)).GetNextExecutableCommand(SerialCommunicationType.Serial, commandConfig, serialCurve.StartTime);


                                        sharedWrap.AddCommand(curveCommand);

                                        numAdded++;
                                        lastCurve = curve;
                                    }
                                }
                            }
                        }

                        // If only one command survived the effector filter, the wrapper is
                        // skipped. That curve is re-emitted through the single-curve path, which
                        // produces the same single valid effector command. If none survived,
                        // nothing is emitted for the group.
                        if (numAdded == 1) {
                            if (lastCurve != null) {
                                GetSingleCurveSerialString(lastCurve, validEffectors, peerID, controller, escapeNewline, bridgeController, commandConfig, result);
                            }
                        }
                        else if (numAdded > 1) {

                            // The intent is drained until it returns null, so one group can
                            // produce several lines. Each line uses the wrapper's postSplitRaw
                            // text and is timed at the group start.
                            var curve = curveSyncCIntent.GetNextExecutableCommand(SerialCommunicationType.Serial, commandConfig, curveStartTime.GetValueOrDefault());
                            while (curve != null) {
                                if (peerID != null) { 
                                    curve.SetIDAndFinalizePeerCmd("sR", (int)peerID, null); 
                                }

                                var fullString = (curve as ExecutableCommand_CalveVanAPISyncWrapper).postSplitRaw;
                                if (escapeNewline)
                                    fullString += "\\n";
                                else
                                    fullString += "\n";

                                result.AddResult(fullString, curveStartTime.GetValueOrDefault(), false);

                                curve = curveSyncCIntent.GetNextExecutableCommand(SerialCommunicationType.Serial, commandConfig, curveStartTime.GetValueOrDefault());
                            }
                        }
                    }
                }

            } else {
                // With sync disabled or no shared metadata, every curve is emitted on its own at
                // its own start time.
                foreach (var curve in curves) {
                    GetSingleCurveSerialString(curve, validEffectors, peerID, controller, escapeNewline, bridgeController, commandConfig, result);
                }
            }
        } else {
            // Fixed-rate sampling. The loop runs up to the latest curve end and, at each step,
            // emits a command for every curve active at that moment, with both ends inclusive.
            long currentPlaytime = 0;
            long highestDurationTime = 0;
            foreach (var curve in curves) {
                if (curve.GetStartTimeInMS() + curve.GetDurrationInMS() > highestDurationTime) {
                    highestDurationTime = curve.GetStartTimeInMS() + curve.GetDurrationInMS();
                }
            }

            while (currentPlaytime <= highestDurationTime) {
                foreach (var curve in curves) {
                    var startTime = curve.GetStartTimeInMS();
                    var start = curve.GetStartTimeInMS();
                    var duration = curve.GetDurrationInMS();
                    var has = curve.HasHardwareEffectors();
                    var th = curve.GetAnimatableDriver();
                    if (currentPlaytime >= curve.GetStartTimeInMS() &&
                        currentPlaytime <= curve.GetStartTimeInMS() + curve.GetDurrationInMS() &&
                        curve.HasHardwareEffectors() &&
                        curve.GetAnimatableDriver() != null) {

                        foreach (var hardwareEffector in curve.GetHardwareEffectors()) {
                            var serialCurve = curve.GetAnimatableDriver().ConvertMovementCurveToSerialCurve(curve).CloneAndOffsetByTime(0);
                            if (validEffectors.Contains(hardwareEffector) && serialCurve != null) {
                                var curveCommand = serialCurve.GetSetCurveCommandIntent(hardwareEffector.GenerateSerialHardwareConfiguration(null)).GetNextExecutableCommand(SerialCommunicationType.Serial, commandConfig, currentPlaytime);
                                if (curveCommand != null) {
                                    if (peerID != null) { curveCommand.FlagAsRelayPeer(controller, bridgeController); curveCommand.SetIDAndFinalizePeerCmd("sR", (int)peerID, null); }
                                    var fullString = (curveCommand as ExecutableCommand_CalveVanAPI).Raw;
                                    if (escapeNewline)
                                        fullString += "\\n";
                                    else
                                        fullString += "\n";


                                    result.AddResult(fullString, currentPlaytime, false);

                                }
                            }
                        }

                    }

                }

                // The step is 1000 divided by the target rate. The compound assignment to a long
                // means the division is integral. At 30 Hz the step is 33 ms, so a curve from 0 to
                // 100 ms is sampled at 0, 33, 66 and 99, and the loop stops at 132.
                currentPlaytime += 1000 / commandConfig.InstantOnlyTargetHz;
            }
        }

        // Brings the groups, samples and single curves into one time order. No entry here is
        // forced at start.
        result.Sort();
        return result;
    }

    /// <summary>
    /// Appends one command line per valid effector of a curve to result. Both the command and the
    /// entry are timed at the serial curve's start time. Curves without effectors or without a
    /// driver add nothing.
    /// </summary>
    private static void GetSingleCurveSerialString(IMovementCurve curve, List<IHardwareEffector> validEffectors, int? peerID, SerialController controller, bool escapeNewline, SerialController bridgeController, ICommandConfiguration commandConfig, AnimationExportDataResultContainer result) {
        if (curve.HasHardwareEffectors() && curve.GetAnimatableDriver() != null) {
            foreach (var hardwareEffector in curve.GetHardwareEffectors()) {
                // Conversion repeats for each effector, so each command is built from its own
                // converted copy of the curve.
                var serialCurve = curve.GetAnimatableDriver().ConvertMovementCurveToSerialCurve(curve).CloneAndOffsetByTime(0);
                if (validEffectors.Contains(hardwareEffector) && serialCurve != null) {
                    var curveCommand = serialCurve.GetSetCurveCommandIntent(hardwareEffector.GenerateSerialHardwareConfiguration(null)).GetNextExecutableCommand(SerialCommunicationType.Serial, commandConfig, serialCurve.StartTime);

                    if (peerID != null) { curveCommand.FlagAsRelayPeer(controller, bridgeController); curveCommand.SetIDAndFinalizePeerCmd("sR", (int)peerID, null); }
                    var fullString = (curveCommand as ExecutableCommand_CalveVanAPI).Raw;

                    if (escapeNewline)
                        fullString += "\\n";
                    else
                        fullString += "\n";

                    result.AddResult(fullString, serialCurve.StartTime, false);
                }
            }

        }
    }

    /// <summary>
    /// Converts the clip's frame count and FPS to milliseconds. That value is the clip length used
    /// as the minimum export duration and as the start of the loop-back curves.
    /// </summary>
    public static long GetAnimationDurationInMs(JalveVio.Bottango.Articulation.BotAnimationClip clip) {
        return AnimationTimeUtils.FrameToMS(clip.durationInFrames, clip.FPS);

    }

    #endregion
}
