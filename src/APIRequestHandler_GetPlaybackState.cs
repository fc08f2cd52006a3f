/*
 * Reports the animation playback state plus a snapshot of every effector, and refuses with
 * UnprocessableEntity unless the editor is in Animate mode. The response carries the selected
 * clip's index and name, whether the player is running, the playtime and the clip duration in
 * milliseconds, and an "effectors" array. Each EffectorPart adds one record, with movement and
 * signal taken from its driver's current target according to the part type. Media effectors are
 * added only when they play on hardware and have a controller.
 */
using CalveVan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using JalveVio.Bottango;

public class APIRequestHandler_GetPlaybackState : APIRequestHandlerBase
{
    public override IAPIRequestAction HandleRequest(HttpListenerContext context)
    {
        if(JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() != JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            Utils.Log($"Received Request: Get Playback State. Response: Error - Not in animation mode", LogLevel.Info);
            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Cannot get animation state while not in animation mode");
            return null;
        }

        JObject responseBody = new JObject();
        // List IndexOf gives -1 if the selected clip is not in the list.
        responseBody.Add("selectedAnimationIndex", AnimationManager.Instance.animationClips.IndexOf(AnimationManager.Instance.selectedAnimationClip));
        responseBody.Add("selectedAnimationName", AnimationManager.Instance.selectedAnimationClip.name);
        responseBody.Add("isPlaying", AnimationManager.Instance.animationPlayer.Playing);
        responseBody.Add("playbackTimeInMS", AnimationManager.Instance.animationPlayer.GetCurrentPlaytime());
        // Converts the clip's length from frames at its own FPS, so it is in the same unit as
        // playbackTimeInMS.
        responseBody.Add("durationInMS", AnimationTimeUtils.FrameToMS(AnimationManager.Instance.selectedAnimationClip.durationInFrames, AnimationManager.Instance.selectedAnimationClip.FPS));
        Utils.Log($"Received Request: Get Playback State. Animation: {AnimationManager.Instance.selectedAnimationClip.name}, Playing: {AnimationManager.Instance.animationPlayer.Playing}, Time: {AnimationManager.Instance.animationPlayer.GetCurrentPlaytime()}ms", LogLevel.Info);


        JArray effectors = new JArray();       
        foreach (Part part in PartDepot.Instance.GetAllParts())
        {
            if (part is EffectorPart)
            {
                JObject effectorRecord = new JObject();
                effectorRecord.Add("name", part.Name);
                effectorRecord.Add("live", (part as EffectorPart).live);
                effectorRecord.Add("identifier", (part as EffectorPart).GetSerialIdentifier());
                // With no controller, the null-conditional leaves driverName and driverLive null
                // but the record is still emitted, unlike the media loop below, which skips such
                // effectors.
                effectorRecord.Add("driverName", SerialCommsManager.Instance.GetControllerForHardwareEffector(part as IHardwareEffector)?.Name);
                effectorRecord.Add("driverLive", SerialCommsManager.Instance.GetControllerForHardwareEffector(part as IHardwareEffector)?.IsLive);
                IAnimatableDriverTarget currentTarget = (part as EffectorPart).GetAnimatableDriver().GetCurrentTarget();
                if (part is Motor)
                {
                    effectorRecord.Add("movement", (currentTarget as MovementDriverTarget).targetMovement);
                    // Signal interpolates between the motor's min and max by targetMovement and
                    // rounds; e.g. min 1000, max 2000 and movement 0.25 give 1250, and Mathf.Lerp
                    // clamps movement outside 0..1.
                    effectorRecord.Add("signal", Mathf.RoundToInt(Mathf.Lerp((part as Motor).GetMinSignal(), (part as Motor).GetMaxSignal(), (currentTarget as MovementDriverTarget).targetMovement)));
                }
                else if (part is CurvedEventCaster)
                {
                    effectorRecord.Add("movement", (currentTarget as MovementDriverTarget).targetMovement);
                    // A curved event caster reports the same value for movement and signal.
                    effectorRecord.Add("signal", (currentTarget as MovementDriverTarget).targetMovement);
                }
                else if (part is OnOffEventCaster)
                {
                    // An on/off caster reports 1 or 0 in both fields.
                    effectorRecord.Add("movement", (currentTarget as OnOffDriverTarget).on ? 1 : 0);
                    effectorRecord.Add("signal", (currentTarget as OnOffDriverTarget).on ? 1 : 0);
                }
                // An EffectorPart of any other type is still added, only without movement or
                // signal keys.
                effectors.Add(effectorRecord);
            }
        }
        foreach(BotMediaEffector mediaEffector in MediaManager.Instance.GetAllMediaEffectors())
        {
            if (mediaEffector.playOnHardware)
            {
                JObject effectorRecord = new JObject();
                effectorRecord.Add("name", mediaEffector.GetName());
                effectorRecord.Add("live", mediaEffector.live);
                effectorRecord.Add("identifier", mediaEffector.GetSerialIdentifier());
                SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(mediaEffector);
                if (controller != null)
                {
                    effectorRecord.Add("driverName", controller.Name);
                    effectorRecord.Add("driverLive", controller.IsLive);
                    IAnimatableDriverTarget currentTarget = mediaEffector.GetAnimatableDriver().GetCurrentTarget();
                    // A null target means no media is playing; movement -1 and signal -1 mark
                    // that, and playingMedia is left out rather than set false.
                    if (currentTarget != null)
                    {
                        effectorRecord.Add("playingMedia", true);
                        MediaDriverTarget mediaTarget = currentTarget as MediaDriverTarget;
                        // A non-positive time from start reports movement 0; a positive one lies
                        // within the media's length, so the division below never divides by zero.
                        if (mediaTarget.timeFromStart <= 0)
                        {
                            effectorRecord.Add("movement", 0f);
                        }
                        else
                        {
                            // Movement is the elapsed fraction; e.g. 1500 into a 6000 length gives
                            // 0.25.
                            effectorRecord.Add("movement", (double)mediaTarget.timeFromStart / (double)mediaEffector.lengthInMS);
                        }
                        // Signal carries the raw time from start, in the same units as lengthInMS.
                        effectorRecord.Add("signal", mediaTarget.timeFromStart);
                    }
                    else
                    {
                        effectorRecord.Add("movement", -1f);
                        effectorRecord.Add("signal", -1);
                    }
                    effectors.Add(effectorRecord);
                }
            }
        }

        responseBody.Add("effectors", effectors);

        SendResponse(context, responseBody);
        return null;
    }
}
