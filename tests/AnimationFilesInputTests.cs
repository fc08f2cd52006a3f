using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class AnimationFilesInputTests : JointRig
{
    [Fact]
    public void AnAutosaveKeepsAColourKey()
    {
        ColorEventCaster caster = Spawn(new ColorEventCaster());
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { ColorDriverTargetUtil.ColorToDimensionalTarget(Color.red, caster.GetAnimatableDriver()) }));
        // Past the 2 s autosave.
        EngineLoop.RunFrames(150);

        BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(caster);
        Assert.Equal(Color.red, ColorDriverTargetUtil.DimensionalTargetToColor(track.GetDriverTarget(0) as DimensionalMovementDriverTarget));
    }
}
