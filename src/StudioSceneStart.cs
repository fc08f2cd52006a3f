using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HighlightPlus;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using JalveVio.Ixdevia.UI;
using MinimizedTimeCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the studio scene (build index 0): creates its managers, its mode dispatchers, its camera
/// rig, the part view template and its screens (a spawner on the canvas for each, holding the
/// menu's template), then, once every Start has run, sends UIEvent_AppStart, which shows the home
/// screen. A file to open goes to the cross-scene data carrier first, which SaveMonoBehaviour
/// opens on app start; with no file the start does what the home screen's New Project does. Either
/// way the home screen gives way to the project. While LogManager.consoleLog is on, the program's
/// log also goes to the console.
/// </summary>
public class StudioSceneStart : SceneStart, IEventResponder
{
    public const int BUILD_INDEX = 0;
    public const string SCENE_NAME = "Studio";

    private bool newProject;

    /// <summary>
    /// Creates the scene's objects. The app starts in the first frame after this.
    /// </summary>
    public static StudioSceneStart Load(string fileToOpen = null)
    {
        // Anything that registers with the events manager in Awake comes after it.
        CreateCommon();
        Create<StudioSelectionManager>("StudioSelectionManager");
        Create<EventsDispatcherManager>("EventsDispatcherManager", CreateModes);
        Create<ProjectDefaults>("ProjectDefaults");
        Create<StudioUndo>("StudioUndo");
        Create<AppVersionState>("AppVersionState");
        // The program's log shows on the console too (see HandleEvent).
        Create<LogManager>("LogManager", l => l.consoleLog = true);
        Create<SerialCommsManager>("SerialCommsManager");
        Create<AnimationManager>("AnimationManager");
        Create<MovementManager>("MovementManager");
        Create<ControlSchemeManager>("ControlSchemeManager");
        Create<ToolsManager>("ToolsManager");
        Create<IKManager>("IKManager");
        Create<DynamixelModelManager>("DynamixelModelManager", d => d.controlTables = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DynamixelControlTableDataObject>>(Resources.Load<TextAsset>("DynamixelControlTables").text));
        Create<LTCManager>("LTCManager", l => SetSerialized(l, "timeCodeSource", l.gameObject.AddComponent<LtcTimecodeSource>()));
        Create<APIManager>("APIManager");
        Create<HardwareArduinoLoader>("HardwareArduinoLoader");
        Create<MediaManager>("MediaManager", m => SetSerialized(m, "mediaMonoBehvariourParent", Child(m.gameObject, "Media Players")));
        Create<CustomModelManager>("CustomModelManager", c =>
        {
            CustomModelSpawner spawner = c.gameObject.AddComponent<CustomModelSpawner>();
            SetSerialized(spawner, "spawnParent", new GameObject("Custom Models"));
            SetSerialized(c, "modelSpawner", spawner);
        });

        Transform templates = CreateTemplateHolder();
        Create<SimulationManager>("SimulationManager", s =>
        {
            SetSerialized(s, "rootObjectPrefab", Template(templates, "Simulation Root", typeof(ArticulationBody)));
            SetSerialized(s, "simMaterial", new Material(Shader.Find("Standard")));
            s.simGradient = new Gradient();
        });

        CameraControl cameraControl = CreateCameraRig();
        Transform parts = new GameObject("Parts").transform;
        Create<PartDepot>("PartDepot", d => d.partSpawn = parts);
        Create<PartSpawner>("PartSpawner", s =>
        {
            s.viewPrefab = CreatePartViewTemplate(templates);
            s.sceneCamera = cameraControl.GetComponent<Camera>();
            s.cameraControl = cameraControl;
            s.partTopLevelParent = parts;
        });
        Create<SaveMonoBehaviour>("SaveMonoBehaviour");
        Create<DeleteBlockerHack>("DeleteBlockerHack");
        Create<TutorialManager>("TutorialManager", t => t.StudioTutorialSequences.Add(CreateTutorial()));
        Create<ResolutionManager>("ResolutionManager");
        Create<CanvasScaleManager>("CanvasScaleManager");
        Create<TooltipManager>("TooltipManager", t => Wire(t), cameraControl.canvasScaleAdjuster.transform);
        CreateScreens(templates, cameraControl.canvasScaleAdjuster.transform);

        if (!string.IsNullOrEmpty(fileToOpen))
        {
            CrossSceneDataCarrier.Instance.Add(new CrossSceneData_OpenProject(Path.GetFullPath(fileToOpen)));
        }
        return Create<StudioSceneStart>("StudioSceneStart", s => s.newProject = string.IsNullOrEmpty(fileToOpen));
    }

    /// <summary>
    /// The mode dispatchers the manager switches between.
    /// </summary>
    private static void CreateModes(EventsDispatcherManager manager)
    {
        SetSerialized(manager, "configureDispatcher", Child(manager.gameObject, "Configure").AddComponent<UIEventsDispatcher_Configure>());
        SetSerialized(manager, "animateDispatcher", Child(manager.gameObject, "Animate").AddComponent<UIEventsDispatcher_Animate>());
        SetSerialized(manager, "hardwareDispatcher", Child(manager.gameObject, "Hardware").AddComponent<UIEventsDispatcher_Hardware>());
        SetSerialized(manager, "mediaDispatcher", Child(manager.gameObject, "Media").AddComponent<UIEventsDispatcher_Media>());
        SetSerialized(manager, "modelSoloDispatcher", Child(manager.gameObject, "Model Solo").AddComponent<UIEventsDispatcher_ModelSolo>());
    }

