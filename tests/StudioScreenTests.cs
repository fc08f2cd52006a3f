/*
 * Drives the studio's screens through the same handlers their buttons, cells and dropdowns call,
 * then checks which spawners are shown, what their labels read and what project state the action
 * left behind. Opens is the shared gate: it runs an action, gives the UI twenty frames, and fails
 * if the expected spawner stays hidden, if the frame loop caught an exception, or if the exception
 * panel came up. Send and Active are shorthands for an event sent through EventsManager and for a
 * child's own active flag. Many tests open one screen from the one before, so the order of calls
 * inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Uses the scene helpers it inherits through JointRig (Spawn, Menu, Spawner, Type, TypeSignal,
/// Select, Undo, Save, Open, Confirm) rather than building parts or menus directly.
/// </summary>
public class StudioScreenTests : JointRig
{
    /// <summary>
    /// What the sender does opens the spawner's screen, and nothing throws, not even inside an
    /// event (the crash panel would be up).
    /// </summary>
    private static void Opens<T>(Action send) where T : BaseMenuSpawner
    {
        // The action runs at once, but the screens it should open are only checked after the
        // frames below.
        send();
        // The loading modal shows only once a load has taken a quarter second.
        EngineLoop.RunFrames(20);
        // The spawner type's name is the failure message, so a failing run names the screen that
        // stayed hidden.
        Assert.True(Spawner<T>().IsShown, typeof(T).Name);
        // An exception caught while frames ran would otherwise go unnoticed, because the frame
        // loop keeps running after it.
        Assert.Null(EngineLoop.LastException);
        // Checked as well as LastException, because a failure inside an event handler shows up as
        // this panel instead.
        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
    }

    private static void Send(BaseEvent baseEvent)
    {
        // Runs no frames; callers run them when a screen has to catch up.
        EventsManager.Instance.SendEvent(baseEvent);
    }

    private static bool Active(Component screen, string path)
    {
        // Reads activeSelf rather than activeInHierarchy, so a child can count as active while a
        // parent of it is hidden. A path that is not found makes Transform.Find return null, and
        // the test then fails with a NullReferenceException.
        return screen.transform.Find(path).gameObject.activeSelf;
    }

    [Fact]
    public void ASpawnedPartShowsInTheInspectorAndTheHierarchy()
    {
        Servo servo = new Servo();
        // Spawning alone brings up the inspector; no click on the part is needed.
        Opens<InspectorPanelSpawner>(() => Spawn(servo));

        // The inspector's name field shows the default name of a new servo.
        Assert.Equal("Servo Motor", Menu<InspectorPanelSpawner, InspectorPanel>().GetComponentInChildren<NameCell>().GetComponentInChildren<TMP_InputField>().text);
        Assert.Contains(Menu<HierarchyPanelSpawner, HierarchyPanel>().GetComponentsInChildren<HierarchyCellItemView>(), c => c.itemNameLabel.text == servo.Name);
    }

    [Fact]
    public void AJointsOffsetsAndAStepperSynchronizationShowTheirPart()
    {
        Opens<JointOffsetsPanelSpawner>(() => Spawn(new ArticulationJoint()));
        // The joint's offsets panel titles its home gizmo with the joint's rotation.
        Assert.Contains("Rotation", Text(Menu<JointOffsetsPanelSpawner, JointOffsetsPanel>(), "homeGizmo/jointTitleLabel"));
        // The drawer opens at the panel's height.
        Assert.True(UnityEngine.Object.FindObjectOfType<TabContents>().GetComponent<UnityEngine.UI.LayoutElement>().preferredHeight > 0);

        // A stepper that can home only clockwise offers only that auto home.
        Spawn(new Stepper { validAutoSync = Stepper.ValidAutoSync.Clockwise });
        // The panel is up until the stepper's driver, not connected, next changes status.
        Menu<MotorStatusPanelSpawner, MotorStatusPanel>().SynchronizeMotor();
        // Read right after SynchronizeMotor with no frames in between: the panel is marked shown
        // as soon as it is asked for.
        Assert.True(Spawner<MotorSynchronizationPanelSpawner>().IsShown);
        MotorSynchronizationPanel panel = Menu<MotorSynchronizationPanelSpawner, MotorSynchronizationPanel>();
        // desiredInteractableState is the state the button is told to take, so this holds before
        // any fade has run.
        Assert.True(panel.transform.Find("clockwiseAutoButton").GetComponent<JalveVioButton>().desiredInteractableState);
        Assert.False(panel.transform.Find("counterClockwiseAutoButton").GetComponent<JalveVioButton>().desiredInteractableState);
    }

    [Fact]
    public void TheJointOffsetsPanelsHomeConflictFollowsTheSelectedJoint()
    {
        // Two joints whose servos' homes are typed at a quarter and at three quarters of their
        // range, off the joints' homes in the middle.
        ArticulationJoint first = AnimatedJoint(out Servo firstServo);
        ClickModeTab(ModeTabs.ModeType.Configure);
        // Twenty frames let the Configure panels finish folding in before the second joint is
        // built.
        EngineLoop.RunFrames(20);
        ArticulationJoint second = AnimatedJoint(out Servo secondServo);
        Select(firstServo);
        // Typed into the servo selected just above, because TypeSignal writes to whichever motor
        // the motor panel shows.
        TypeSignal("Home", 1250);
        Select(secondServo);
        TypeSignal("Home", 1750);
        // Each joint selected shows the offsets panel's conflict choice with its motor's home.
        foreach (var (joint, motorHome) in new[] { (first, " 0.25"), (second, " 0.75") })
        {
            Select(joint);
            EngineLoop.RunFrames(20);
            // The true argument finds the conflict panel even while it is inactive, so the next
            // line can check its shown state itself.
            JointHomeConflictPanel conflict = Menu<JointOffsetsPanelSpawner, JointOffsetsPanel>().GetComponentInChildren<JointHomeConflictPanel>(true);
            Assert.True(conflict.Transition.IsShown());
            // The second dropdown option offers the motor's home as a fraction of its range: 0.25
            // for 1250 and 0.75 for 1750. The leading space keeps a longer number with the same
            // ending from matching.
            Assert.EndsWith(motorHome, conflict.GetComponentInChildren<TMP_Dropdown>(true).options[1].text);
        }
    }

    [Fact]
    public void ABoundTypedPastTheSignalLimitStaysInsideItAndOffTheOtherBoundAtIt()
    {
        // Runs the same steps on two motor kinds, each spawned, and so selected, before its
        // signals are typed.
        foreach (Motor motor in new Motor[] { new CustomMotor(), new Servo() })
        {
            Spawn(motor);
            TypeSignal("Max", short.MaxValue);
            // Worked case: Max is 32767, and the Min typed as 40000 comes out at 32766, held
            // inside the limit and one below Max.
            TypeSignal("Min", 40000);
            // The cast makes both tuples (int, int); short.MaxValue alone is a short, while
            // short.MaxValue - 1 is already an int.
            Assert.Equal((short.MaxValue - 1, (int)short.MaxValue), (motor.GetMinSignal(), motor.GetMaxSignal()));
            TypeSignal("Max", 0);
            TypeSignal("Min", short.MaxValue);
            TypeSignal("Max", 40000);
            // The mirror case: Max is pulled down to 0, Min typed at 32767 stays there, and the
            // Max typed as 40000 ends at 32766, one off Min.
            Assert.Equal(((int)short.MaxValue, short.MaxValue - 1), (motor.GetMinSignal(), motor.GetMaxSignal()));
        }
    }

    [Fact]
    public void TheAnimateTabsTimelineDrawsAJoggedKey()
    {
        Servo servo = Spawn(new Servo());
        Opens<AnimationPanelSpawner>(() => ClickModeTab(ModeTabs.ModeType.Animate));
        // A jog event with a driver target is what a user's drag on the servo sends, and in
        // Animate mode it records a key.
        Send(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new MovementDriverTarget(servo.GetAnimatableDriver(), 0.5f) }));
        EngineLoop.RunFrames(2);

        // keyframes[0] is non-null only once the timeline view has drawn the new key.
        Assert.NotNull(Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<ConsolidatedTrackKeyframesView>().keyframes[0]);
    }

    [Fact]
    public void ClosingAChangedProjectAsksThenGoesHomeWhoseScreensShowTheVersion()
    {
        Spawn(new Servo());
        // Close with an unsaved change (the servo) asks first instead of leaving.
        Opens<GenericModalSpawner>(() => Menu<ModeTabsSpawner, ModeTabs>().HandleClose());
        Assert.Equal("Unsaved Changes", Text(Menu<GenericModalSpawner, Menu_GenericModal>(), "titleText"));
        // The left button leaves the project without saving and goes to the home screen.
        Opens<MenuSpawner_NewHome>(() => Menu<GenericModalSpawner, Menu_GenericModal>().OnButtonLeft());
        Assert.Equal("Version " + Application.version, Text(Menu<MenuSpawner_NewHome, Menu_NewHome>(), "appUpdateCell/versionLabel"));
        Opens<MenuSpawner_WhatsNew>(() => Menu<MenuSpawner_NewHome, Menu_NewHome>().ShowWhatsNew());
        WhatsNewMenu whatsNew = Menu<MenuSpawner_WhatsNew, WhatsNewMenu>();
        Assert.Equal("What's new in version " + Application.version, Text(whatsNew, "versionText"));
        // Exactly one entry is built from the release notes template.
        Assert.Single(whatsNew.GetComponentsInChildren<TMP_Text>(), t => t.name == "template(Clone)");
        // The supporters list has no source here: every tier is hidden.
        Opens<MenuSpawner_About>(() => Menu<MenuSpawner_NewHome, Menu_NewHome>().ShowAbout());
        // GetClone is used here because the About screen has no typed Menu helper in use.
        Assert.All(new[] { "t0Parent", "t1Parent", "t2Parent" }, tier => Assert.False(Active(Spawner<MenuSpawner_About>().GetClone(), "Supporters/" + tier)));

        // New Project hides home and starts empty in Configure mode.
        Opens<ModeTabsSpawner>(() => Menu<MenuSpawner_NewHome, Menu_NewHome>().NewProject());
        Assert.False(Spawner<MenuSpawner_NewHome>().IsShown);
        // The servo spawned at the start of the test is gone, so the new project does not carry
        // over parts.
        Assert.Empty(PartDepot.Instance.GetAllParts());
        Assert.Equal(EventsDispatcherManager.Mode.Configure, EventsDispatcherManager.Instance.GetCurrentMode());
    }

    [Fact]
    public void TheLogOverlayListsTheLogsLines()
    {
        Opens<MenuSpawner_LogOverlay>(() => Menu<ModeTabsSpawner, ModeTabs>().Log());

        // The overlay lists a line the log already holds, logged when the default driver was
        // created at startup.
        Assert.Contains(Menu<MenuSpawner_LogOverlay, Menu_LogOverlay>().GetComponentsInChildren<HardwareLogCell>(), c => Text(c, "logText") == "Create controller with name: Default Driver");
    }

    [Fact]
    public void TheLoadingModalShowsWhatItsEventsCarry()
    {
        // The model file is never written: only the load events are sent, so the modal shows what
        // they carry.
        CustomModelMedia media = new CustomModelMedia { mediaPath = new MediaPath(Path.Combine(dataFolder, "Arm.obj")) };
        Opens<MenuSpawner_LoadingModel>(() => Send(new UIEvent_CustomModelLoadBegan(new List<CustomModelMedia> { media })));
        Send(new UIEvent_CustomModelLoadProgressed(media, 0.5f));
        // A progress of 0.5 reads as 50%; only the end is checked, since the label may show more
        // of the path before the file name.
        Assert.EndsWith("Arm.obj 50%", Text(Menu<MenuSpawner_LoadingModel, Menu_LoadingModel>(), "modelText"));
    }

    [Fact]
    public void TheHardwareStatusOpensTheDriversModals()
    {
        // Set before the Driver tab opens, so the settings screen reads 1500 when it fills its
        // fields.
        ProjectDefaults.Instance.defaults.ltcSettings.jogTime = 1500;
        Opens<HardwareMenuSpawner>(() => ClickModeTab(ModeTabs.ModeType.Driver));
        HardwareMenu hardware = Menu<HardwareMenuSpawner, HardwareMenu>();

        Opens<MenuSpawner_ExternalTimeSettings>(() => hardware.GetComponentInChildren<LTCEnableMenu>().ShowSettings());
        Assert.Equal("1500", Menu<MenuSpawner_ExternalTimeSettings, UIMenu_ExternalTimeSettings>().transform.Find("jogDurationInput").GetComponent<StudioIntInputField>().inputField.text);

        // The driver is on USB: its cell is marked current, and the bridge needs a USB check first.
        Opens<MenuSpawner_DriverConnectionModal>(() => hardware.GetComponentInChildren<HardwareStatusMenuDriverConfigConnection>().OnShowConnectionModalClicked());
        DriverConnectionTypeModal_ConnectionTypeCell[] cells = Menu<MenuSpawner_DriverConnectionModal, DriverConnectionTypeModal>().GetComponentsInChildren<DriverConnectionTypeModal_ConnectionTypeCell>();
        DriverConnectionTypeModal_ConnectionTypeCell serial = cells.Single(c => c.connectionType == DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Serial);
        Assert.True(Active(serial, "currentTextHint"));
        Assert.True(Active(cells.Single(c => c.connectionType == DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Bridge), "disabledTextHintGO"));
        // Picking the connection type the driver already has closes the modal without a change.
        serial.HandleClick();
        EngineLoop.RunFrames(20);
        Assert.False(Spawner<MenuSpawner_DriverConnectionModal>().IsShown);

        // A board that names no model gets no recommendation.
        Opens<MenuSpawner_UploadStrategy>(() => hardware.GetComponentInChildren<HardwareMenuDriverUpdateFirmwareButtonView>().HandleUpload());
        // With no board model to go on, the recommended group stays hidden.
        Assert.False(Active(Menu<MenuSpawner_UploadStrategy, Menu_UploadStrategy>(), "recommendedGroup"));
    }

    [Fact]
    public void APeersBackupPortToggleShowsItsUSBRows()
    {
        // The default driver made the peer of a new one, as the wireless set-up does.
        CalveVan.SerialController peer = SerialCommsManager.Instance.GetDefaultController();
        HardwareMenu hardware = ConfigureDrivers();
        hardware.CreateController();
        // Index 1 is the controller just created, which assumes the default one sits first in the
        // list.
        new SerialControllerCommunicationSwitcherUtil(null).FinalizeSetPeer(peer, SerialCommsManager.Instance.GetAllControllers()[1]);
        EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(peer));
        // Sixty frames let the details panel rebuild for the newly selected controller.
        EngineLoop.RunFrames(60);
        HardwareMenuDriverDetails_Port port = hardware.GetComponentInChildren<HardwareMenuDriverDetails_Port>();
        Assert.False(Active(port, "usbStrategyParent"));
        // The toggle shows the USB rows at once, with no frames run.
        port.HandleSecondaryPortEnableToggle(true);
        Assert.True(Active(port, "usbStrategyParent"));
    }

    [Fact]
    public void TheWirelessSetUpStartsAtItsFirstStage()
    {
        // Only the wireless kit's project shows the hardware tab's wireless button.
        ProjectDefaults.Instance.defaults.projectType = ProjectDefaults.Defaults.ProjectType.Bolt;
        // Only needs to be non-empty for the wireless button to show; its value is not checked
        // here.
        ProjectDefaults.Instance.defaults.BoltKey = "Cogbrow";
        Opens<HardwareMenuSpawner>(() => ClickModeTab(ModeTabs.ModeType.Driver));
        Opens<MenuSpawner_ProWirelessModal>(() => Menu<HardwareMenuSpawner, HardwareMenu>().GetComponentInChildren<ProKitWirelessMenu>().HandleButtonClick());
        // The modal opens at its first stage, with the next stage hidden.
        Assert.True(Active(Menu<MenuSpawner_ProWirelessModal, Menu_ProWirelessModal>(), "stage0GO"));
        Assert.False(Active(Menu<MenuSpawner_ProWirelessModal, Menu_ProWirelessModal>(), "stage1GO"));
    }

    [Fact]
    public void AClipsRowOpensItsModalOnItsClip()
    {
        Opens<AnimationsMenuSpawner>(() => ClickModeTab(ModeTabs.ModeType.Animate));
        // A new project has one clip, the default one.
        AnimationsMenuCell row = Assert.Single(Menu<AnimationsMenuSpawner, AnimationsMenu>().GetComponentsInChildren<AnimationsMenuCell>());
        Assert.Equal("Default Animation", Text(row, "animationName"));

        Opens<EditAnimationClipModalSpawner>(() => row.HandleSettings());
        EditAnimationClipModal modal = Menu<EditAnimationClipModalSpawner, EditAnimationClipModal>();
        Assert.Equal("Edit Animation Clip", Text(modal, "headerText"));
        Assert.Equal("Default Animation", modal.transform.Find("nameField").GetComponentInChildren<TMP_InputField>().text);

        // Its Delete removes the clip; undo brings it back.
        BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
        // Delete removes the clip at once, with no confirmation step.
        modal.Delete();
        Assert.DoesNotContain(clip, AnimationManager.Instance.animationClips);
        Undo();
        // Undo puts the same clip object back into the list.
        Assert.Contains(clip, AnimationManager.Instance.animationClips);
    }

    [Fact]
    public void AClipShortenedInItsModalKeepsItsWorkAndRecordAreasInside()
    {
        // The 10 s clip's work area set to start at frame 200, then the clip cut to 4 s (120
        // frames).
        ClickModeTab(ModeTabs.ModeType.Animate);
        SetFrame(200);
        Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<AnimationToolsPanel>().SetWorkAreaStart();
        Opens<EditAnimationClipModalSpawner>(() => Assert.Single(Menu<AnimationsMenuSpawner, AnimationsMenu>().GetComponentsInChildren<AnimationsMenuCell>()).HandleSettings());
        EditAnimationClipModal modal = Menu<EditAnimationClipModalSpawner, EditAnimationClipModal>();
        // The clip runs at 30 frames a second, so a 4 s duration is 120 frames.
        Type(modal.transform.Find("inputS").GetComponent<StudioIntInputField>().inputField, "4");
        modal.Submit();

        BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
        Assert.Equal(120, clip.durationInFrames);
        // Worked case: the 300-frame clip's work area started at frame 200, past the new end. It
        // is pulled in to 119, one frame before the work area end at 120, and the record area end
        // is held at 120 too.
        Assert.Equal((119, 120, 120), (clip.workAreaStart, clip.workAreaEnd, clip.recordAreaEnd));
    }

    [Fact]
    public void TheSchemeModalAddsASchemeAndTheTrackModalSaysNoMediaIsLeft()
    {
        Opens<ControlSchemeSelectionPanelSpawner>(() => ClickModeTab(ModeTabs.ModeType.Animate));
        Opens<ControlSchemeModalSpawner>(() => Menu<ControlSchemeSelectionPanelSpawner, ControlSchemeSelectionPanel>().EditControlSchemes());
        ControlSchemeModal modal = Menu<ControlSchemeModalSpawner, ControlSchemeModal>();
        TMP_Dropdown schemes = modal.transform.Find("selectedSchemeDropdown").GetComponent<TMP_Dropdown>();
        // With no schemes, the dropdown holds a single placeholder option.
        Assert.Equal("No Input Schemes", Assert.Single(schemes.options).text);
        modal.CreatControlScheme();
        // The new scheme replaces the placeholder instead of being added beside it.
        Assert.Equal(Assert.Single(ControlSchemeManager.Instance.controlSchemes).name, Assert.Single(schemes.options).text);

        Opens<MenuSpawner_MediaSelectModal>(() => Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<AnimationTracksView>().CreateNewTrackClicked());
        // The default project has no media, so the track modal has nothing to offer.
        Assert.Equal("No Media Without a Track", Text(Menu<MenuSpawner_MediaSelectModal, Menu_MediaSelectModal>(), "titleText"));

        // While the scheme is practised, a part clicked leaves the scheme panel hidden.
        Servo servo = Spawn(new Servo());
        // Clears the selection so that Practice starts with no part picked.
        Select();
        modal.Practice();
        Select(servo);
        EngineLoop.RunFrames(20);
        // Twenty frames give the scheme panel time to appear if it were going to.
        Assert.False(Spawner<ControlSchemeSelectionPanelSpawner>().IsShown);
    }

    [Fact]
    public void ACustomModelImportedSolosThenListsInTheMediaMenu()
    {
        Opens<MediaMenuSpawner>(() => ClickModeTab(ModeTabs.ModeType.Media));
        // A minimal OBJ: three vertices and one face, a single triangle.
        File.WriteAllText(Path.Combine(dataFolder, "Triangle.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
        Crosstales.FB.FileBrowser.NextAnswer = Path.Combine(dataFolder, "Triangle.obj");
        // The file dialog's answer is set beforehand, so importing opens solo mode on the model
        // without a prompt.
        Opens<ModelSoloCompleteSpawner>(() => Menu<MediaMenuSpawner, MediaMenu>().AddCustomModel());
        Assert.Equal("Triangle.obj", Text(Menu<SoloModeTabSpawner, SoloModeTab>(), "modelName"));

        // Finishing solo mode goes back to the Media tab, where the model is now listed.
        Opens<MediaMenuSpawner>(() => Menu<ModelSoloCompleteSpawner, ModelSoloComplete>().HandleClick());
        Assert.Equal(EventsDispatcherManager.Mode.Media, EventsDispatcherManager.Instance.GetCurrentMode());
        Assert.Equal("Triangle.obj", Text(Assert.Single(Menu<MediaMenuSpawner, MediaMenu>().GetComponentsInChildren<MediaSubcellEditableModel>()), "titleText"));

        // A piece of the model placed by the create tab is locked: its name field is hidden.
        ClickModeTab(ModeTabs.ModeType.Configure);
        ClickCreateCell<CreateCellCustomModel>();
        // The media modal's first button picks the only model there is.
        Menu<MenuSpawner_MediaSelectModal, Menu_MediaSelectModal>().GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        // Last() takes the newest custom model part, the one just placed.
        Select(PartDepot.Instance.GetParts<CustomModel>().Last());
        EngineLoop.RunFrames(2);
        NameCell cell = Menu<InspectorPanelSpawner, InspectorPanel>().GetComponentInChildren<NameCell>();
        Assert.False(cell.nameField.gameObject.activeSelf);

        // Its colour picked as a custom colour shows the manual colour controls; the imported
        // material hides them.
        TMP_Dropdown colour = cell.modelColorDropdown;
        // Each option is found by its label, so reordering the dropdown does not break the test.
        colour.value = colour.options.FindIndex(o => o.text == "Custom Color");
        Assert.True(cell.colorPicker.gameObject.activeSelf);
        colour.value = colour.options.FindIndex(o => o.text == "Imported Material");
        Assert.False(cell.colorPicker.gameObject.activeSelf || cell.colorPresets.gameObject.activeSelf);

        // Its lock cell's unlock, confirmed, then undone: it is locked again, and so are its name
        // and transform fields.
        InspectorPanel inspector = Menu<InspectorPanelSpawner, InspectorPanel>();
        // Unlocking asks for confirmation first; Confirm below clicks the right button.
        Opens<GenericModalSpawner>(() => inspector.GetComponentInChildren<ModelLockCell>().HandleUnlockClick());
        Confirm();
        Assert.True(cell.nameField.gameObject.activeSelf);
        Undo();
        // Frames let the inspector redraw for the relocked model before its fields are checked.
        EngineLoop.RunFrames(2);
        Assert.False(cell.nameField.gameObject.activeSelf);
        Assert.False(inspector.GetComponentInChildren<TransformCell>().lockCanvasGroup.interactable);
    }

    [Fact]
    public void APartsColourPresetBringsItsColourBack()
    {
        StructureCube cube = Spawn(new StructureCube());
        Select(cube);
        EngineLoop.RunFrames(2);
        NameCell cell = Menu<InspectorPanelSpawner, InspectorPanel>().GetComponentInChildren<NameCell>();
        // The colour row comes up folded; its arrow unfolds the picker with its presets.
        Assert.False(cell.colorPicker.gameObject.activeInHierarchy || cell.colorPresets.gameObject.activeInHierarchy);
        // The same handler folds the row away again at the end of the test.
        cell.HandleColorClick();
        Assert.True(cell.colorPicker.gameObject.activeInHierarchy && cell.colorPresets.gameObject.activeInHierarchy);
        // The scene's listener, which the engine stand-in's copy of the cell doesn't carry: a pick
        // is the cell's handler.
        cell.colorPicker.onValueChanged.AddListener(cell.HandleColorChange);
        cell.colorPicker.CurrentColor = Color.red;
        // The preset stores the colour current at the moment it is made, red, even though blue is
        // picked next.
        cell.colorPresets.HandleCreatePresetClicked();
        cell.colorPicker.CurrentColor = Color.blue;
        Transform swatches = cell.colorPresets.transform.Find("layout");
        // Only active Images are counted, and there is exactly one swatch, holding red.
        Assert.Equal(Color.red, Assert.Single(swatches.GetComponentsInChildren<UnityEngine.UI.Image>()).color);
        Assert.True(cell.colorPresets.transform.Find("clearAllButton").gameObject.activeSelf);

        // The swatch is picked by its index under the layout, so the order of that layout's
        // children matters here.
        cell.colorPresets.HandleColorPresetClicked(swatches.GetChild(1).gameObject);
        // Picking the preset sets the part back to red even though the picker holds blue.
        Assert.Equal(Color.red, cube.Color);
        cell.colorPresets.ClearAll();
        // A frame is run because Unity destroys objects only at the end of the frame.
        EngineLoop.RunFrames(1);
        Assert.Empty(swatches.GetComponentsInChildren<UnityEngine.UI.Image>());
        cell.HandleColorClick();
        Assert.False(cell.colorPicker.gameObject.activeInHierarchy || cell.colorPresets.gameObject.activeInHierarchy);
        // Checks that none of the colour handlers threw while the frames ran.
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void AColourEventInAnimateShowsTheColourPanelWhosePickKeysItsTrackUntilAServoIsSelected()
    {
        Servo servo = Spawn(new Servo());
        // A new part is selected: the mode opens with the colour event selected.
        ColorEventCaster light = Spawn(new ColorEventCaster());
        Opens<AnimationColorPanelSpawner>(() => ClickModeTab(ModeTabs.ModeType.Animate));
        // A colour event does not bring up the control scheme panel.
        Assert.False(Spawner<ControlSchemeSelectionPanelSpawner>().IsShown);
        Menu<AnimationColorPanelSpawner, AnimationColorPanel>().OnColorChanged(new Color(1f, 0f, 0.25f));
        // The drag's end is what commits the colour as a key.
        Menu<AnimationColorPanelSpawner, AnimationColorPanel>().OnColorDragEnded();
        EngineLoop.RunFrames(2);
        BotAnimationTrack track = Assert.Single(AnimationManager.Instance.selectedAnimationClip.animationTracks);
        Assert.Same(light, track.animatable);
        // The key at time 0 turns back into the colour that was picked.
        Assert.Equal(new Color(1f, 0f, 0.25f), ColorDriverTargetUtil.DimensionalTargetToColor((DimensionalMovementDriverTarget)track.GetDriverTarget(0)));

        // Selecting the servo swaps the colour panel for the scheme panel; selecting the light
        // brings it back.
        Opens<ControlSchemeSelectionPanelSpawner>(() => Select(servo));
        Assert.False(Spawner<AnimationColorPanelSpawner>().IsShown);
        Opens<AnimationColorPanelSpawner>(() => Select(light));
    }

    [Fact]
    public void OpeningAProjectWithAServoSelectedShowsNoCrashPanel()
    {
        Servo servo = Spawn(new Servo());
        // Saved before the servo is selected, so the file holds the part and no selection.
        string file = Path.Combine(dataFolder, "Saved.btngo");
        Save(file);
        Opens<MotorStatusPanelSpawner>(() => Select(servo));

        // The cleared selection hides the motor status panel while the open restores the drivers.
        Opens<ModeTabsSpawner>(() => Open(file));
        // Opening replaces the project's parts instead of adding to them, so there is one servo,
        // not two.
        Assert.Single(PartDepot.Instance.GetParts<Servo>());
    }

    [Fact]
    public void OpeningAProjectEmptiesTheDriverSearchQueue()
    {
        // The driver set to search by unique ID, which it has none of yet, is queued for the searcher.
        CalveVan.SerialController driver = SerialCommsManager.Instance.GetDefaultController();
        // Choice 2 of the port's toggle group is the search by unique ID described above.
        ConfigureDrivers().GetComponentInChildren<HardwareMenuDriverDetails_Port>().HandleToggleGroupChanged(2);
        // Up to 120 frames for the driver to join the queue.
        Assert.True(EngineLoop.RunUntil(() => SerialCommsManager.Instance.controllersWaitingForSearcher.Contains(driver), 120));
        string file = Path.Combine(dataFolder, "Saved.btngo");
        Save(file);
        Opens<ModeTabsSpawner>(() => Open(file));
        // The open has cleared the queue, so the driver queued before saving is no longer waiting.
        Assert.DoesNotContain(driver, SerialCommsManager.Instance.controllersWaitingForSearcher);
    }

    [Fact]
    public void AHintsCancelEndsIt()
    {
        Spawn(new Servo());
        Spawn(new ArticulationJoint());
        // The joint spawned last is selected, so the inspector shows its motor link cell.
        Opens<HintPanelSpawner>(() => Menu<InspectorPanelSpawner, InspectorPanel>().GetComponentInChildren<MotorLinkCell>().SelectMotor());
        Assert.Equal("Select a motor for this joint.", Text(Menu<HintPanelSpawner, Hint>(), "bodyText"));
        // The first button is the hint's cancel.
        Menu<HintPanelSpawner, Hint>().OnButton1();
        // Twenty frames let the hint finish hiding.
        EngineLoop.RunFrames(20);
        Assert.False(Spawner<HintPanelSpawner>().IsShown);
    }

    [Fact]
    public void HelpListsTheTutorialWhoseCellStartsItsStepsCompletingAtTheAnimateTab()
    {
        Opens<MenuSpawner_HelpMenu>(() => Menu<ModeTabsSpawner, ModeTabs>().ShowHelp());
        HelpModalTutorialCell cell = Assert.Single(Menu<MenuSpawner_HelpMenu, Menu_HelpModal>().GetComponentsInChildren<HelpModalTutorialCell>());
        Assert.Equal("Getting Started", Text(cell, "headerText"));
        Opens<MenuSpawner_TutorialOverlay>(() => cell.BeginSequence());
        TutorialOverlay_TextWindow window = Menu<MenuSpawner_TutorialOverlay, Menu_TutorialOverlay>().GetComponentInChildren<TutorialOverlay_TextWindow>();
        Assert.Equal("Add a part", Text(window, "headerText"));
        // The tutorial has two steps, and it opens on the first.
        Assert.Equal("1 / 2", Text(window, "countText"));
        // Back on the first step stays there.
        window.BackStep();
        Assert.Equal("1 / 2", Text(window, "countText"));
        // Going back from the first step must not throw.
        Assert.Null(EngineLoop.LastException);
        window.NextStep();
        Assert.Equal("2 / 2", Text(window, "countText"));

        // Opening the Animate tab completes the second step, which ends the sequence.
        Opens<AnimationPanelSpawner>(() => ClickModeTab(ModeTabs.ModeType.Animate));
        Assert.Equal("Getting Started", EventsManager.Instance.GetLastSentEvent<UIEvent_TutorialSequenceCompleted>().sequence.sequenceName);
        // Completion is stored under the tutorial's tag in player prefs.
        Assert.Contains("StudioGettingStarted", PlayerPrefsHelper.GetTagsForKey("completedTutorials"));
        // The overlay closes once the sequence is done.
        Assert.False(Spawner<MenuSpawner_TutorialOverlay>().IsShown);
    }
}
