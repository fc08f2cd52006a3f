/*
 * Holds the user's export choices: which animation clips to export and how each is triggered, the
 * starting and idle clips, the output format, and which hardware effectors to leave out. Adding or
 * removing a clip keeps the list free of duplicates, keeps a starting clip chosen while any clips
 * exist, and re-sorts the list into the order the AnimationManager holds its clips. Effectors are
 * stored as exclusions, so selectedEffectors is worked out again from the current parts and media
 * effectors on every read. Validate prunes entries whose clips or effectors no longer exist before
 * an export. Clone gives the generators a separate copy to remember as the last exported config.
 */
using CalveVan;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Bottango;

public class StudioExportConfig
{
    /// <summary>
    /// Clip played first. AddClip and RemoveClip fall back to the first entry of
    /// playbackClipSettings when this is unset or its clip is removed.
    /// </summary>
    public BotAnimationClip startingClip;
    /// <summary>
    /// Optional. Validate sets it back to null when it is not among the surviving clip entries.
    /// </summary>
    public BotAnimationClip idleClip;
    public Format format;
    /// <summary>
    /// Stored as exclusions rather than selections, so effectors that appear later count as
    /// selected until they are excluded.
    /// </summary>
    public List<IHardwareEffector> excludedEffectors = new();

    /// <summary>
    /// One entry per selected clip. AddClip keeps it free of duplicates, and ValidateClipOrder
    /// sorts it into AnimationManager order.
    /// </summary>
    public List<PlaybackClipSetting> playbackClipSettings = new();

    public bool playOnStart = true;
    public bool loopOnStart = true;

    /// <summary>
    /// Builds a new list on each call, in playbackClipSettings order, so callers can change the
    /// result without changing the config.
    /// </summary>
    public List<BotAnimationClip> GetSelectedClips()
    {
        var ret = new List<BotAnimationClip>();
        foreach (var setting in playbackClipSettings)
        {
            ret.Add(setting.clip);
        }
        return ret;
    }

    /// <summary>
    /// A clip that is already present is not added again, but the starting-clip fallback and the
    /// reorder still run. Because ValidateClipOrder sorts the whole list afterwards, index only
    /// fixes the final position when that validation fails. An index above Count makes List.Insert
    /// throw.
    /// </summary>
    public void AddClip(BotAnimationClip clip, int? index = null)
    {
        if (!GetSelectedClips().Contains(clip))
        {
            var newClipSettings = new PlaybackClipSetting(clip);
            if (index != null)
            {
                playbackClipSettings.Insert((int)index, newClipSettings);
            }
            else
            {
                playbackClipSettings.Add(newClipSettings);
            }            
        }

        // Example: adding a first clip to an empty config also makes it the starting clip.
        if (startingClip == null && playbackClipSettings.Count > 0)
        {
            startingClip = playbackClipSettings[0].clip;
        }

        ValidateClipOrder();
    }

    /// <summary>
    /// Recomputed on each read: every part that implements IHardwareEffector, then every loaded
    /// media effector with playOnHardware set, minus anything in excludedEffectors.
    /// </summary>
    public IReadOnlyList<IHardwareEffector> selectedEffectors
    {
        get
        {
            List<IHardwareEffector> list = new();

            var parts = PartDepot.Instance.GetAllParts();
            foreach (var part in parts)
            {
                if (part is not IHardwareEffector) continue;
                if (excludedEffectors.Contains(part as IHardwareEffector)) continue;
                list.Add(part as IHardwareEffector);
            }

            var mediaEffectors = MediaManager.Instance.GetAllMediaEffectors();
            foreach (var effector in mediaEffectors)
            {
                if (effector == null) continue;//aka unloaded clip
                // A media effector not set to play on hardware is left out even though it is not
                // in the exclusion list.
                if (!effector.playOnHardware) continue;
                if (excludedEffectors.Contains(effector)) continue;
                list.Add(effector);
            }

            return list;
        }
    }