    /// <summary>
    /// Every screen: a spawner on the canvas holding its menu's template. The home screen shows at
    /// launch; modals stack over the rest.
    /// </summary>
    private static void CreateScreens(Transform templates, Transform canvas)
    {
        // Each row of the part tree is a hierarchy cell: its part's name, icon and status.
        HierarchyPanelSpawner hierarchy = Spawner<HierarchyPanelSpawner>(canvas, templates, typeof(HierarchyPanel), true, setup: (s, menu) =>
        {
            Holds(menu, "Resizer", typeof(UIPanelResizer));
            menu.GetComponent<HierarchyPanel>().viewTemplate = (HierarchyCellItemView)Part(menu, "viewTemplate", typeof(HierarchyCellItemView), menu.GetComponent<HierarchyPanel>());
        });
        // The create tab is the scene's own: the configure dispatcher shows it by its type. It holds
        // a cell per kind of part besides the joint, physics chain and custom model cells.
        Create<CreatePanel>("CreatePanel", p =>
        {
            p.gameObject.AddComponent<RectTransform>();
            Holds(p.gameObject, "Insert Joint", typeof(CreateCellInsertJoint));
            Holds(p.gameObject, "Physics Chain", typeof(CreateCellPhysicsChain));
            Holds(p.gameObject, "Custom Model", typeof(CreateCellCustomModel));
            foreach (CreateCellPart.PartKind kind in Enum.GetValues<CreateCellPart.PartKind>())
            {
                Holds(p.gameObject, kind.ToString(), typeof(CreateCellPart)).GetComponent<CreateCellPart>().partKind = kind;
            }
            Wire(p);
        }, canvas);
        Spawner<InspectorPanelSpawner>(canvas, templates, typeof(InspectorPanel), setup: (s, menu) =>
        {
            InspectorPanel inspector = menu.GetComponent<InspectorPanel>();
            Prefabs(templates, inspector,
                ("nameCellPrefab", typeof(NameCell)), ("transformCellPrefab", typeof(TransformCell)), ("pivotCellPrefab", typeof(PivotCell)),
                ("sphereHemispherePrefab", typeof(SphereHemisphereCell)), ("effectorDriverPrefab", typeof(EffectorDriverCell)),
                ("servoConnectionPrefab", typeof(ServoConnectionCell)), ("stepperConnectionPrefab", typeof(StepperConnectionCell)),
                ("modelLockPrefab", typeof(ModelLockCell)), ("ikConfigPrefab", typeof(IKConfiguration)), ("motorSpeedPrefab", typeof(MotorSpeedConfigurationSubcell)),
                ("motorHornVisualPrefab", typeof(MotorHornVisualSubcell)), ("curvedEventSpeedPrefab", typeof(CurvedEventSpeedConfigurationSubcell)),
                ("eventHomeConfigurationPrefab", typeof(EventHomeConfigurationCell)), ("jointAxisPrefab", typeof(ArticulationJointAxisCell)),
                ("jointMotorPrefab", typeof(MotorLinkCell)), ("physicsChainRootPrefab", typeof(PhysicsChainRootConfigCell)),
                ("physicsChainNodePrefab", typeof(PhysicsChainNodeConfigCell)), ("targetPosePrefab", typeof(TargetPoseCell)), ("poseBlendPrefab", typeof(PoseBlendCell)),
                ("poseMixerPrefab", typeof(PoseMixerCell)), ("referenceMediaTargetMediaPrefab", typeof(ReferenceMediaTargetMediaCell)),
                ("referenceMediaDisplayTypePrefab", typeof(ReferenceMediaDisplayTypeCell)), ("dynamixelPrefab", typeof(DynamixelInspectorCell)),
                ("eventHardwarePinPrefab", typeof(EventPinCell)), ("motorPostProcessorPrefab", typeof(MotorPostProcessorCell)),
                ("modelSoloVisibility", typeof(ModelSoloVisibilityCell)));
            // The target pose's, the pose blend's and the pose mixer's lists are rows of their own
            // subcells, each row pointing at its owning cell.
            TargetPoseCell pose = inspector.targetPosePrefab.GetComponent<TargetPoseCell>();
            SetSerialized(pose, "cellTemplate", Part(inspector.targetPosePrefab, "cellTemplate", typeof(TargetPoseAnimatableSubcell), pose));
            PoseBlendCell blend = inspector.poseBlendPrefab.GetComponent<PoseBlendCell>();
            SetSerialized(blend, "cellTemplate", Part(inspector.poseBlendPrefab, "cellTemplate", typeof(PoseBlendSubcell), blend));
            PoseMixerCell mixer = inspector.poseMixerPrefab.GetComponent<PoseMixerCell>();
            SetSerialized(mixer, "cellTemplate", Part(inspector.poseMixerPrefab, "cellTemplate", typeof(PoseMixerSubcell), mixer));
            // The name cell's lists hold what they name: the name field, the model colour dropdown
            // and the manual colour controls (the colour row's swatch, picker and presets). The dropdown
            // lists the imported material, then the custom colour, as the cell reads its index.
            NameCell nameCell = inspector.nameCellPrefab.GetComponent<NameCell>();
            nameCell.modelColorDropdown.AddOptions(new List<string> { "Imported Material", "Custom Color" });
            nameCell.nameObjects.Add(nameCell.nameField.gameObject);
            nameCell.modelColorTypeObjects.Add(nameCell.modelColorDropdown.gameObject);
            nameCell.colorPickerObjects.AddRange(new[] { nameCell.colorImage.gameObject, nameCell.colorPicker.gameObject, nameCell.colorPresets.gameObject });
            // The colour row holds the swatch, the arrow and the group the arrow folds: the picker
            // and its presets.
            nameCell.colorPicker.transform.SetParent(nameCell.pickerGroup.transform, false);
            nameCell.colorPresets.transform.SetParent(nameCell.pickerGroup.transform, false);
            foreach (Transform part in new[] { nameCell.colorImage.transform, nameCell.expandImage.transform, nameCell.pickerGroup.transform })
            {
                part.SetParent(nameCell.colorParent.transform, false);
            }
            // Its colour presets keep the cell's picker's colour; a preset is a swatch image, whose
            // template sits first in their layout.
            Transform presets = nameCell.colorPresets.transform;
            DestroyImmediate(presets.Find("picker").gameObject);
            SetSerialized(nameCell.colorPresets, "picker", nameCell.colorPicker);
            Holds(presets.gameObject, "presetPrefab", typeof(Image)).transform.SetParent(presets.Find("layout"), false);
        });
        // A hint shown over another swaps its text halfway through its transition clip.
        Spawner<HintPanelSpawner>(canvas, templates, typeof(Hint), setup: (s, menu) => Animate(menu.GetComponent<Hint>(), "transition", "transition", "transition"));
        // Each tab asks for its own mode, in the order of ModeTabs.ModeType.
        Spawner<ModeTabsSpawner>(canvas, templates, typeof(ModeTabs), setup: (s, menu) =>
        {
            // The hardware tab shows its drivers and effectors counted by status colour.
            SetSerialized(menu.GetComponent<ModeTabs>(), "hardwareTab", Part(menu, "hardwareTab", typeof(ModeTabDriver)));
            string[] tabs = { "configureTab", "animateTab", "mediaTab", "hardwareTab" };
            for (int i = 0; i < tabs.Length; i++)
            {
                menu.transform.Find(tabs[i]).GetComponent<ModeTab>().modeType = (ModeTabs.ModeType)i;
            }
        });
        Spawner<SoloModeTabSpawner>(canvas, templates, typeof(SoloModeTab));
        // The bottom drawer sizes itself to the bottom panel it holds and hides the panel it gives up.
        Create<TabContents>("TabContents", t =>
        {
            SetSerialized(t, "layout", t.gameObject.AddComponent<LayoutElement>());
            SetSerialized(t, "canvasRT", canvas);
        }, canvas);
        CreateEdgeAndSelection(canvas);
        Spawner<ToolsPanelSpawner>(canvas, templates, typeof(ToolsPanel));
        // The file name, Open and Save of the tool bar are the scene's own, tinted with the tools panel's colours.
        Create<ToolsFile>("ToolsFile", f =>
        {
            SetSerialized(f, "toolsPanel", templates.GetComponentInChildren<ToolsPanel>(true));
            Wire(f);
            f.transform.Find("fileName").GetComponent<TextMeshProUGUI>().text = "Untitled Project";
            f.GetComponentsInChildren<Button>(true).ToList().ForEach(b => b.gameObject.AddComponent<Image>());
        }, canvas);
        // So are its undo and redo, interactable as the undo stack allows.
        Create<ToolsUndoGroup>("ToolsUndoGroup", u =>
        {
            SetSerialized(u, "toolsPanel", templates.GetComponentInChildren<ToolsPanel>(true));
            Wire(u);
            u.GetComponentsInChildren<Button>(true).ToList().ForEach(b => b.gameObject.AddComponent<Image>());
        }, canvas);
        // The master live switch sits with the live controls, which it locks while a clip plays;
        // Escape turns output off.
        Create<ModeMaster>("ModeMaster", m => Wire(m), canvas);
        // Beside the tab row: the API's light, on while the API is live and flashed by each request,
        // and external time's, green while time comes in and red while none does, flashed by each
        // change.
        Create<APIStatusIndicator>("APIStatusIndicator", i =>
        {
            Wire(i);
            SetSerialized(i, "activeColor", Color.green);
            SetSerialized(i, "inactiveColor", Color.Lerp(Color.green, Color.black, 0.6f));
            SetSerialized(i, "tweenTime", 0.5f);
        }, canvas);
        Create<ExternalTimeStatusIndicator>("ExternalTimeStatusIndicator", i =>
        {
            Wire(i);
            SetSerialized(i, "hasTimeColor", Color.green);
            SetSerialized(i, "noTimeColor", Color.red);
            SetSerialized(i, "pingActiveColor", Color.white);
            SetSerialized(i, "pingInactiveColor", Color.clear);
            SetSerialized(i, "tweenTime", 0.25f);
            SetSerialized(i, "pingTime", 0.5f);
        }, canvas);
        // Over the 3D view, the camera's iso / perspective switch.
        Create<IsoSwitch>("IsoSwitch", i => Wire(i), canvas);
        // The clip's video full screen during playback sits on a canvas of its own over the main
        // canvas, which fades meanwhile.
        Create<TakeoverVideoView>("TakeoverVideoView", v =>
        {
            v.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            v.gameObject.AddComponent<Canvas>().sortingOrder = 1;
            Wire(v);
        });
        SetSerialized(canvas.gameObject.AddComponent<MainCanvasVisibilityController>(), "canvasGroup", canvas.gameObject.AddComponent<CanvasGroup>());
        // Each handle, for motors and for steppers, edits its own signal; a stepper's home is step 0,
        // so its home handle has no field to type it in. The movement field (home as a fraction of
        // the range) is the Home handle's alone. Each set of handles sits in its parent, which the
        // panel shows for its motor's kind.
        Spawner<MotorConfigurationPanelSpawner>(canvas, templates, typeof(MotorConfigurationPanel), setup: (s, menu) =>
        {
            foreach (MotorConfigurationPanel.GizmoState state in Enum.GetValues<MotorConfigurationPanel.GizmoState>())
            {
                SetSerialized(menu.transform.Find("motor" + state + "Gizmo").GetComponent<MotorConfigurationGizmo>(), "gizmoState", state);
                SetSerialized(menu.transform.Find("stepper" + state + "Gizmo").GetComponent<MotorConfigurationGizmo>(), "gizmoState", state);
            }
            foreach (string path in new[] { "stepperHomeGizmo/signalInput", "stepperHomeGizmo/movementInput", "motorMinGizmo/movementInput", "motorMaxGizmo/movementInput", "stepperMinGizmo/movementInput", "stepperMaxGizmo/movementInput" })
            {
                Transform field = menu.transform.Find(path);
                SetSerialized(field.parent.GetComponent<MotorConfigurationGizmo>(), field.name, null);
                DestroyImmediate(field.gameObject);
            }
            foreach (MotorConfigurationGizmo gizmo in menu.GetComponentsInChildren<MotorConfigurationGizmo>(true))
            {
                gizmo.transform.SetParent(menu.transform.Find(gizmo.name.StartsWith("motor") ? "motorParent" : "stepperParent"), false);
            }
        });
        // The drawer opens at the panel's height, grown by the home conflict panel's when the joint's
        // motor has a home conflict.
        Spawner<JointOffsetsPanelSpawner>(canvas, templates, typeof(JointOffsetsPanel), setup: (s, menu) =>
        {
            float height = ((RectTransform)menu.transform).rect.height;
            SetSerialized(s, "noMotorSize", height);
            SetSerialized(s, "hasMotorSize", height);
            SetSerialized(s, "hasConflictSize", height + ((RectTransform)menu.transform.Find("conflictPanel")).rect.height);
        });
        Spawner<MotorStatusPanelSpawner>(canvas, templates, typeof(MotorStatusPanel), setup: (s, menu) => SetSerialized(s, "hierarchySpawner", hierarchy));
        Spawner<JointHomeConflictPanelSpawner>(canvas, templates, typeof(JointHomeConflictPanel), setup: (s, menu) => SetSerialized(s, "hierarchySpawner", hierarchy));
        Spawner<MotorSynchronizationPanelSpawner>(canvas, templates, typeof(MotorSynchronizationPanel));
        // Each row of the clip list is a clip cell: its name, loop toggle and settings button.
        Spawner<AnimationsMenuSpawner>(canvas, templates, typeof(AnimationsMenu),
            setup: (s, menu) => SetSerialized(menu.GetComponent<AnimationsMenu>(), "cellTemplate", Part(menu, "cellTemplate", typeof(AnimationsMenuCell))));
        Spawner<AnimationPanelSpawner>(canvas, templates, typeof(AnimationPanel), setup: (s, menu) => AnimationPanelParts(menu));
        Spawner<AnimationColorPanelSpawner>(canvas, templates, typeof(AnimationColorPanel));
        Spawner<ControlSchemeSelectionPanelSpawner>(canvas, templates, typeof(ControlSchemeSelectionPanel));
        // The cell templates its Configure doesn't hide start hidden.
        Spawner<ControlSchemeMapConfigurationPanelSpawner>(canvas, templates, typeof(ControlSchemeMapConfigurationPanel), setup: (s, menu) =>
        {
            new[] { "digitalButtonTriggerTemplate", "analogButtonTriggerTemplate", "audioMovementTemplate", "closedLoopMovementTemplate" }.ToList().ForEach(t => menu.transform.Find(t).gameObject.SetActive(false));
            // Each audio cell's equalizer has its eight bands, and its waveform's time line its markers.
            foreach (ControlMapConfiguration_AudioEqualizerGizmo equalizer in menu.GetComponentsInChildren<ControlMapConfiguration_AudioEqualizerGizmo>(true))
            {
                SetSerialized(equalizer, "bands", Enumerable.Range(0, 8).Select(i => Holds(equalizer.gameObject, "Band " + i, typeof(ControlMapConfiguration_AudioEqualizerGizmoBandSubcell))
                    .GetComponent<ControlMapConfiguration_AudioEqualizerGizmoBandSubcell>()).ToList());
            }
            foreach (TimeStampView view in menu.GetComponentsInChildren<TimeStampView>(true))
            {
                new[] { "template0", "templateStandard", "templateFinal", "templateSpacer" }.ToList().ForEach(t => Holds(view.gameObject, t, typeof(TimeStampMarker)));
            }
        });
        Spawner<MediaMenuSpawner>(canvas, templates, typeof(MediaMenu), setup: (s, menu) =>
        {
            Holds(menu, "mediaTrackSubcellTemplate", typeof(MediaSubcell));
            Holds(menu, "customModelSubcellTemplate", typeof(MediaSubcellEditableModel));
        });
        Spawner<HardwareMenuSpawner>(canvas, templates, typeof(HardwareMenu), setup: (s, menu) => SetSerialized(menu.GetComponentInChildren<HardwareMenuDriverDetails>(true), "sectionParents",
            new[] { typeof(HardwareMenuDriverDetails_Name), typeof(HardwareMenuDriverDetails_Port), typeof(HardwareMenuDriverDetails_StatusAndUpload),
                typeof(HardwareMenuDriverDetails_Advanced_CommsType), typeof(HardwareMenuDriverDetails_Advanced_CurveHandling), typeof(HardwareMenuDriverDetails_Advanced_DriverDetails) }
            .Select(section => Holds(menu, "driverDetails/" + section.Name, section)).ToList()));
        Spawner<ModelSoloCompleteSpawner>(canvas, templates, typeof(ModelSoloComplete));
        Spawner<ModelSoloJointCreationSpawner>(canvas, templates, typeof(ModelSoloJointCreation));
        Spawner<ModelSoloScaleFactorSpawner>(canvas, templates, typeof(ModelSoloScaleFactor));
        Spawner<ModelSoloCollapseCreationSpawner>(canvas, templates, typeof(ModelSoloCollapseCreation));
        Spawner<ResolutionPanelSpawner>(canvas, templates, typeof(ResolutionPanel));
        // The input block answers no event: it is up from launch.
        Spawner<MenuSpawner_InputBlock>(canvas, templates, typeof(Menu_InputBlock), true);
        Spawner<MenuSpawner_LogOverlay>(canvas, templates, typeof(Menu_LogOverlay));
        Spawner<MenuSpawner_TutorialOverlay>(canvas, templates, typeof(Menu_TutorialOverlay), setup: (s, menu) =>
        {
            // Each window fades and hides with its own canvas group.
            SetSerialized(menu.GetComponent<Menu_TutorialOverlay>(), "textWindowCanvasGroup", menu.transform.Find("textWindow").gameObject.AddComponent<CanvasGroup>());
            SetSerialized(menu.GetComponent<Menu_TutorialOverlay>(), "videoWindowCanvasGroup", menu.transform.Find("videoWindow").gameObject.AddComponent<CanvasGroup>());
        });
        Spawner<MenuSpawner_NewHome>(canvas, templates, typeof(Menu_NewHome), true,
            setup: (s, menu) => Holds(menu, "recentProjectsCell/recentCellTemplate", typeof(HomeMenuRecentCell)));
        // Create and duplicate hand the clip modal's transition their outro clip.
        Spawner<EditAnimationClipModalSpawner>(canvas, templates, typeof(EditAnimationClipModal), isModal: true,
            setup: (s, menu) => Animate(menu.GetComponent<EditAnimationClipModal>(), null, null));
        // Each stage of the export wizard is drawn by its own transition (a hidden stage is
        // disabled), and the stages and their cells enable the wizard's own Next.
        Spawner<AnimationExportMenuSpawner>(canvas, templates, typeof(AnimationExportMenu), isModal: true, setup: (s, menu) =>
        {
            Holds(menu, "stageExport/driverTemplateCode", typeof(ExportAnimationStage_ExportDriverCell));
            foreach ((string stage, string transition) in new[] { ("stageSelectAnimations", "animationsTransition"), ("stageSelectEffectors", "effectorsTransition"),
                ("stageSettings", "settingsTransition"), ("stageExport", "exportTransition") })
            {
                DestroyImmediate(menu.transform.Find(transition).gameObject);
                SetSerialized(menu.GetComponent<AnimationExportMenu>(), transition, menu.transform.Find(stage).gameObject.AddComponent<TransitionableObject>());
            }
            foreach (Type part in new[] { typeof(ExportAnimationStage_SelectAnimations), typeof(ExportAnimationStage_SelectAnimations_AnimationCell), typeof(ExportAnimationStage_SelectEffectors),
                typeof(ExportAnimationStage_SelectEffectors_DriverCell), typeof(ExportAnimationStage_SelectEffectors_EffectorCell), typeof(ExportAnimationStage_Settings) })
            {
                Component wired = menu.GetComponentInChildren(part, true);
                DestroyImmediate(wired.transform.Find("nextButton").gameObject);
                SetSerialized(wired, "nextButton", menu.transform.Find("nextButton").GetComponent<JalveVioButton>());
            }
        });
        Spawner<MenuSpawner_ExportAudioModal>(canvas, templates, typeof(ExportAudioModal), isModal: true);
        Spawner<ControlSchemeModalSpawner>(canvas, templates, typeof(ControlSchemeModal), isModal: true);
        Spawner<MenuSpawner_ControlInputSelectionModal>(canvas, templates, typeof(Menu_ControlInputSelectionModal), isModal: true, setup: (s, menu) =>
        {
            Holds(menu, "devices/deviceCellTemplate", typeof(ControlMapUsbSelectionDeviceSubcell));
            Holds(menu, "usbInputs/inputCellTemplate", typeof(ControlMapUsbSelectionInputSubcell));
            Holds(menu, "usbInputs/inputCellParentTemplate", typeof(ControlMapUsbSelectionInputSubcell));
            Holds(menu, "microphones/microphoneCellTemplate", typeof(ControlMapSelectionMicrophoneSubcell));
        });
        Spawner<MenuSpawner_MediaSelectModal>(canvas, templates, typeof(Menu_MediaSelectModal), isModal: true,
            setup: (s, menu) => menu.transform.Find("template").gameObject.AddComponent<Button>());
        // The frame rates are listed in StandardFrameRate order, the channels as the LTC source
        // numbers them.
        Spawner<MenuSpawner_ExternalTimeSettings>(canvas, templates, typeof(UIMenu_ExternalTimeSettings), isModal: true, setup: (s, menu) =>
        {
            menu.transform.Find("frameRateDropdown").GetComponent<TMP_Dropdown>().AddOptions(Enum.GetValues<StandardFrameRate>().Select(r => ((FrameRate)r).AsFloat() + " FPS").ToList());
            menu.transform.Find("channelDropdown").GetComponent<TMP_Dropdown>().AddOptions(new List<string> { "0", "1" });
        });
        // The type stage holds a cell for each connection type.
        Spawner<MenuSpawner_DriverConnectionModal>(canvas, templates, typeof(DriverConnectionTypeModal), isModal: true, setup: (s, menu) =>
            SetSerialized(menu.GetComponentInChildren<DriverConnectionTypeModal_TypeStage>(true), "cells", Enum.GetValues<DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType>().Select(type =>
            {
                DriverConnectionTypeModal_ConnectionTypeCell cell = Holds(menu, "typeStage/" + type, typeof(DriverConnectionTypeModal_ConnectionTypeCell)).GetComponent<DriverConnectionTypeModal_ConnectionTypeCell>();
                cell.connectionType = type;
                return cell;
            }).ToList()));
        Spawner<MenuSpawner_UploadStrategy>(canvas, templates, typeof(Menu_UploadStrategy), isModal: true);
        Spawner<MenuSpawner_ProWirelessModal>(canvas, templates, typeof(Menu_ProWirelessModal), isModal: true, setup: (s, menu) =>
        {
            Holds(menu, "stage0GO", typeof(Menu_ProWirelessModal_Stage0));
            Holds(menu, "stage1GO", typeof(Menu_ProWirelessModal_Stage1));
            Holds(menu, "stage2GO", typeof(Menu_ProWirelessModal_Stage2));
            Holds(menu, "stage3GO", typeof(Menu_ProWirelessModal_Stage3));
            SetSerialized(menu.GetComponent<Menu_ProWirelessModal>(), "lights", new[] { 0, 1, 2, 3 }.Select(i => Holds(menu, "Light " + i, typeof(TweenedTransitionableObject)).GetComponent<TweenedTransitionableObject>()).ToArray());
        });
        Spawner<MenuSpawner_SelectBoltPort>(canvas, templates, typeof(Menu_SelectBoltPortModal), isModal: true,
            setup: (s, menu) => Holds(menu, "template", typeof(SelectBoltPortModalCell)));
        Spawner<MenuSpawner_BoltCalibration>(canvas, templates, typeof(BoltCalibrationMenu), isModal: true);
        Spawner<MenuSpawner_JointHomeMismatchModal>(canvas, templates, typeof(JointHomeMismatchModal), isModal: true);
        Spawner<MenuSpawner_LoadingModel>(canvas, templates, typeof(Menu_LoadingModel), isModal: true);
        Spawner<MenuSpawner_HelpMenu>(canvas, templates, typeof(Menu_HelpModal), isModal: true,
            setup: (s, menu) => Holds(menu, "tutorialTemplate", typeof(HelpModalTutorialCell)));
        Spawner<MenuSpawner_WhatsNew>(canvas, templates, typeof(WhatsNewMenu), isModal: true);
        Spawner<MenuSpawner_About>(canvas, templates, typeof(BaseMenu), isModal: true,
            setup: (s, menu) => Holds(menu, "Supporters", typeof(SupportersCell)));
        Spawner<GenericModalSpawner>(canvas, templates, typeof(Menu_GenericModal), isModal: true);
        Spawner<ExceptionPanelSpawner>(canvas, templates, typeof(ExceptionPanel), isModal: true);

        // Every input field draws its text in a text of its own, and the driver logs colour each
        // driver's name from one palette and filter drivers by a multi-select dropdown.
        foreach (TMP_InputField field in templates.GetComponentsInChildren<TMP_InputField>(true))
        {
            field.textComponent = Child(field.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        }
        foreach (HardwareLogCell cell in templates.GetComponentsInChildren<HardwareLogCell>(true))
        {
            SetSerialized(cell, "nameTextColors", new List<Color> { Color.cyan, Color.green, Color.yellow, Color.magenta });
        }
        // The driver details switch drivers halfway through their refresh clip, whose "refresh"
        // event the relay beside the Animation passes up to them.
        foreach (HardwareMenuDriverDetails details in templates.GetComponentsInChildren<HardwareMenuDriverDetails>(true))
        {
            Animation refresh = details.transform.Find("refreshAnimation").GetComponent<Animation>();
            refresh.clip = new AnimationClip { name = "refresh", legacy = true };
            refresh.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "SendAnimationEvent", stringParameter = "refresh" });
            refresh.gameObject.AddComponent<JalveVio.Core.CoreAnimation.AnimationEventSenderLegacy>();
        }
        // The port section's query field is part of its search row, which only the Search strategy
        // shows.
        foreach (HardwareMenuDriverDetails_Port port in templates.GetComponentsInChildren<HardwareMenuDriverDetails_Port>(true))
        {
            port.transform.Find("queryInput").SetParent(port.transform.Find("searchConnectParent"), false);
        }
        foreach (HardwareLogMenu log in templates.GetComponentsInChildren<HardwareLogMenu>(true))
        {
            log.transform.Find("dropdownFilter").GetComponent<TMP_Dropdown>().MultiSelect = true;
        }
        // The hardware menu's views sit in their tabs' groups, so a hidden tab's views (their upload
        // views too) are disabled.
        foreach (HardwareMenu hardware in templates.GetComponentsInChildren<HardwareMenu>(true))
        {
            foreach ((string view, string group) in new[] { ("statusMenu", "statusGroup"), ("portsList", "configureGroup"), ("driversList", "configureGroup"),
                ("driverDetails", "configureGroup"), ("driverLogMenu", "logGroup") })
            {
                hardware.transform.Find(view).SetParent(hardware.transform.Find(group), false);
            }
        }
    }

    /// <summary>
    /// The timeline's parts share its track list, time stamps and track colours: a cell template per
    /// kind of track, and on each keyframe view a row template (per kind of keyframe on the dope
    /// sheet) sharing the view's box selection. Row and marker templates start hidden.
    /// </summary>
    private static void AnimationPanelParts(GameObject menu)
    {
        Component Fit(Component owner, string field, Type type, params Component[] above)
        {
            Component part = Part(owner.gameObject, field, type, above);
            SetSerialized(owner, field, part);
            return part;
        }
        AnimationPanel panel = menu.GetComponent<AnimationPanel>();
        AnimationTracksView tracks = menu.GetComponentInChildren<AnimationTracksView>(true);
        Component time = Fit(panel, "timeStampView", typeof(TimeStampView));
        new[] { "template0", "templateStandard", "templateFinal", "templateSpacer" }.ToList().ForEach(t => Holds(time.gameObject, t, typeof(TimeStampMarker)));
        // A click or drag on the ruler's content scrubs the playhead.
        SetSerialized(time.transform.Find("scrollContent").gameObject.AddComponent<TimeStampClickHandler>(), "timeStampView", time);
        Component colors = Part(menu, "Track Colors", typeof(AnimationTrackColors));
        List<Color> palette = new List<Color> { Color.cyan, Color.green, Color.yellow, Color.magenta };
        SetSerialized(colors, "primaryColors", palette);
        SetSerialized(colors, "secondaryColors", palette.Select(c => Color.Lerp(c, Color.black, 0.5f)).ToList());
        Holds(menu, "Scroll Matchers", typeof(ScrollListMatcherOrchestrator));
        foreach ((string kind, Type cell) in new[] { ("Joint", typeof(AnimationTrackCellJoint)), ("CurvedEvent", typeof(AnimationTrackCellCurvedEvent)),
            ("OnOffEvent", typeof(AnimationTrackCellOnOff)), ("TriggerEvent", typeof(AnimationTrackCellTrigger)), ("Media", typeof(AnimationTrackCellMedia)),
            ("Motor", typeof(AnimationTrackCellMotor)), ("PoseBlend", typeof(AnimationTrackCellBlend)), ("PoseMixer", typeof(AnimationTrackCellMixer)),
            ("Color", typeof(AnimationTrackCellColor)), ("Empty", typeof(AnimationTrackCellEmpty)) })
        {
            Fit(tracks, "trackTemplate" + kind, cell, panel, tracks, time, colors);
        }
        Component dope = Part(menu.transform.Find("dopeParent").gameObject, "dopeView", typeof(AnimationKeyframesView_Dope), panel, tracks, time, colors);
        SetSerialized(dope, "renderMovementOnly", false);
        Component dopeBox = dope.transform.Find("boxSelection").GetComponent<UIBoxSelection>();
        foreach ((string field, Type builder, Type accessory) in new[] { ("viewTemplate", typeof(ConsolidatedTrackKeyframesImageBuilder), null),
            ("onOffViewTemplate", typeof(ConsolidatedOnOffTrackKeyframesImageBuilder), null),
            ("colorViewTemplate", typeof(ConsolidatedTrackKeyframesImageBuilderWithAccessoryObjects), typeof(ColorKeyframeAccessoryObject)),
            ("mediaViewTemplate", typeof(ConsolidatedTrackKeyframesImageBuilderWithAccessoryObjects), typeof(MediaKeyframeAccessoryObject)) })
        {
            Component row = Fit(dope, field, typeof(ConsolidatedTrackKeyframesView), dope, dopeBox, time, colors);
            row.gameObject.SetActive(false);
            Component image = Fit(row, "imageBuilderTemplate", builder, row, dope, dopeBox, time, colors);
            if (accessory != null)
            {
                GameObject template = Part(image.gameObject, "accessoryTemplate", accessory, row, dope, dopeBox, time, colors).gameObject;
                template.SetActive(false);
                SetSerialized(image, "accessoryTemplate", template);
            }
        }
        Component graph = Part(menu.transform.Find("graphParent").gameObject, "graphView", typeof(AnimationKeyframesView_Graph), panel, tracks, time, colors);
        Fit(graph, "viewTemplate", typeof(ConsolidatedGraphTrackKeyframesView), graph, graph.transform.Find("boxSelection").GetComponent<UIBoxSelection>(), time, colors).gameObject.SetActive(false);
        // A tangent handle is drawn and grabbed on its square, and dragged in the time line's
        // content, which starts the graph offset (TimeStampView's 55 px) left of where the handles
        // are drawn.
        GraphTrackHandlesView handles = graph.GetComponentInChildren<GraphTrackHandlesView>(true);
        SetSerialized(handles, "handleSize", 12f);
        SetSerialized(handles, "handleSizeVisual", 12f);
        handles.transform.Find("dragContainer").localPosition = new Vector3(-55, 0, 0);
        FollowTheRuler(time, tracks, dope, graph);
        SetSerialized(panel, "dopeView", dope);
        SetSerialized(panel, "graphView", graph);
        Fit(panel, "simulationView", typeof(AnimationSimulationView), panel, tracks, time, colors);
        Fit(panel, "toolsPanel", typeof(AnimationToolsPanel), panel, tracks, time, colors, graph);
        Part(menu, "Keyframe Drag", typeof(KeyframeDragHandler), panel, tracks, time, colors, graph);
        foreach (Component markers in new[] { Part(menu.transform.Find("dopeParent").gameObject, "Dope Markers", typeof(DopeMarkersView), panel, tracks, time, colors),
            Part(time.gameObject, "Clip Markers", typeof(ClipAnimationMarkers), panel, tracks, time, colors) })
        {
            foreach (Transform template in markers.transform)
            {
                template.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The time line spans the window, and its ruler is a scroll view whose content holds the
    /// markers between the graph offset and the end spacer (TimeStampView's 55 and 30 px), as wide
    /// as they are. The dope sheet's and the graph's scroll views span the same width and follow
    /// the ruler's width and scroll, and the track list's height and scroll; each keyframe row
    /// fills the content between those spacers from its left edge, so one x is one frame on the
    /// ruler, the rows and the handles. A keyframe is dragged in the ruler's content. The keyframe
    /// views scroll the ruler to the playhead.
    /// </summary>
    private static void FollowTheRuler(Component time, Component tracks, params Component[] views)
    {
        void Span(Component part, float left, float right)
        {
            RectTransform rect = (RectTransform)part.transform;
            rect.anchorMin = new Vector2(0, rect.anchorMin.y);
            rect.anchorMax = new Vector2(1, rect.anchorMax.y);
            rect.pivot = new Vector2(0, rect.pivot.y);
            rect.offsetMin = new Vector2(left, rect.offsetMin.y);
            rect.offsetMax = new Vector2(-right, rect.offsetMax.y);
        }
        RectTransform TopLeft(RectTransform rect)
        {
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = Vector2.zero;
            return rect;
        }
        ((RectTransform)time.transform).sizeDelta = new Vector2(Screen.width, ((RectTransform)time.transform).sizeDelta.y);
        RectTransform viewPort = (RectTransform)time.transform.Find("viewPort");
        Span(viewPort, 0, 0);
        RectTransform content = (RectTransform)time.transform.Find("scrollContent");
        content.SetParent(viewPort, false);
        TopLeft(content);
        content.gameObject.AddComponent<HorizontalLayoutGroup>();
        content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        DestroyImmediate(time.transform.Find("spawnParent").gameObject);
        SetSerialized(time, "spawnParent", content);
        foreach ((string spacer, float width) in new[] { ("graphOffsetSpacer", 55f), ("dummySpacer", 30f) })
        {
            Transform part = time.transform.Find(spacer);
            part.SetParent(content, false);
            part.gameObject.AddComponent<LayoutElement>().preferredWidth = width;
        }
        // The graph offset shows in the graph only, and the time line opens on the dope sheet.
        content.Find("graphOffsetSpacer").gameObject.SetActive(false);
        foreach (TimeStampMarker marker in time.GetComponentsInChildren<TimeStampMarker>(true))
        {
            DestroyImmediate(marker.transform.Find("layoutElement").gameObject);
            SetSerialized(marker, "layoutElement", marker.gameObject.AddComponent<LayoutElement>());
        }
        ScrollRect ruler = time.transform.Find("scrollRect").GetComponent<ScrollRect>();
        ruler.content = content;
        ruler.viewport = viewPort;
        ScrollRect trackList = tracks.transform.Find("thisScrollRect").GetComponent<ScrollRect>();
        trackList.content = (RectTransform)tracks.transform.Find("treeView/content");
        // The track list's cells stand one under another, laid out again as the tracks view asks.
        trackList.content.gameObject.AddComponent<VerticalLayoutGroup>();
        SetSerialized(tracks, "transformToRebuild", trackList.content);
        trackList.viewport = (RectTransform)Child(trackList.gameObject, "viewport").transform;
        trackList.viewport.anchorMin = Vector2.zero;
        trackList.viewport.anchorMax = Vector2.one;
        trackList.viewport.sizeDelta = Vector2.zero;
        // A row's keyframes are drawn 12 px wide from one atlas, unselected on its left half and
        // selected on its right, and hit where they are drawn.
        Texture2D atlas = new Texture2D(32, 16);
        Sprite[] keys = { Sprite.Create(atlas, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f)), Sprite.Create(atlas, new Rect(16, 0, 16, 16), new Vector2(0.5f, 0.5f)) };
        foreach (Component view in views)
        {
            bool graph = view is AnimationKeyframesView_Graph;
            float graphOffset = graph ? 55 : 0;
            ScrollRect scroll = view.transform.Find("scrollRect").GetComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(Screen.width, ((RectTransform)scroll.transform).sizeDelta.y);
            scroll.content = TopLeft((RectTransform)Child(scroll.gameObject, "content").transform);
            foreach ((ScrollRect target, bool horizontal) in new[] { (ruler, true), (trackList, false) })
            {
                ScrollListMatcher matcher = scroll.gameObject.AddComponent<ScrollListMatcher>();
                matcher.target = target;
                matcher.matchHorizontalSize = matcher.matchHorizontalScroll = horizontal;
                matcher.matchVerticalSize = matcher.matchVerticalScroll = !horizontal;
            }
            DestroyImmediate(view.transform.Find("keyframeSpawnParent").gameObject);
            RectTransform rows = (RectTransform)Child(scroll.content.gameObject, "keyframeSpawnParent").transform;
            rows.anchorMin = Vector2.zero;
            rows.anchorMax = Vector2.one;
            rows.sizeDelta = rows.anchoredPosition = Vector2.zero;
            if (graph)
            {
                Fill(rows);
            }
            Span(rows, graphOffset, 30);
            // The box fills the rows and measures from their top-left corner, where a dope row is
            // anchored (at its track's offset) and a graph row's height above its values' bottom.
            Transform box = view.transform.Find("boxSelection");
            box.SetParent(rows, false);
            Fill(box);
            ((RectTransform)box).pivot = new Vector2(0, 1);
            SetSerialized(view, "keyframeSpawnParent", rows);
            SetSerialized(view, "scrollRect", ruler);
            foreach (ConsolidatedTrackKeyframesView row in view.GetComponentsInChildren<ConsolidatedTrackKeyframesView>(true))
            {
                row.transform.SetParent(rows, false);
                ((RectTransform)row.transform).anchorMin = ((RectTransform)row.transform).anchorMax = new Vector2(0, 1);
                Span(row, 0, 0);
                ((RectTransform)row.transform).anchoredPosition = Vector2.zero;
                Span(row.clickHandler, 0, 0);
                Span(row.imageBuilderTemplate, 0, 0);
                // A dope row's keys are drawn, and boxed, in a key's height about its anchored y.
                ((RectTransform)row.imageBuilderTemplate.transform).sizeDelta = new Vector2(0, 12);
                SetSerialized(row.clickHandler, "boundsPositionReference", row.transform);
                row.keyframeWidth = 12;
                SetSerialized(row.imageBuilderTemplate, "unselectedSprite", keys[0]);
                SetSerialized(row.imageBuilderTemplate, "selectedSprite", keys[1]);
                row.clickHandler.transform.Find("dragContainer").localPosition = new Vector3(-graphOffset, 0, 0);
                if (graph)
                {
                    GraphRow(row, view, keys[0]);
                }
            }
        }
    }

    /// <summary>
    /// A graph row draws its keyframes at their values' height and hits and drags them there,
    /// measured, as its curve lines and tangent handles are, from its bottom-left corner: the row
    /// and its parts fill the graph's rows from there, and the graph's y container, whose bottom
    /// and top mark the values 0 and 1, spans the row's height from there. The handles and lines
    /// are drawn from the keyframes' atlas.
    /// </summary>
    private static void GraphRow(ConsolidatedTrackKeyframesView row, Component graph, Sprite sprite)
    {
        SetSerialized(row.imageBuilderTemplate, "evaluateY", true);
        SetSerialized(row.clickHandler, "evaluateYForClick", true);
        Transform handles = row.GetComponentInChildren<GraphTrackHandlesView>(true).transform;
        Transform lines = row.GetComponentInChildren<GraphTrackLinesView>(true).transform;
        foreach (Transform part in new[] { row.transform, row.clickHandler.transform, row.imageBuilderTemplate.transform, handles, handles.Find("selectionContainer"),
            handles.Find("handlesCellView"), handles.Find("lineListRenderer"), lines, lines.Find("lineTemplate") })
        {
            Fill(part);
        }
        foreach (Graphic drawn in new Graphic[] { handles.GetComponentInChildren<ConsolidatedTrackHandleCellsView>(true),
            handles.GetComponentInChildren<OptimizedLineListRenderer>(true), lines.GetComponentInChildren<TrackLineImageBuilder>(true) })
        {
            SetSerialized(drawn, "sprite", sprite);
        }
        RectTransform rect = (RectTransform)row.transform;
        RectTransform yRange = (RectTransform)graph.transform.Find("yContainter");
        yRange.pivot = new Vector2(yRange.pivot.x, 0);
        yRange.position = new Vector3(yRange.position.x, rect.position.y, 0);
        yRange.sizeDelta = new Vector2(yRange.sizeDelta.x, rect.rect.height);
        graph.transform.Find("yMin").position = yRange.TransformPoint(Vector3.zero);
        graph.transform.Find("yMax").position = yRange.TransformPoint(new Vector3(0, rect.rect.height, 0));
    }

    /// <summary>
    /// The part fills its parent, its pivot at the bottom-left corner.
    /// </summary>
    private static void Fill(Transform part)
    {
        RectTransform rect = (RectTransform)part;
        rect.anchorMin = rect.pivot = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = rect.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// The scene's own pointer and key handlers: the bottom drawer's top edge, whose drag resizes
    /// the bottom panel down to its smallest size and up to its distance from the canvas top, the
    /// box that selects parts in the 3D view, and Tab between fields.
    /// </summary>
    private static void CreateEdgeAndSelection(Transform canvas)
    {
        Create<AnimatePanelResizeDragHandler>("AnimatePanelResizeDragHandler", h =>
        {
            h.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, 8);
            SetSerialized(h, "cursor", new Texture2D(32, 32));
            SetSerialized(h, "hotSpot", new Vector2(16, 16));
            SetSerialized(h, "minSize", 200f);
            SetSerialized(h, "minDistanceFromTop", 100f);
        }, canvas.GetComponentInChildren<TabContents>().transform);
        Create<BoxSelection>("BoxSelection", b => Wire(b), canvas);
        Create<UIHotkeySelect>("UIHotkeySelect");
    }

    /// <summary>
    /// The studio's tutorial the help modal lists: its name, completion key, starting mode and two
    /// steps of text, the last ending at the Animate tab.
    /// </summary>
    private static TutorialSequence CreateTutorial()
    {
        TutorialSequence tutorial = ScriptableObject.CreateInstance<TutorialSequence>();
        tutorial.sequenceName = "Getting Started";
        tutorial.sequenceCompletionKey = "StudioGettingStarted";
        tutorial.startingMode = EventsDispatcherManager.Mode.Configure;
        foreach ((string header, string body) in new[] { ("Add a part", "Click Create in the part list and pick a part to add it to your project."),
            ("Animate it", "Open the Animate tab and move your part to key its movement on the timeline.") })
        {
            TutorialSequenceStep step = ScriptableObject.CreateInstance<TutorialSequenceStep>();
            step.Header = header;
            step.Body = body;
            tutorial.steps.Add(step);
        }
        // Opening the Animate tab completes the last step, and with it the tutorial.
        tutorial.steps[1].stepTrigger = TutorialSequenceStep.TutorialSequenceStepTrigger.GoToAnimate;
        tutorial.steps[1].requireTrigger = true;
        return tutorial;
    }

    /// <summary>
    /// The main camera with the orbit control, its target, the simulation camera and the canvas
    /// scale the scene gizmo is sized by.
    /// </summary>
    private static CameraControl CreateCameraRig()
    {
        // The canvas's rect covers the screen.
        CanvasScaleAdjuster scaleAdjuster = Create<CanvasScaleAdjuster>("Canvas", a =>
        {
            a.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            a.canvasScaler = a.GetComponent<CanvasScaler>();
        });
        GameObject target = new GameObject("Camera Target");
        return Create<CameraControl>("Main Camera", c =>
        {
            c.gameObject.tag = "MainCamera";
            c.gameObject.AddComponent<Camera>();
            c.Target = target.transform;
            c.simCamera = Child(c.gameObject, "Simulation Camera").AddComponent<Camera>();
            c.canvasScaleAdjuster = scaleAdjuster;
            c.transform.position = new Vector3(0, 2.5f, -5);
            c.transform.rotation = Quaternion.Euler(25, 0, 0);
        });
    }

    /// <summary>
    /// The object every part view is a copy of: the serialization depot with the model parent, the
    /// material, the highlight and one model template for each kind of part. Each part adds its own
    /// view class to its copy.
    /// </summary>
    private static GameObject CreatePartViewTemplate(Transform templates)
    {
        GameObject view = Template(templates, "Part View", typeof(HighlightEffect));
        PartSerializationDepot depot = view.AddComponent<PartSerializationDepot>();
        depot.modelParent = Child(view, "Model Parent");
        depot.handleProxy = Child(view, "Handle Proxy");
        depot.mat = new Material(Shader.Find("Standard"));
        depot.highlightProfile = ScriptableObject.CreateInstance<HighlightProfile>();
        depot.servoModelPrefab = Template(templates, "Servo Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.stepperModelPrefab = Template(templates, "Stepper Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.customMotorModelPrefab = Template(templates, "Custom Motor Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.dynamixelModelPrefab = Template(templates, "Dynamixel Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.poseBlendModelPrefab = Template(templates, "Pose Blend Model", typeof(MeshFilter), typeof(MeshRenderer));
        // The blend's canvas with its slider, dragger and a weight point template per dimension mode;
        // the points are copied beside their template.
        PoseBlendViewPrefab blend = depot.poseBlendModelPrefab.AddComponent<PoseBlendViewPrefab>();
        blend.weightPointTemplate1D = Child(depot.poseBlendModelPrefab, "Weight Point 1D");
        Wire(blend.weightPointTemplate1D.AddComponent<PoseBlendTargetView>());
        blend.weightPointTemplate2D = Child(depot.poseBlendModelPrefab, "Weight Point 2D");
        Wire(blend.weightPointTemplate2D.AddComponent<PoseBlendTargetView>());
        Wire(blend);
        depot.ikTargetPrefab = Template(templates, "IK Target", typeof(MeshFilter), typeof(MeshRenderer));
        depot.jointModelPrefab = Template(templates, "Joint Model", typeof(ArticulationJointViewModel));
        depot.eventModelPrefab = Template(templates, "Event Model", typeof(EventCasterViewPrefab));
        depot.targetPosePrefab = Template(templates, "Target Pose Model", typeof(RectTransform), typeof(TargetPoseViewModel));
        depot.referenceMediaModelPrefab = Template(templates, "Reference Media Model", typeof(ReferenceMediaViewPrefab));
        depot.poseMixerModelPrefab = Template(templates, "Pose Mixer Model");
        PoseMixerViewPrefab mixer = depot.poseMixerModelPrefab.AddComponent<PoseMixerViewPrefab>();
        SetSerialized(mixer, "cellTemplate", Template(templates, "Pose Mixer Cell", typeof(PoseMixerViewSubcell)));
        Wire(mixer);
        // Layer indices: parts, joints drawn over them, and hidden parts.
        depot.normalLayer = 9;
        depot.priorityLayer = 10;
        depot.invisibleLayer = 12;
        return view;
    }

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Each line, its level written in it, is a plain console line: the crash panel opens only
        // for the errors the engine reports.
        if (baseEvent is UIEvent_LogUpdated logUpdated && LogManager.Instance.consoleLog)
        {
            Debug.Log(logUpdated.newMessage.ToExportString());
        }
    }

    private void Start()
    {
        EventsManager.Instance.SendEvent(new UIEvent_AppStart());
        if (newProject)
        {
            // A new project starts in Configure mode, as a cleared one is left.
            EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
        }
    }
}
