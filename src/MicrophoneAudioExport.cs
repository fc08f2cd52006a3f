/*
 * Asks whether to keep a microphone recording and, on confirmation, saves it as a WAV file at a
 * path the user picks. It then loads that file as project media and places it on the selected
 * animation clip at the recording's start frame. BeginExport shows a modal whose confirm action
 * calls ConfirmExport. ConfirmExport opens a save dialog; its callback trims the clip to the
 * recorded duration, writes it, and adds or refreshes the media. OnAudioReimported then replaces
 * or creates the track's keyframes under a single undoable command.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public static class MicrophoneAudioExport
{
    public static void BeginExport(AudioClip clip, int frameStart, long clipDuration)
    {
        // The third argument is the confirm action; it captures clip, frameStart and clipDuration
        // for ConfirmExport.
        GenericModalData modalData = new GenericModalData(
            "Save Microphone Recording to File?",
            "Would you like to save the recorded audio to a file and import it into the project?",
            () =>
            {
                ConfirmExport(clip, frameStart, clipDuration);
            }
        );
        modalData.buttonLeftText = "Discard Audio";
        modalData.buttonRightText = "Save Audio";

        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }

    private static void ConfirmExport(AudioClip clip, int frameStart, long clipDuration)
    {
        System.Action<string> savePathCallback = (returnedPath) =>
        {
            // An empty path ends the callback with nothing written or imported.
            if (returnedPath == string.Empty)
            {
                return;
            }

            float[] clipSampleData = new float[clip.samples * clip.channels];
            clip.GetData(clipSampleData, 0);

            // clipDuration is in milliseconds, so 2500 ms at 44100 Hz gives ceil(2.5 × 44100) =
            // 110250 sample frames. The clip is cut only when it holds more frames than that.
            int trimmedLength = Mathf.CeilToInt((float)clipDuration / 1000 * clip.frequency);
            AudioClip clipToSave = clip;

            if (trimmedLength < clip.samples)
            {
                // GetData interleaves channels, so the trimmed copy keeps the first trimmedLength
                // × channels floats; for stereo, 110250 frames is 220500 values.
                float[] trimmedData = new float[trimmedLength * clip.channels];
                for (int n = 0; n < trimmedData.Length; ++n)
                {
                    trimmedData[n] = clipSampleData[n];
                }

                AudioClip trimmedClip = AudioClip.Create(clip.name, trimmedLength, clip.channels, clip.frequency, false);
                trimmedClip.SetData(trimmedData, 0);
                clipToSave = trimmedClip;
            }

            AudioClipWavGenerator.Save(returnedPath, clipToSave);
            // The clip destroyed here is the trimmed copy, or the original clip itself when no
            // trimming happened.
            Object.Destroy(clipToSave);

            MediaPath mediaPath = new MediaPath(returnedPath);

            // if we are already loading this media, we want to refresh it
            if (MediaManager.Instance.GetMediaEffectorForPath(mediaPath) != null)
            {
                // In both branches, OnAudioReimported is handed to the media manager as a callback
                // rather than called directly, so its effector lookup happens when the manager
                // invokes it.
                MediaManager.Instance.UpdateMediaPath(mediaPath, mediaPath, false, () =>
                {
                    OnAudioReimported(mediaPath, frameStart);
                });
            }
            else
            {
                MediaManager.Instance.AddMediaFromPath(mediaPath, () =>
                {
                    OnAudioReimported(mediaPath, frameStart);
                });
            }
        };

        FileBrowserSingleton.Instance.SaveFile("Untitled Audio", "wav", savePathCallback);  
    }

    static void OnAudioReimported(MediaPath mediaPath, int frameStart)
    {
        BotMediaEffector mediaEffector = MediaManager.Instance.GetMediaEffectorForPath(mediaPath);
        BotAnimationTrack existing = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(mediaEffector);
        // With an existing track, all of its keyframes are replaced by one media keyframe that
        // starts at frameStart and spans the effector's length in ms. The removal and the addition
        // form a single undo step named "Add Recorded Audio".
        if(existing != null)
        {
            List<BotKeyframe> prevKeyframes = existing.GetAllKeyframes();
            existing.RemoveKeyframes(prevKeyframes, false);

            MediaKeyframe newMediaKeyframe = new MediaKeyframe(existing, frameStart, (existing.animatable as BotMediaEffector).lengthInMS);
            List<BotKeyframe> newKeyframes = new List<BotKeyframe>(){ newMediaKeyframe };

            existing.AddKeyframes(newKeyframes);

            var removedKeyframeDict = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            removedKeyframeDict.Add(existing, prevKeyframes);

            var addedKeyframeDict = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            addedKeyframeDict.Add(existing, newKeyframes);

            MultipleCommandWrapper newCommand = new MultipleCommandWrapper(new List<ICommandState>(), "Add Recorded Audio");
            newCommand.constituantCommands.Add(new KeyframesRemovedCommandState(removedKeyframeDict, new List<KeyframeInsertionNeighbor>(), false));
            newCommand.constituantCommands.Add(new KeyframesAddedCommandState(addedKeyframeDict, new List<KeyframeInsertionNeighbor>()));
            StudioUndo.Instance.RegisterCommandState(newCommand);
        }
        else
        {
            // With no existing track, a new one is created and added. The undo step records the
            // track addition first and the keyframe addition second.
            BotAnimationTrack newTrack = mediaEffector.CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
            AnimationManager.Instance.AddTrack(newTrack, null);

            MediaKeyframe newMediaKeyframe = new MediaKeyframe(newTrack, frameStart, (newTrack.animatable as BotMediaEffector).lengthInMS);
            newTrack.AddKeyframes(new List<BotKeyframe>() { newMediaKeyframe });

            var addedKeyframeDict = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            addedKeyframeDict.Add(newTrack, new List<BotKeyframe>() { newMediaKeyframe });

            MultipleCommandWrapper newCommand = new MultipleCommandWrapper(new List<ICommandState>(), "Add Recorded Audio");
            newCommand.constituantCommands.Add(new AnimationTrackAddedCommandState(newTrack));
            newCommand.constituantCommands.Add(new KeyframesAddedCommandState(addedKeyframeDict, new List<KeyframeInsertionNeighbor>()));
            StudioUndo.Instance.RegisterCommandState(newCommand);
        }
    }
}
