/*
 * Keeps the current project's settings as a replaceable Defaults object on a scene singleton, and
 * stores bolt calibration offsets in player preferences. The singleton is found lazily in the
 * scene. Awake registers it for events and creates default settings, a clear-for-file-opening
 * event swaps in a fresh Defaults, and SetDefaults installs loaded ones. Calibration preferences
 * are saved as one list under a single preference key, one entry per bolt key, each mapping a
 * motor's serial identifier to its offset.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;

public class ProjectDefaults : MonoBehaviour, IEventResponder
{
    private static ProjectDefaults _instance;
    /// <summary>
    /// Searches the scene on first access and caches the result. If no ProjectDefaults exists it
    /// returns null, and a later access searches again.
    /// </summary>
    public static ProjectDefaults Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ProjectDefaults>();
            }

            return _instance;
        }
    }

    public Defaults defaults
    {
        get; private set;
    } 

    public class Defaults
    {
        public enum ProjectType
        {
            Studio,
            Bolt
        }

        /// <summary>
        /// Drops a saved export config that fails its own validation, leaving null as if none had
        /// been saved.
        /// </summary>
        public void Validate()
        {
            if (lastExportedConfig != null && !lastExportedConfig.Validate())
            {
                lastExportedConfig = null;
            }
        }

        public StudioExportConfig lastExportedConfig;


        public List<Color> colorPresets = new List<Color>();

        public bool useLegacyPoseMixerEvaluation = false;
        public bool liveOnLaunch = true;
        public int apiPort = 59224;

        public LTCSettings ltcSettings = new LTCSettings();
        public List<BotAnimationClip> defaultClips = new List<BotAnimationClip>();

        public ProjectType projectType = ProjectType.Studio;

        public string BoltKey = string.Empty;
        public string BoltProjectRev = "1";

        public Vector3 boltStartCameraPos = Vector3.zero;
        public Vector3 boltStartCameraPivot = Vector3.zero;

    }

    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);

        defaults = new Defaults();
    }

    /// <summary>
    /// Unregisters only if the events manager instance still exists.
    /// </summary>
    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ClearForFileOpening)
        {
            defaults = new Defaults();
        }
    }

    public void SetDefaults(Defaults defaults)
    {
        this.defaults = defaults;
    }

    public bool StudioProject { get => defaults.projectType == ProjectDefaults.Defaults.ProjectType.Studio; }


    public bool BoltProject { get => defaults.projectType == ProjectDefaults.Defaults.ProjectType.Bolt; }

    /// <summary>
    /// True only for Bolt projects whose key equals one of two fixed values.
    /// </summary>
    public bool CanCalibrateBoltHack()
    {
        if (!BoltProject)
        {
            return false;
        }

        if (defaults.BoltKey == "Maxwell" || defaults.BoltKey == "Cogbrow")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Loads the entry for the current bolt key, or starts a new one, then sets this motor's offset
    /// under its serial identifier, using the default value when the motor has no offset. It then
    /// reloads the saved list, removes the first entry with the same key and appends the updated
    /// one. So the current key's entry moves to the end, and the whole list is written back.
    /// </summary>
    public void SerializedBoltCalibrationPreference(Motor motor)
    {
        var serialized = GetSerializedBoltCalibrationPreference();
        if (serialized == null)
        {
            serialized = new SerializedBoltCalibrationPreference();
            serialized.boltKey = defaults.BoltKey;
        }

        if (!serialized.calibration.ContainsKey(motor.GetSerialIdentifier()))
        {
            serialized.calibration.Add(motor.GetSerialIdentifier(), motor.boltCalibrationOffset.GetValueOrDefault());
        }
        else
        {
            serialized.calibration[motor.GetSerialIdentifier()] = motor.boltCalibrationOffset.GetValueOrDefault();
        }


        var fullList = GetFullListOfCalibratedPreferences();
        SerializedBoltCalibrationPreference oldSerialized = null;

        foreach (var pref in fullList)
        {
            if (pref.boltKey == serialized.boltKey)
            {
                oldSerialized = pref;
                break;
            }
        }
        if (oldSerialized != null)
        {
            fullList.Remove(oldSerialized);
        }
        fullList.Add(serialized);

        PlayerPrefsHelper.SetObjectForKey("BOLT_CALIBRATION", fullList);
    }


    /// <summary>
    /// When nothing is stored, GetObjectForKey yields null and an empty list is returned instead.
    /// </summary>
    private List<SerializedBoltCalibrationPreference> GetFullListOfCalibratedPreferences()
    {
        var existing = PlayerPrefsHelper.GetObjectForKey<List<SerializedBoltCalibrationPreference>>("BOLT_CALIBRATION");

        if (existing == null)
        {
            existing = new List<SerializedBoltCalibrationPreference>();
        }

        return existing;
    }

    /// <summary>
    /// Returns the first entry whose key matches the current BoltKey, or null if there is none.
    /// </summary>
    public SerializedBoltCalibrationPreference GetSerializedBoltCalibrationPreference()
    {
        var fullList = GetFullListOfCalibratedPreferences();
        foreach(var serialized in fullList)
        {
            if (serialized.boltKey == defaults.BoltKey)
            {
                return serialized;
            }    
        }

        return null;
    }

}
