/*
 * Walks two studio flows on the joint rig: the export wizard's steps when an event caster cannot
 * go live, and binding a gamepad button to a servo control in the input modal. Each test builds
 * parts, drives menus through their handlers, runs frames and checks the resulting state.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class StudioTemplateTests : JointRig
{
    [Fact]
    public void TheExportWizardsNextIsBlockedByAnUnpinnedEventCasterAndBackKeepsOneRowPerClip()
    {
        // Two events with no pin share the default identifier; the keyed one can't go live.
        OnOffEventCaster caster = Spawn(new OnOffEventCaster());
        Spawn(new OnOffEventCaster());
        ClickModeTab(ModeTabs.ModeType.Animate);
        // A keyed jog on the first caster gives the clip a track, so the export has something to
        // check.
        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new OnOffDriverTarget(caster.GetAnimatableDriver(), true) }));
        EngineLoop.RunFrames(2);

        Menu<AnimationsMenuSpawner, AnimationsMenu>().HandleExportClicked();
        EngineLoop.RunFrames(20);
        AnimationExportMenu export = Menu<AnimationExportMenuSpawner, AnimationExportMenu>();
        JalveVioButton next = export.transform.Find("nextButton").GetComponent<JalveVioButton>();
        export.GoNext();
        EngineLoop.RunFrames(2);
        // The attempted Next leaves the button not interactable, because the keyed caster cannot
        // go live.
        Assert.False(next.interactable);
        export.GoBack();
        EngineLoop.RunFrames(2);
        // Going back rebuilds the clip list, and with one clip a single row shows the rows were
        // not added twice.
        Assert.Single(export.GetComponentsInChildren<ExportAnimationStage_SelectAnimations_AnimationCell>());
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void AGamepadsButtonIsPickedInTheInputModal()
    {
        // The gamepad is plugged in before the modal opens, so it is listed as the only device.
        PlugGamepad();
        Servo servo = Spawn(new Servo());
        BaseMenu modal = AddControl(servo, out _);
        Assert.Single(modal.GetComponentsInChildren<ControlMapUsbSelectionDeviceSubcell>()).Select();
        modal.GetComponentsInChildren<ControlMapUsbSelectionInputSubcell>().Single(c => Text(c, "nameText") == "Button South").Select();
        // The path of Button South is what the rebinding map stores at binding index 0.
        Assert.Equal("/Gamepad/buttonSouth", ((ControlMapInputProvider_InputSystem)ControlSchemeManager.Instance.editInstance.rebindingControlMap.GetInputProviderAtBindingIndex(0)).binding);
    }
}