    /// <summary>
    /// Inverse of selectedEffectors. It collects every effector part and non-null media effector
    /// without duplicates, then excludes each one missing from allowedEffectors. playOnHardware is
    /// not checked here, and allowed effectors that are no longer known have no effect.
    /// </summary>
    public void SetExcludedEffectorsFromAllowedEffectors(List<IHardwareEffector> allowedEffectors)
    {
        List<IHardwareEffector> allEffectors = new();

        var parts = PartDepot.Instance.GetAllParts();
        foreach (var part in parts)
        {
            if (part is not IHardwareEffector) continue;
            if (allEffectors.Contains(part as IHardwareEffector)) continue;
            allEffectors.Add(part as IHardwareEffector);
        }

        var mediaEffectors = MediaManager.Instance.GetAllMediaEffectors();
        foreach (var effector in mediaEffectors)
        {
            if (effector == null) continue;//aka unloaded clip
            if (allEffectors.Contains(effector)) continue;
            allEffectors.Add(effector);
        }

        // Replaces the list instead of appending to it, so earlier exclusions are dropped.
        excludedEffectors = new();
        foreach (var effector in allEffectors)
        {
            if (!allowedEffectors.Contains(effector)) excludedEffectors.Add(effector);
        }        
    }

    /// <summary>
    /// Returns each distinct controller once, in the order its first selected effector appears.
    /// </summary>
    public List<SerialController> GetAllControllersForSelectedEffectors()
    {
        List<SerialController> controllers = new();
        foreach (var effector in selectedEffectors)
        {
            SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(effector);
            if (!controllers.Contains(controller))
                controllers.Add(controller);
        }
        return controllers;
    }

    /// <summary>
    /// Every clip goes through AddClip, so the list is checked and re-sorted after each addition.
    /// </summary>
    public void AddClips(List<BotAnimationClip> clips)
    {
        foreach (var c in clips)
        {
            AddClip(c, null);
        }
    }

    /// <summary>
    /// Removes only the first matching entry. If that entry held the starting clip, the new first
    /// entry takes over, or the starting clip becomes null when the list is empty. The reorder runs
    /// even when nothing was removed.
    /// </summary>
    public void RemoveClip(BotAnimationClip clip)
    {
        PlaybackClipSetting clipSettingsToRemove = null;
        foreach (var clipSetting in playbackClipSettings)
        {
            if (clipSetting.clip != clip) continue;

            clipSettingsToRemove = clipSetting;
            break;
        }

        if (clipSettingsToRemove != null)
        {
            playbackClipSettings.Remove(clipSettingsToRemove);

            if (startingClip == clipSettingsToRemove.clip)
            {
                startingClip = null;
                if (playbackClipSettings.Count > 0)
                {
                    startingClip = playbackClipSettings[0].clip;
                }
            }
        }

        ValidateClipOrder();
    }

