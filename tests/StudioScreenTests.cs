using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using Xunit;

public class StudioScreenTests : SceneTest
{
    private static T Spawner<T>() where T : BaseMenuSpawner
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    private static M Menu<T, M>() where T : BaseMenuSpawner where M : BaseMenu
    {
        return (M)Spawner<T>().GetClone();
    }

    /// <summary>
    /// What the sender does opens the spawner's screen, and nothing throws, not even inside an
    /// event (the crash panel would be up).
    /// </summary>
    private static void Opens<T>(Action send) where T : BaseMenuSpawner
    {
        send();
        // The loading modal shows only once a load has taken a quarter second.
        EngineLoop.RunFrames(20);
        Assert.True(Spawner<T>().IsShown, typeof(T).Name);
        Assert.Null(EngineLoop.LastException);
        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
    }

    private static void Send(BaseEvent baseEvent)
    {
        EventsManager.Instance.SendEvent(baseEvent);
    }

    [Fact]
    public void EveryScreenOpensFromWhatItsSenderSends()
    {
        StartStudio();
        Assert.False(Spawner<MenuSpawner_NewHome>().IsShown);
        Assert.True(Spawner<ModeTabsSpawner>().IsShown);
        Assert.Equal(EventsDispatcherManager.Mode.Configure, EventsDispatcherManager.Instance.GetCurrentMode());

        Menu<HierarchyPanelSpawner, HierarchyPanel>().HandleCreateClicked();
        Assert.Equal(typeof(CreatePanel), EventsManager.Instance.GetLastSentEvent<UIEvent_MenuBecameActive>().menuToSetActive);

        Servo servo = new Servo();
        Opens<InspectorPanelSpawner>(() => PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = servo } }, false, servo));
        Assert.Contains(Menu<HierarchyPanelSpawner, HierarchyPanel>().GetComponentsInChildren<HierarchyCellItemView>(), c => c.itemNameLabel.text == servo.Name);
        Assert.True(Spawner<MotorConfigurationPanelSpawner>().IsShown);
        // The synchronization panel is up until the servo's driver, not connected, next changes status.
        Menu<MotorStatusPanelSpawner, MotorStatusPanel>().SynchronizeMotor();
        Assert.True(Spawner<MotorSynchronizationPanelSpawner>().IsShown);
        Opens<HintPanelSpawner>(() => Send(new UIEvent_ShowHint(new HintData("Hint", "Body"))));
        ArticulationJoint joint = new ArticulationJoint();
        Opens<JointOffsetsPanelSpawner>(() => PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = joint } }, false, joint));
        // The animate tab opens the timeline, whose dope sheet draws the servo's track once a jog keys it.
        ModeTabs tabs = Menu<ModeTabsSpawner, ModeTabs>();
        Opens<AnimationPanelSpawner>(() => tabs.HandleClick(tabs.GetComponentsInChildren<ModeTab>().First(t => t.modeType == ModeTabs.ModeType.Animate)));
        Send(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new MovementDriverTarget(servo.GetAnimatableDriver(), 0.5f) }));
        EngineLoop.RunFrames(2);
        Assert.NotNull(Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<ConsolidatedTrackKeyframesView>().keyframes[0]);

        // Closing the changed project asks first; Don't Save goes home.
        Opens<GenericModalSpawner>(() => Menu<ModeTabsSpawner, ModeTabs>().HandleClose());
        Opens<MenuSpawner_NewHome>(() => Menu<GenericModalSpawner, Menu_GenericModal>().OnButtonLeft());
        Opens<MenuSpawner_WhatsNew>(() => Menu<MenuSpawner_NewHome, Menu_NewHome>().ShowWhatsNew());
        Opens<MenuSpawner_About>(() => Menu<MenuSpawner_NewHome, Menu_NewHome>().ShowAbout());
        Opens<ModeTabsSpawner>(() => Menu<MenuSpawner_NewHome, Menu_NewHome>().NewProject());
        Assert.False(Spawner<MenuSpawner_NewHome>().IsShown);
        Assert.Equal(EventsDispatcherManager.Mode.Configure, EventsDispatcherManager.Instance.GetCurrentMode());
        // The help modal lists the scene's tutorial; its cell starts it.
        Opens<MenuSpawner_HelpMenu>(() => Menu<ModeTabsSpawner, ModeTabs>().ShowHelp());
        Opens<MenuSpawner_TutorialOverlay>(() => Menu<MenuSpawner_HelpMenu, Menu_HelpModal>().GetComponentInChildren<HelpModalTutorialCell>().BeginSequence());
        Opens<MenuSpawner_LogOverlay>(() => Menu<ModeTabsSpawner, ModeTabs>().Log());
        Opens<MenuSpawner_LoadingModel>(() => Send(new UIEvent_CustomModelLoadBegan(new List<CustomModelMedia>())));
        Opens<MenuSpawner_ExternalTimeSettings>(() => Send(new UIEvent_ShowExternalTimeSettingsModal()));
        Opens<MenuSpawner_ProWirelessModal>(() => Send(new UIEvent_SetUpProWireless()));
        Opens<MenuSpawner_SelectBoltPort>(() => Send(new UIEvent_ShowBoltConnectionPortModal()));
        Opens<MenuSpawner_DriverConnectionModal>(() => Send(new UIEvent_ShowDriverConnectionTypeModal(SerialCommsManager.Instance.GetDefaultController())));
        Menu<MenuSpawner_DriverConnectionModal, DriverConnectionTypeModal>().GetComponentsInChildren<DriverConnectionTypeModal_ConnectionTypeCell>()
            .Single(c => c.connectionType == DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Serial).HandleClick();
        EngineLoop.RunFrames(20);
        Assert.False(Spawner<MenuSpawner_DriverConnectionModal>().IsShown);
        Opens<MenuSpawner_UploadStrategy>(() => Send(new UIEvent_BeginSelectArduinoUploadType(SerialCommsManager.Instance.GetDefaultController())));

        Opens<AnimationsMenuSpawner>(() => EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate));
        Opens<EditAnimationClipModalSpawner>(() => Menu<AnimationsMenuSpawner, AnimationsMenu>().HandleCreateClicked());
        Menu<EditAnimationClipModalSpawner, EditAnimationClipModal>().Submit();
        Assert.Equal(2, AnimationManager.Instance.animationClips.Count);
        // A clip's row opens the modal on its clip, whose Delete removes it.
        Opens<EditAnimationClipModalSpawner>(() => Menu<AnimationsMenuSpawner, AnimationsMenu>().GetComponentsInChildren<AnimationsMenuCell>().Last().HandleSettings());
        Menu<EditAnimationClipModalSpawner, EditAnimationClipModal>().Delete();
        Assert.Single(AnimationManager.Instance.animationClips);
        Opens<AnimationExportMenuSpawner>(() => Menu<AnimationsMenuSpawner, AnimationsMenu>().HandleExportClicked());
        // The wizard's last stage lists each driver's code size.
        AnimationExportMenu export = Menu<AnimationExportMenuSpawner, AnimationExportMenu>();
        export.GoNext();
        export.GoNext();
        export.GoNext();
        Opens<ControlSchemeModalSpawner>(() => Menu<ControlSchemeSelectionPanelSpawner, ControlSchemeSelectionPanel>().EditControlSchemes());
        Opens<MenuSpawner_MediaSelectModal>(() => Send(new UIEvent_CreateAnimationTrackClicked()));
        servo = new Servo();
        PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = servo } }, false, servo);
        ControlSchemeManager.Instance.BeginAddControl(ControlSchemeManager.Instance.CreateNewControlScheme());
        Opens<MenuSpawner_ControlInputSelectionModal>(() => StudioSelectionManager.Instance.PartSelectionSet.SetSelection(servo));
        Opens<ControlSchemeMapConfigurationPanelSpawner>(() => Menu<MenuSpawner_ControlInputSelectionModal, Menu_ControlInputSelectionModal>().OnRestAPI());
        Opens<HardwareMenuSpawner>(() => EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware));
        Opens<MediaMenuSpawner>(() => EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Media));
        File.WriteAllText(Path.Combine(dataFolder, "Triangle.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
        Crosstales.FB.FileBrowser.NextAnswer = Path.Combine(dataFolder, "Triangle.obj");
        Opens<ModelSoloCompleteSpawner>(() => Menu<MediaMenuSpawner, MediaMenu>().AddCustomModel());
        Assert.True(Spawner<SoloModeTabSpawner>().IsShown);
        Menu<ModelSoloCompleteSpawner, ModelSoloComplete>().HandleClick();
        EngineLoop.RunFrames(2);
        Assert.Equal(EventsDispatcherManager.Mode.Media, EventsDispatcherManager.Instance.GetCurrentMode());
        Assert.Null(EngineLoop.LastException);
    }
}
