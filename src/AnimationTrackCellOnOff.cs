using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

#nullable enable

/// <summary>
/// The animation track UI element when viewing tracks
/// for an on/off state
/// </summary>
public class AnimationTrackCellOnOff : AnimationTrackCell
{
    /// <summary>
    /// UI element to allow the user to set a binary on or off state
    /// </summary>
    [SerializeField] JalveVioToggle onOffToggle = null!;

    /// <summary>
    /// UI element used as a simple spacer, the expanded sub cell would normally be here but
    /// there is no need for it in this case
    /// </summary>
    [SerializeField] GameObject markerSpacer = null!;

    /// <summary>
    /// The UI element containing the toggle
    /// </summary>
    public GameObject toggleParent = null!;

    /// <summary>
    /// The base call runs first because animationTrack comes from it.
    /// </summary>
    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        trackName.text = (animationTrack.animatable as Part)!.Name;

        // Sets the toggle from the driver's current target. The false argument is used on this
        // first set, while Update later passes true when it corrects the toggle.
        onOffToggle.SetState((animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget)!.on, false);

        // On/off tracks have no subcells, so the expand control is hidden.
        expandImageGO.SetActive(false);
    }

    /// <summary>
    /// User called to add an on/off keyframe
    /// </summary>
    public override void HandleAddKeyframeClicked()
    {
        base.HandleAddKeyframeClicked();

        // Adds a keyframe only when the selected frame has none, and records it with the driver's
        // current on state.
        if (animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame) == null)
        {
            BotKeyframe newKeyframe = new OnOffKeyframe(animationTrack, AnimationManager.Instance.SelectedFrame, (animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget)!.on);
            animationTrack.AddKeyframes(new System.Collections.Generic.List<BotKeyframe>() { newKeyframe });

            var keyframesAdded = new System.Collections.Generic.Dictionary<BotAnimationTrack, System.Collections.Generic.List<BotKeyframe>>();
            keyframesAdded.Add(newKeyframe.animationTrack, new System.Collections.Generic.List<BotKeyframe>() { newKeyframe });
            // Registers the keyframe it just added as an undoable addition.
            StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(keyframesAdded, new System.Collections.Generic.List<KeyframeInsertionNeighbor>()));
        }
    }

    protected override void Update()
    {
        base.Update();

        //make sure the toggle in case of external invalidations
        if (onOffToggle.isOn != (animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget)!.on)
        {
            onOffToggle.SetState((animationTrack.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget)!.on, true);
        }
    }

    /// <summary>
    /// A listener for the toggle this element owns being clicked
    /// </summary>
    /// <param name="on"></param>
    public void HandleToggleClick(bool on)
    {
        // The keyframe is captured before the jog so the undo state holds its old value.
        OnOffKeyframeEditedCommandState? onOffKeyframeEditedCommandState = null;
        BotKeyframe? existingKeyframe = animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
        if (existingKeyframe is OnOffKeyframe)
            onOffKeyframeEditedCommandState = new OnOffKeyframeEditedCommandState((existingKeyframe as OnOffKeyframe)!);

        var onOffDriverTarget = new OnOffDriverTarget(animationTrack.animatable!.GetAnimatableDriver(), on);
        var jog = new System.Collections.Generic.List<IAnimatableDriverTarget>() { onOffDriverTarget };
        Jogger.SendJog(jog);
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(jog));


        if (onOffKeyframeEditedCommandState != null)
        {
            // Recapture is called after the jog so the undo state also holds the new value. The
            // undo entry is recorded only when a keyframe already existed on the frame.
            onOffKeyframeEditedCommandState.Recapture();
            StudioUndo.Instance.RegisterCommandState(onOffKeyframeEditedCommandState);
        }
    }

    public override void ToggleExpand(bool playTweener)
    {
        // The spacer fills the place a subcell would take. isExpanded still holds its old value
        // because the base has not toggled it yet.
        markerSpacer.SetActive(!isExpanded);
        base.ToggleExpand(playTweener);
    }

    /// <summary>
    /// hide the toggle when invalid
    /// </summary>
    /// <param name="animated"></param>
    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);
        toggleParent.SetActive(valid);
    }
}