    public bool HasClip(BotAnimationClip clip)
    {
        for (int i = 0; i < playbackClipSettings.Count; i++)
        {
            if (playbackClipSettings[i].clip == clip)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the live entry, so changes made to it change this config. Returns null when the clip
    /// is not selected.
    /// </summary>
    public PlaybackClipSetting GetClipSettings(BotAnimationClip clip)
    {
        for (int a = 0; a < playbackClipSettings.Count; a++)
        {
            if (playbackClipSettings[a].clip == clip)
            {
                return playbackClipSettings[a];
            }
        }
        return null;
    }


    /// <summary>
    /// Makes new PlaybackClipSetting objects, so edits to the copy's triggers do not reach this
    /// config. Clips and effectors are copied as references.
    /// </summary>
    public StudioExportConfig Clone()
    {
        StudioExportConfig exportConfig = new StudioExportConfig();

        exportConfig.playbackClipSettings = new();
        foreach (var clipSetting in this.playbackClipSettings)
        {
            var clone = clipSetting.Clone();
            exportConfig.playbackClipSettings.Add(clone);
        }

        foreach (var item in this.excludedEffectors)
        {
            exportConfig.excludedEffectors.Add(item);
        }

        exportConfig.startingClip = this.startingClip;
        exportConfig.idleClip = this.idleClip;

        exportConfig.playOnStart = this.playOnStart;
        exportConfig.loopOnStart = this.loopOnStart;

        exportConfig.format = this.format;

        return exportConfig;
    }    

    /// <summary>
    /// Checks every entry against AnimationManager's clip list. On the first null, unknown or
    /// duplicate clip it logs an error and returns without sorting. Otherwise it sorts by each
    /// clip's index in that list: with manager order [A, B, C], the list [C, A] becomes [A, C].
    /// Duplicates are rejected first, so the sort never has to order two equal keys.
    /// </summary>
    private void ValidateClipOrder()
    {
        var allClips = AnimationManager.Instance.animationClips;

        // Step 1: Validate all clips in playbackClipSettings
        HashSet<BotAnimationClip> seenClips = new HashSet<BotAnimationClip>();
        for (int i = 0; i < playbackClipSettings.Count; i++)
        {
            var clipSetting = playbackClipSettings[i];
            if (clipSetting.clip == null)
            {
                Debug.LogError($"PlaybackClipSetting at index {i} has a null clip.");
                return;
            }

            if (!allClips.Contains(clipSetting.clip))
            {
                Debug.LogError($"PlaybackClipSetting at index {i} references a clip not present in AnimationManager.");
                return;
            }

            if (!seenClips.Add(clipSetting.clip))
            {
                Debug.LogError($"Duplicate PlaybackClipSetting detected for clip at index {i}.");
                return;
            }
        }

        // Step 2: Sort playbackClipSettings to match the order of allClips
        playbackClipSettings.Sort((a, b) =>
        {
            int ca = allClips.IndexOf(a.clip);
            int cb = allClips.IndexOf(b.clip);
            return ca.CompareTo(cb);
        });
    }    

    public bool Validate()
    {
        List<PlaybackClipSetting> cleanedPlaybackClipsSettings = new();
        bool validStartingClip = false;
        bool validIdleClip = false;

        foreach (var playbackClipSetting in playbackClipSettings)
        {
            // Entries whose clip is gone from the AnimationManager are dropped. Only the surviving
            // entries count when checking the starting and idle clips.
            if (AnimationManager.Instance.animationClips.Contains(playbackClipSetting.clip))
            {
                cleanedPlaybackClipsSettings.Add(playbackClipSetting);

                if (playbackClipSetting.clip == startingClip)
                    validStartingClip = true;

                if (playbackClipSetting.clip == idleClip)
                    validIdleClip = true;
            }
        }
        playbackClipSettings = cleanedPlaybackClipsSettings;
        // Runs after pruning, so the checks and the sort see only clips the AnimationManager still
        // has.
        ValidateClipOrder();

        // Entries with no trigger get their pin, analog range, button index and loop flag zeroed.
        foreach (var setting in playbackClipSettings)
        {
            if (setting.triggerType == PlaybackClipSetting.TriggerType.None)
                setting.ClearTriggerDataForNone();
        }

        if (playbackClipSettings.Count == 0)
        {
            return false;
        }

        // A starting clip that is not among the surviving entries is replaced by the first one.
        if (!validStartingClip)
        {
            this.startingClip = playbackClipSettings[0].clip;
        }

        if (startingClip == null)
        {
            return false;
        }

        if (!validIdleClip)
        {
            this.idleClip = null;
        }

        // Keeps only exclusions that still exist as parts or media effectors. An effector of any
        // other type is dropped too.
        List<IHardwareEffector> cleanedExcludedEffectors = new();
        foreach (var effector in excludedEffectors)
        {
            if (effector is EffectorPart && PartDepot.Instance.GetAllParts().Contains(effector as EffectorPart))
            {
                cleanedExcludedEffectors.Add(effector);
            }
            else if (effector is BotMediaEffector && MediaManager.Instance.GetAllMediaEffectors().Contains(effector as BotMediaEffector))
            {
                cleanedExcludedEffectors.Add(effector);
            }
        }
        this.excludedEffectors = cleanedExcludedEffectors;

        return true;
    }

    /// <summary>
    /// Trigger settings for one clip. pin is used by pin and analog triggers, analogLow and
    /// analogHigh by Analog, and namedBoardButtonIndex by NamedBoardButton.
    /// </summary>
    public class PlaybackClipSetting
    {
        public BotAnimationClip clip;
        public TriggerType triggerType;
        public int pin;
        public int analogLow;
        public int analogHigh;
        public int namedBoardButtonIndex;
        public bool loop;

        public PlaybackClipSetting()
        {
        }

        public PlaybackClipSetting(BotAnimationClip clip)
        {
            this.clip = clip;
        }

        /// <summary>
        /// For None it clears the trigger data. For Analog it swaps reversed bounds, so a low of
        /// 900 and a high of 300 become 300 and 900.
        /// </summary>
        public void ValidateForExport()
        {
            if (triggerType == TriggerType.None)
            {
                ClearTriggerDataForNone();
                return;
            }

            if (triggerType == TriggerType.Analog && analogLow > analogHigh)
            {
                int low = analogLow;
                int high = analogHigh;
                analogLow = high;
                analogHigh = low;
            }
        }

        public void ClearTriggerDataForNone()
        {
            pin = 0;
            namedBoardButtonIndex = 0;
            analogLow = 0;
            analogHigh = 0;
            loop = false;
        }

        /// <summary>
        /// Rewrites a named-button trigger as a plain trigger for the controller's board. "NOVA"
        /// becomes PinLow on a pin chosen by button index 0 to 2, and "SOLAR" becomes Analog on one
        /// pin with a range chosen by button index. For an index outside 0 to 2, the previous pin
        /// or range stays. Other boards leave the setting unchanged.
        /// </summary>
        public void UpdateClipSettingsForNamedButtonToBaseValues(SerialController controller)
        {
            if (triggerType != TriggerType.NamedBoardButton) return;

            var metaData = SerialCommsManager.Instance.GetMetaDataForController(controller);
            // Without shared serial API metadata, the setting stays a NamedBoardButton trigger.
            if (metaData.communicationTypeMetaData.sharedSerialAPIMetadata == null) return;

            string namedBoard = metaData.communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard;
            if (namedBoard == "NOVA")
            {
                triggerType = TriggerType.PinLow;
                switch (namedBoardButtonIndex)
                {
                    case 0:
                        pin = 34;
                        break;
                    case 1:
                        pin = 35;
                        break;
                    case 2:
                        pin = 36;
                        break;
                }
                // The index is reset because the trigger is no longer a named-button trigger.
                namedBoardButtonIndex = 0;
            }
            else if (namedBoard == "SOLAR")
            {
                triggerType = TriggerType.Analog;
                pin = 39;
                switch (namedBoardButtonIndex)
                {
                    case 0:
                        analogLow = 2350;
                        analogHigh = 3650;
                        break;
                    case 1:
                        analogLow = 1250;
                        analogHigh = 2250;
                        break;
                    case 2:
                        analogLow = 550;
                        analogHigh = 1150;
                        break;
                }
                namedBoardButtonIndex = 0;
            }
        }

        /// <summary>
        /// Copies every field. The clip itself is shared, not copied.
        /// </summary>
        public PlaybackClipSetting Clone()
        {
            return new PlaybackClipSetting(clip)
            {
                triggerType = triggerType,
                loop = loop,
                pin = pin,
                analogLow = analogLow,
                analogHigh = analogHigh,
                namedBoardButtonIndex = namedBoardButtonIndex
            };
        }

        public enum TriggerType
        {
            None = 0,
            PinHigh = 1,
            PinLow = 2,
            Analog = 3,
            NamedBoardButton = 4,
        }
    }

    public enum Format
    {
        code = 0,
        sd = 1,
        json = 2,
    }
}
