/*
 * Bakes a physics simulation of every physics chain against the selected animation clip, then lets
 * the timeline replay the captured results. BeginSimulation builds one PhysicsChainView per chain
 * and, a frame later, starts a coroutine that steps Unity physics by hand in fixed 10 ms steps:
 * drive the motor curves, update the views, simulate, capture. The chainViews list holds the
 * results and is shared by every method here. ClearSim empties it whenever tracks, keyframes, the
 * clip or the mode change, and SimulationReady reads it. The class also links and unlinks chains
 * and nodes from their parts for undo-style restores, and lets Escape cancel a run.
 */
using RTG;
using System.Collections;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;

public class SimulationManager : MonoBehaviour, IEventResponder {
    const int STEPS_PER_SECOND = 100;
    /// <summary>
    /// The division is integer: 1000/100 = 10 ms. A rate that doesn't divide 1000 truncates, so 300
    /// steps per second would give 3 ms.
    /// </summary>
    const int STEP_LENGTH_IN_MS = 1000/ STEPS_PER_SECOND;

    [SerializeField]
    private GameObject rootObjectPrefab;
    [SerializeField]
    private Material simMaterial;
    [SerializeField]
    public Gradient simGradient;

    private static SimulationManager _instance;

    List<PhysicsChainView> chainViews = new List<PhysicsChainView>();

    Coroutine simulationCoroutine;

    /// <summary>
    /// Found with FindObjectOfType on first access, then cached.
    /// </summary>
    public static SimulationManager Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<SimulationManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Rebuilt on every access by scanning all Structures, so each caller gets a fresh list.
    /// </summary>
    public List<PhysicsChain> PhysicsChains {
        get {
            List<PhysicsChain> chains = new List<PhysicsChain>();
            foreach(Structure structure in PartDepot.Instance.GetParts<Structure>()) {
                if(structure.associatedChainRoot != null) {
                    chains.Add(structure.associatedChainRoot.parentChain);
                }
            }
            return chains;
        }
    }

    /// <summary>
    /// True only between a run's view creation and the next ClearSim.
    /// </summary>
    public bool SimulationReady {
        get { return chainViews.Count > 0; }
    }

    /// <summary>
    /// True when at least one chain has a node.
    /// </summary>
    public bool CouldSimulate {
        get { 
            foreach(PhysicsChain chain in PhysicsChains) {
                if (chain.nodes.Count > 0) {
                    return true;
                }
            }
            return false; 
        }
    }

