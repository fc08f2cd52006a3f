/*
 * Builds the inspector's stack of cells for the one selected part and tears it down again.
 * SetupCells instantiates a prefab for each type check the part passes, configures it with the
 * part and records it in spawnedCells. Configure builds on show, a refresh event destroys the old
 * cells and rebuilds, and Hide ends every cell and runs the collected onEnd cleanup. Bolt projects
 * get their own background and an overlay that blocks editing except for reference media, and
 * model-solo mode shows only the visibility cell. selectedPart changes only when exactly one part
 * is selected, so otherwise the previous part is kept.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class InspectorPanel : ActivatableBaseMenu
    {
        public JalveVioButton deleteButton;
        public Transform contentParent;
        public ScrollRect contentScroll;

        /// <summary>
        /// The background uses this color outside Bolt projects and boltBGColor in them, in both
        /// Configure and the conversion event.
        /// </summary>
        public Color studioBGColor;
        public Color boltBGColor;
        public Image bgImage;
        /// <summary>
        /// Shown together with a non-interactable contentCanvasGroup to block editing in Bolt
        /// projects.
        /// </summary>
        public GameObject disabledOverlay;
        public CanvasGroup contentCanvasGroup;

        /// <summary>
        /// Each prefab must carry the cell component named where it is spawned on its root object,
        /// because GetComponent looks only at the instantiated root.
        /// </summary>
        public GameObject transformCellPrefab;
        public GameObject pivotCellPrefab;
        public GameObject nameCellPrefab;
        public GameObject sphereHemispherePrefab;
        public GameObject effectorDriverPrefab;
        public GameObject servoConnectionPrefab;
        public GameObject stepperConnectionPrefab;
        public GameObject modelLockPrefab;
        public GameObject ikConfigPrefab;
        public GameObject motorSpeedPrefab;
        public GameObject motorHornVisualPrefab;
        public GameObject curvedEventSpeedPrefab;
        public GameObject eventHomeConfigurationPrefab;
        public GameObject jointAxisPrefab;
        public GameObject jointMotorPrefab;
        public GameObject motorEffectorLinkPrefab;

        public GameObject physicsChainRootPrefab;
        public GameObject physicsChainNodePrefab;

        public GameObject targetPosePrefab;
        public GameObject poseBlendPrefab;

        public GameObject modelSoloVisibility;
        public GameObject modelPivot;
        public GameObject poseMixerPrefab;

        public GameObject referenceMediaTargetMediaPrefab;
        public GameObject referenceMediaDisplayTypePrefab;

        public GameObject dynamixelPrefab;
        public GameObject eventHardwarePinPrefab;
        public GameObject motorPostProcessorPrefab;

        /// <summary>
        /// Kept across refreshes. It is replaced only when a single Part is the whole selection, so
        /// with no or multiple selection the panel still describes the last such part.
        /// </summary>
        private Part selectedPart;

        /// <summary>
        /// Every configured cell in spawn order, so each one can be ended and, on refresh,
        /// destroyed.
        /// </summary>
        private List<BaseMenu> spawnedCells = new List<BaseMenu>();

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_RefreshTabInspector)
            {
                // Cells are ended before the selection is read, even when no rebuild follows.
                foreach (BaseMenu cell in spawnedCells)
                {
                    cell.End();
                }

                ISelectable singleSelected = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
                if (singleSelected != null && singleSelected is Part)
                {
                    selectedPart = singleSelected as Part;
                }
                // With no part ever selected, the old cells are ended but neither destroyed nor
                // rebuilt.
                if (selectedPart != null)
                {
                    for (int i = 0; i < spawnedCells.Count; i++)
                    {
                        // Destroy only takes effect at the end of the frame, so the new list is
                        // built at once rather than reusing the old one.
                        Destroy(spawnedCells[i].gameObject);
                    }
                    spawnedCells = new List<BaseMenu>();
                    onEnd = null;
                    SetupCells();
                }
                contentScroll.verticalNormalizedPosition = 1; //ensure we start at the top
            }
            else if (baseEvent is UIEvent_PartsDestroyed)
            {
                // Destroyed parts end every cell, but the cells stay in place until the next
                // refresh rebuilds them.
                foreach (BaseMenu cell in spawnedCells)
                {
                    cell.End();
                }
            }
            else if (baseEvent is UIEvent_BeginIndication
                || baseEvent is UIEvent_BeginSetTargetPose)
            {
                // Delete is disabled while a part is being indicated or a target pose is being
                // set, and re-enabled by the matching end events below.
                deleteButton.desiredInteractableState = false;
            }
            else if (baseEvent is UIEvent_EndIndication
                || baseEvent is UIEvent_EndSetTargetPose)
            {
                deleteButton.desiredInteractableState = true;
            }
            else if (baseEvent is UIEvent_BoltToStudioConversion)
            {
                // Conversion to a studio project undoes what Configure set up for Bolt: it changes
                // the color, shows Delete, enables input and hides the overlay.
                bgImage.color = ProjectDefaults.Instance.BoltProject ? boltBGColor : studioBGColor;
                deleteButton.gameObject.SetActive(true);
                contentCanvasGroup.interactable = true;
                disabledOverlay.SetActive(false);
            }
            // The base handler runs after the panel's own handling.
            base.HandleEvent(baseEvent);
        }

        public override void Configure()
        {
            base.Configure();
            // The color is chosen on every Configure, so a project-type change is picked up when
            // the panel is shown again.
            bgImage.color = ProjectDefaults.Instance.BoltProject ? boltBGColor : studioBGColor;
            // In a Bolt project the whole content is blocked; SetupCells may unblock it again for
            // reference media.
            if (ProjectDefaults.Instance.BoltProject)
            {
                deleteButton.gameObject.SetActive(false);
                contentCanvasGroup.interactable = false;
                disabledOverlay.SetActive(true);
            }
            else
            {
                // For a studio project only the overlay is hidden; the canvas group's interactable
                // flag is left as it is.
                disabledOverlay.SetActive(false);
            }
            // The same single-selection rule as in the refresh handler decides which part the
            // cells describe.
            ISelectable singleSelected = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            if (singleSelected != null && singleSelected is Part)
            {
                selectedPart = singleSelected as Part;
            }
            if (selectedPart != null)
            {
                SetupCells();
            }
        }

        public override void Hide(bool animated, System.Action onComplete)
        {
            base.Hide(animated, onComplete);
            // Hide ends the cells but does not destroy them.
            foreach (BaseMenu cell in spawnedCells)
            {
                cell.End();
            }
            // onEnd collects one Clear per SetupCells run and is reset when a refresh destroys the
            // cells.
            onEnd?.Invoke();
        }

        /// <summary>
        /// Collects cleanup delegates from SetupCells; Hide invokes them and a refresh clears them.
        /// </summary>
        System.Action onEnd;
        /// <summary>
        /// Cells appear in the order they are spawned below, because Instantiate with a parent
        /// appends each new child after the previous ones. The type checks are independent ifs, so
        /// a part passing several gets every matching cell.
        /// </summary>
        private void SetupCells()
        {
            // Model-solo mode spawns only the visibility cell and hides Delete.
            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.ModelSolo)
            {
                deleteButton.gameObject.SetActive(false);
                ModelSoloVisibilityCell modelSoloVisiblityCell = GameObject.Instantiate(modelSoloVisibility, contentParent).GetComponent<ModelSoloVisibilityCell>();
                modelSoloVisiblityCell.Configure(selectedPart);
                spawnedCells.Add(modelSoloVisiblityCell);
            }
            else
            {
                if(ProjectDefaults.Instance.StudioProject)
                    deleteButton.gameObject.SetActive(true);
                // In a Bolt project only ReferenceMedia stays editable. For example, a selected
                // Servo gets the overlay, no input and a hidden Delete button, while a
                // ReferenceMedia gets input, no overlay and Delete.
                if (ProjectDefaults.Instance.BoltProject)
                {
                    if(selectedPart is ReferenceMedia)
                    {
                        contentCanvasGroup.interactable = true;
                        disabledOverlay.SetActive(false);
                        deleteButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        contentCanvasGroup.interactable = false;
                        disabledOverlay.SetActive(true);
                        deleteButton.gameObject.SetActive(false);
                    }
                }

                //always
                NameCell nameCell = GameObject.Instantiate(nameCellPrefab, contentParent).GetComponent<NameCell>();
                // Outside model-solo mode, every part gets a name cell and a transform cell first.
                nameCell.Configure(selectedPart);
                spawnedCells.Add(nameCell);

                GameObject transformCellGO = GameObject.Instantiate(transformCellPrefab, contentParent);
                TransformCell transformCell = transformCellGO.GetComponent<TransformCell>();
                transformCell.Configure(selectedPart);
                spawnedCells.Add(transformCell);
                // The transform cell is the only one whose Clear runs on Hide in addition to End.
                onEnd += () =>
                {
                    transformCell.Clear();
                };




                if (selectedPart is EffectorPart)
                {
                    EffectorDriverCell effectorDriverCell = GameObject.Instantiate(effectorDriverPrefab, contentParent).GetComponent<EffectorDriverCell>();
                    effectorDriverCell.Configure(selectedPart);
                    spawnedCells.Add(effectorDriverCell);
                }

                // Structures get a pivot cell, except EmptyPoint and CustomModel.
                if (selectedPart is Structure && !(selectedPart is EmptyPoint) && !(selectedPart is CustomModel))
                {
                    PivotCell pivotCell = GameObject.Instantiate(pivotCellPrefab, contentParent).GetComponent<PivotCell>();
                    pivotCell.Configure(selectedPart);
                    spawnedCells.Add(pivotCell);

                }

                if (selectedPart is StructureSphere)
                {
                    SphereHemisphereCell sphereHemisphereCell = GameObject.Instantiate(sphereHemispherePrefab, contentParent).GetComponent<SphereHemisphereCell>();
                    sphereHemisphereCell.Configure(selectedPart);
                    spawnedCells.Add(sphereHemisphereCell);
                }

                // A structure at the root of a physics chain also gets that chain's root
                // configuration.
                if(selectedPart is Structure && (selectedPart as Structure).associatedChainRoot!= null)
                {
                    //phsyics chain root
                    PhysicsChainRootConfigCell physicsChainRootCell = GameObject.Instantiate(physicsChainRootPrefab, contentParent).GetComponent<PhysicsChainRootConfigCell>();
                    physicsChainRootCell.Configure(selectedPart);
                    spawnedCells.Add(physicsChainRootCell);
                }

                // Joints get an axis cell and a motor link cell, plus a physics node cell when the
                // joint belongs to a chain.
                if (selectedPart is ArticulationJoint)
                {
                    //joint
                    ArticulationJointAxisCell axisCell = GameObject.Instantiate(jointAxisPrefab, contentParent).GetComponent<ArticulationJointAxisCell>();
                    axisCell.Configure(selectedPart as ArticulationJoint);
                    spawnedCells.Add(axisCell);

                    MotorLinkCell motorLinkCell = GameObject.Instantiate(jointMotorPrefab, contentParent).GetComponent<MotorLinkCell>();
                    motorLinkCell.Configure(selectedPart as ArticulationJoint);
                    spawnedCells.Add(motorLinkCell);

                    if((selectedPart as ArticulationJoint).associatedNode != null)
                    {
                        //physics chain node
                        PhysicsChainNodeConfigCell physicsChainNodeCell = GameObject.Instantiate(physicsChainNodePrefab, contentParent).GetComponent<PhysicsChainNodeConfigCell>();
                        physicsChainNodeCell.Configure(selectedPart);
                        spawnedCells.Add(physicsChainNodeCell);
                    }

                   
                }
                if (selectedPart is Servo)
                {
                    ServoConnectionCell connectionCell = GameObject.Instantiate(servoConnectionPrefab, contentParent).GetComponent<ServoConnectionCell>();
                    connectionCell.Configure(selectedPart);
                    spawnedCells.Add(connectionCell);
                }

                if (selectedPart is Stepper)
                {
                    StepperConnectionCell connectionCell = GameObject.Instantiate(stepperConnectionPrefab, contentParent).GetComponent<StepperConnectionCell>();
                    connectionCell.Configure(selectedPart);
                    spawnedCells.Add(connectionCell);
                }

                if (selectedPart is Dynamixel)
                {
                    DynamixelInspectorCell inspectorCell = GameObject.Instantiate(dynamixelPrefab, contentParent).GetComponent<DynamixelInspectorCell>();
                    inspectorCell.Configure(selectedPart);
                    spawnedCells.Add(inspectorCell);
                }

                // Motors get three cells: speed, horn visual and post processor.
                if (selectedPart is Motor)
                {
                    MotorSpeedConfigurationSubcell motorSpeedConfigCell = GameObject.Instantiate(motorSpeedPrefab, contentParent).GetComponent<MotorSpeedConfigurationSubcell>();
                    motorSpeedConfigCell.Configure(selectedPart);
                    spawnedCells.Add(motorSpeedConfigCell);

                    MotorHornVisualSubcell motorHornVisualCell = GameObject.Instantiate(motorHornVisualPrefab, contentParent).GetComponent<MotorHornVisualSubcell>();
                    motorHornVisualCell.Configure(selectedPart);
                    spawnedCells.Add(motorHornVisualCell);

                    MotorPostProcessorCell motorPostProcessorCell = GameObject.Instantiate(motorPostProcessorPrefab, contentParent).GetComponent<MotorPostProcessorCell>();
                    motorPostProcessorCell.Configure(selectedPart as Motor);
                    spawnedCells.Add(motorPostProcessorCell);
                }

                if (selectedPart is CurvedEventCaster)
                {
                    CurvedEventSpeedConfigurationSubcell curvedEventSpeedCell = GameObject.Instantiate(curvedEventSpeedPrefab, contentParent).GetComponent<CurvedEventSpeedConfigurationSubcell>();
                    curvedEventSpeedCell.Configure(selectedPart);
                    spawnedCells.Add(curvedEventSpeedCell);
                }

                // A home configuration cell is shown for curved and on/off event casters only.
                if (selectedPart is CurvedEventCaster
                    || selectedPart is OnOffEventCaster)
                {
                    EventHomeConfigurationCell homeConfigCell = GameObject.Instantiate(eventHomeConfigurationPrefab, contentParent).GetComponent<EventHomeConfigurationCell>();
                    homeConfigCell.Configure(selectedPart as EventCaster);
                    spawnedCells.Add(homeConfigCell);
                }

                // Every EventCaster except ColorEventCaster gets a hardware pin cell.
                if(selectedPart is EventCaster && !(selectedPart is ColorEventCaster))
                {
                    EventPinCell eventPin = GameObject.Instantiate(eventHardwarePinPrefab, contentParent).GetComponent<EventPinCell>();
                    eventPin.Configure(selectedPart as EventCaster);
                    spawnedCells.Add(eventPin);
                }

                // A lock cell is shown only for parts with a non-null ModelInternalPath.
                if (selectedPart.ModelInternalPath != null)
                {
                    ModelLockCell modelLockCell = GameObject.Instantiate(modelLockPrefab, contentParent).GetComponent<ModelLockCell>();
                    modelLockCell.Configure(selectedPart);
                    spawnedCells.Add(modelLockCell);
                }

                if (selectedPart is IKChain)
                {
                    IKConfiguration ikConfigCell = GameObject.Instantiate(ikConfigPrefab, contentParent).GetComponent<IKConfiguration>();
                    ikConfigCell.Configure(selectedPart);
                    spawnedCells.Add(ikConfigCell);
                }


                if (selectedPart is TargetPose)
                {
                    TargetPoseCell targetPoseCell = GameObject.Instantiate(targetPosePrefab, contentParent).GetComponent<TargetPoseCell>();
                    targetPoseCell.Configure(selectedPart);
                    spawnedCells.Add(targetPoseCell);
                }
                if (selectedPart is PoseBlend)
                {
                    PoseBlendCell poseBlendCell = GameObject.Instantiate(poseBlendPrefab, contentParent).GetComponent<PoseBlendCell>();
                    poseBlendCell.Configure(selectedPart as PoseBlend);
                    spawnedCells.Add(poseBlendCell);
                }
                if(selectedPart is PoseMixer)
                {
                    PoseMixerCell poseMixerCell = GameObject.Instantiate(poseMixerPrefab, contentParent).GetComponent<PoseMixerCell>();
                    poseMixerCell.Configure(selectedPart as PoseMixer);
                    spawnedCells.Add(poseMixerCell);
                }

                // Reference media get two cells, target media and display type; in Bolt projects
                // these are the only editable content.
                if (selectedPart is ReferenceMedia)
                {
                    ReferenceMediaTargetMediaCell targetMediaCell = GameObject.Instantiate(referenceMediaTargetMediaPrefab, contentParent).GetComponent<ReferenceMediaTargetMediaCell>();
                    targetMediaCell.Configure(selectedPart as ReferenceMedia);
                    spawnedCells.Add(targetMediaCell);

                    ReferenceMediaDisplayTypeCell displayTypeCell = GameObject.Instantiate(referenceMediaDisplayTypePrefab, contentParent).GetComponent<ReferenceMediaDisplayTypeCell>();
                    displayTypeCell.Configure(selectedPart as ReferenceMedia);
                    spawnedCells.Add(displayTypeCell);
                }
            }
        }

        public void HandleDelete()
        {
            // Only selectedPart's lock is checked, but when it is unlocked every selected part is
            // deleted.
            if (selectedPart.Locked)
            {
                selectedPart.partView.HandleLockedEditAttempted();
            }
            else
            {
                PartDepot.Instance.DeleteAllSelectedParts();
            }

        }
    }
}
