using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Step completes on entering Animate mode. It also selects the Bolt's demo clip, or adds a default
/// clip if the demo clip is missing and the project has one.
/// </summary>
public class TutorialTriggerMonitor_Animate : ITutorialTriggerMonitor, IEventResponder
{
    private Action onComplete;
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_SetModeAnimate)
        {
            // Other Bolt keys leave the name empty, so a clip is matched only if its name is
            // empty.
            string clipName = "";
            if (ProjectDefaults.Instance.defaults.BoltKey == "Maxwell")
            {
                clipName = "When I'm Put Together";
            }
            else if (ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow")
            {
                clipName = "The Ballad of Captain Cogbrow";
            }

            bool foundClip = false;
            if (AnimationManager.Instance.selectedAnimationClip.name == clipName)
            {
                // The clip is already selected, so only the playtime is reset to the start.
                EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(0, true));
                foundClip = true;
            }
            else
            {
                foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
                {
                    if(clip.name == clipName)
                    {
                        AnimationManager.Instance.SelectAnimationClip(clip, 0);
                        foundClip = true;
                        break;
                    }
                }
            }
            if (!foundClip && ProjectDefaults.Instance.defaults.defaultClips.Count > 0)
            {
                // Only a project with default clips (a Bolt kit's) gets one; a studio project has
                // none. The clip added to the project is a copy, not the default itself, and it is
                // registered for undo.
                BotAnimationClip defaultClip = ProjectDefaults.Instance.defaults.defaultClips[0].Duplicate(false);
                AnimationManager.Instance.AddAnimationClip(defaultClip);
                StudioUndo.Instance.RegisterCommandState(new AnimatonClipCreatedCommandState(defaultClip));
            }
            AnimationManager.Instance.enableFullscreenVideo = true;
            onComplete();
        }
    }

    public void Begin(Action onComplete)
    {
        this.onComplete = onComplete;
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void Dispose()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public bool ShouldCompleteSequence()
    {
        return false;
    }
}