    private void Awake() {
        // Events are answered in HandleEvent. OnDestroy passes false to unregister, guarding
        // against a manager that is already gone.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy() {
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void BeginSimulation() {
        // Old views are cleared first, so even a run rejected below leaves no stale results.
        ClearSim();

        foreach (PhysicsChain chain in PhysicsChains) {
            // Any chain over 64 nodes aborts the whole run with a modal, before physics settings
            // or views are touched.
            if (chain.nodes.Count > 64) {
                GenericModalData data = new GenericModalData("Too Many Joints in Physics Chain", "A physics chain can have at most 64 Joints. Please remove joints in chains that have more than 64 joints. You can split chains into mulitples and parent them to other chains if you need to.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
                return;
            }
        }

        // RTGApp is turned back on at the end of the coroutine, in ClearSim, and on Escape.
        MonoSingleton<RTGApp>.Get.enabled = false;
        EventsManager.Instance.SendEvent(new UIEvent_SimulationBegan());

        // Physics is advanced only by Physics.Simulate in the coroutine until it ends or Escape
        // restores this.
        Physics.autoSimulation = false;

        BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
        List<IMovementCurve> allCurves = clip.GetAllCurvesSync();

        List<IMovementCurve> targetCurves = new List<IMovementCurve>();
        foreach (IMovementCurve curve in allCurves) {
            // Only motor-driven curved driver curves with hardware effectors are replayed during
            // stepping.
            if(curve is CurvedDriverMovementCurve && curve.HasHardwareEffectors() && curve.GetAnimatableDriver().GetAnimatable() is Motor) {
                targetCurves.Add(curve);
            }
        }

        foreach(IMovementCurve curve in targetCurves) {
            // The start pose is set before the views are built, since PhysicsChainView copies the
            // current part transforms when it spawns the sim objects.
            curve.EvaluateForView(0);
        }

        foreach (PhysicsChain chain in PhysicsChains) {
            PhysicsChainView chainView = new PhysicsChainView(chain, rootObjectPrefab, simMaterial, simGradient);
            chainViews.Add(chainView);
        }

        DelayedCallManager.Instance.NextFrameCall(delegate {
            simulationCoroutine = StartCoroutine(SimulateCoroutine(targetCurves, clip));
        });
    }

    System.Collections.IEnumerator SimulateCoroutine(List<IMovementCurve> targetCurves, BotAnimationClip clip) {
        // For example, 300 frames at 30 FPS gives 10 s, or 10000 ms, which is 1000 steps.
        long durationOfClipInMS = (long)Mathf.Round(((float)clip.durationInFrames / (float)clip.FPS) * 1000);

        foreach (PhysicsChainView chainView in chainViews) {
            // The articulation bodies are created disabled, so physics only affects them from here
            // on.
            chainView.SetSim();
        }        

        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();

        long simTimeInMs = 0;
        // As a do-while, the loop takes at least one step even for a zero-length clip. For 10000
        // ms, captures are taken at 0, 10, …, 9990.
        do {
            foreach (IMovementCurve curve in targetCurves) {
                curve.EvaluateForView(simTimeInMs);
            }

            foreach (PhysicsChainView chainView in chainViews) {
                chainView.Update();
            }

            Physics.Simulate(STEP_LENGTH_IN_MS / 1000f);

            foreach (PhysicsChainView chainView in chainViews) {
                // Each capture is keyed by the step's start time, which is why the time is
                // advanced only afterwards.
                chainView.Capture(simTimeInMs);
            }

            simTimeInMs += STEP_LENGTH_IN_MS;

            // Steps run back to back within a frame. Roughly every 150 ms of wall-clock time, the
            // loop reports progress (2500/10000 gives 0.25) and yields one frame so the UI can
            // redraw.
            if (stopWatch.ElapsedMilliseconds > 150) {
                stopWatch.Reset();
                stopWatch.Start();
                EventsManager.Instance.SendEvent(new UIEvent_SimulationUpdated((float)simTimeInMs / durationOfClipInMS));
                yield return null;
            }
        } while (simTimeInMs  < durationOfClipInMS);

        foreach (PhysicsChainView chainView in chainViews) {
            // Disabling the bodies again lets the views show captured data instead of live
            // physics.
            chainView.SetPlayback();
        }

        foreach (IMovementCurve curve in targetCurves) {
            // The curves return to the playhead: frame / FPS × 1000, so frame 45 at 30 FPS gives
            // 1500 ms.
            curve.EvaluateForView( (long)System.Math.Round((float)(AnimationManager.Instance.SelectedFrame) / (float)AnimationManager.Instance.selectedAnimationClip.FPS * 1000f) );
        }

        foreach(PhysicsChainView chainView in chainViews) {
            // The same playhead in seconds, for example 1.5.
            chainView.ExpressPlaytime((float)AnimationManager.Instance.SelectedFrame / (float)AnimationManager.Instance.selectedAnimationClip.FPS);
        }

        EventsManager.Instance.SendEvent(new UIEvent_SimulationComplete());        
        Physics.autoSimulation = true;

        simulationCoroutine = null;
        MonoSingleton<RTGApp>.Get.enabled = true;
    }

    public void HandleEvent(BaseEvent baseEvent) {
        // Scrubbing replays the captured poses. With no views, this does nothing.
        if(baseEvent is UIEvent_ScrubToPlaytime scrubToPlaytimeEvent) {
            foreach (PhysicsChainView chainView in chainViews) {
                chainView.ExpressPlaytime(scrubToPlaytimeEvent.playtime);
            }
        }
        else if(baseEvent is UIEvent_AnimationPrePlayJogBegan) {
            // Sim objects are hidden for the duration of a pre-play jog and shown again when it
            // ends.
            foreach (PhysicsChainView chainView in chainViews) {
                chainView.Hide();
            }
        }
        else if (baseEvent is UIEvent_AnimationPrePlayJogEnded) {
            foreach (PhysicsChainView chainView in chainViews) {
                chainView.UnHide();
            }
        }
        else if (baseEvent is UIEvent_AnimationTrackCreated
            || baseEvent is UIEvent_AnimationTracksRemoved
            || baseEvent is UIEvent_AnimationKeyframesAddedToTrack
            || baseEvent is UIEvent_AnimationKeyframesChanged
            || baseEvent is UIEvent_AnimationKeyframesRemovedFromTrack
            || baseEvent is UIEvent_KeyframesPasted
            || baseEvent is UIEvent_KeyframesHandleTypeChanged
            || baseEvent is UIEvent_BotAnimationClipSelected
            || baseEvent is UIEvent_SetModeConfigure
            || baseEvent is UIEvent_SetModeMedia
            || baseEvent is UIEvent_SetModeHardware) {
            // Any edit that could change the motion, or a change of clip or mode, discards the
            // simulation.
            ClearSim();
        }
        else if(baseEvent is UIEvent_SimulationViewChanged_Divergence) {
            foreach (PhysicsChainView chainView in chainViews) {
                chainView.SetShowDivergence();
            }
        }
        else if(baseEvent is UIEvent_SimulationViewChanged_SimOnly) {
            foreach (PhysicsChainView chainView in chainViews) {
                chainView.SetViewSimOnly();
            }
        }
    }

    /// <summary>
    /// Destroying each view's root GameObject also destroys its child nodes. The cleared event is
    /// sent only if views existed, but RTGApp is re-enabled in every case.
    /// </summary>
    public void ClearSim() {
        if(chainViews.Count > 0) {
            foreach (PhysicsChainView chainView in chainViews) {
                chainView.Destroy();
            }
            chainViews = new List<PhysicsChainView>();
            EventsManager.Instance.SendEvent(new UIEvent_SimulationCleared());
        }

        MonoSingleton<RTGApp>.Get.enabled = true;
    }

    /// <summary>
    /// Returns the first match across chains, or null when no simulation exists or no node uses
    /// this joint.
    /// </summary>
    public PhysicsChainNodeView GetNodeViewForArticulationJoint(ArticulationJoint joint) {
        foreach(PhysicsChainView chainView in chainViews) {
            PhysicsChainNodeView nodeView = chainView.GetNodeViewForArticulationJoint(joint);
            if (nodeView != null) {
                return nodeView;
            }
        }
        return null;
    }

    /// <summary>
    /// Links are detached on both the root structure and each joint, but chain.nodes is kept, so
    /// RestoreChain can reattach the same objects.
    /// </summary>
    public void DeleteChain(PhysicsChain chain) {
        //remove the chain from the structure        
        chain.root.rootStructure.associatedChainRoot = null;
        EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(chain.root.rootStructure));

        //remove all of the chains nodes from their joints
        foreach (PhysicsChainNode node in chain.nodes) {
            node.nodeJoint.associatedNode = null;
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(node.nodeJoint));
        }

        EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainDestroyed(chain));
        EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
    }

    public void RestoreChain(PhysicsChain chain) {
        chain.root.rootStructure.associatedChainRoot = chain.root;
        foreach (PhysicsChainNode node in chain.nodes) {
            node.nodeJoint.associatedNode = node;

        }
        EventsManager.Instance.SendEvent(new UIEvent_PhysicsChainCreated(chain));
        EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
    }

    /// <summary>
    /// Safe to repeat: a node is re-announced only if its joint link or its chain membership
    /// actually changed. Changed nodes are grouped per chain so each chain gets one
    /// UIEvent_PhysicsNodesAdded.
    /// </summary>
    public void RestoreNodes(List<PhysicsChainNode> nodes) {
        Dictionary<PhysicsChain, List<PhysicsChainNode>> nodesToChainsForAdding = new Dictionary<PhysicsChain, List<PhysicsChainNode>>();
        
        foreach(PhysicsChainNode node in nodes) {
            bool modifiedSomething = false;
            if (node.nodeJoint.associatedNode != node) {
                node.nodeJoint.associatedNode = node;
                modifiedSomething = true;
            }


            if (!node.parentChain.nodes.Contains(node)) {
                node.parentChain.nodes.Add(node);
                modifiedSomething = true;
            }

            if (modifiedSomething) {
                EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(node.nodeJoint));

                if (!nodesToChainsForAdding.ContainsKey(node.parentChain)) {
                    nodesToChainsForAdding.Add(node.parentChain, new List<PhysicsChainNode>());
                }
                nodesToChainsForAdding[node.parentChain].Add(node);
            }
        }

        foreach(PhysicsChain chain in nodesToChainsForAdding.Keys) {
            EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesAdded(chain, nodesToChainsForAdding[chain]));
        }

        // The inspector is refreshed only when a single joint is the sole selection.
        ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if (selectedItem != null && selectedItem is ArticulationJoint) {
            EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
        }
    }

    public void RemoveNodes(PhysicsChain chain, List<PhysicsChainNode> nodes) {
        chain.RemoveNodes(nodes);
        foreach (PhysicsChainNode node in nodes) {
            EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(node.nodeJoint));
        }

        EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesRemoved(chain, nodes));

        ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if (selectedItem != null && selectedItem is ArticulationJoint) {
            EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
        }
    }

    private void Update() {
        // Escape acts only while a run is in progress.
        if(Input.GetKeyDown(KeyCode.Escape) && simulationCoroutine != null) {
            StopCoroutine(simulationCoroutine);
            simulationCoroutine = null;
            Physics.autoSimulation = true;

            List<IMovementCurve> allCurves = AnimationManager.Instance.selectedAnimationClip.GetAllCurvesSync();
            List<IMovementCurve> targetCurves = new List<IMovementCurve>();
            foreach (IMovementCurve curve in allCurves) {
                // This selection takes every curved driver curve, a wider set than the motor-only
                // curves stepped during the run.
                if (curve is CurvedDriverMovementCurve) {
                    targetCurves.Add(curve);
                }
            }

            foreach (IMovementCurve curve in targetCurves) {
                curve.EvaluateForView((long)System.Math.Round((float)(AnimationManager.Instance.SelectedFrame) / (float)AnimationManager.Instance.selectedAnimationClip.FPS * 1000f));
            }

            // Partial captures are thrown away with the views, and UIEvent_SimulationComplete is
            // not sent.
            ClearSim();
        }
    }

}
