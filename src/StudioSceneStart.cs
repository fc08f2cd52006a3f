using System.Collections.Generic;
using System.IO;
using HighlightPlus;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Ixdevia.UI;
using MinimizedTimeCode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the studio scene (build index 0): creates its managers, its camera rig and the part view
/// template, then, once every Start has run, sends UIEvent_AppStart. A file to open goes to the
/// cross-scene data carrier first, which SaveMonoBehaviour opens on app start; with no file the
/// start does what the home screen's New Project does. While LogManager.consoleLog is on, the
/// program's log also goes to the console.
/// </summary>
public class StudioSceneStart : SceneStart, IEventResponder
{
    public const int BUILD_INDEX = 0;
    public const string SCENE_NAME = "Studio";

    private bool newProject;

    /// <summary>
    /// Creates the scene's objects. The app starts in the first frame after this.
    /// </summary>
    public static StudioSceneStart Load(string fileToOpen = null)
    {
        // Anything that registers with the events manager in Awake comes after it.
        CreateCommon();
        Create<StudioSelectionManager>("StudioSelectionManager");
        Create<EventsDispatcherManager>("EventsDispatcherManager");
        Create<ProjectDefaults>("ProjectDefaults");
        Create<StudioUndo>("StudioUndo");
        Create<AppVersionState>("AppVersionState");
        // The program's log shows on the console too (see HandleEvent).
        Create<LogManager>("LogManager", l => l.consoleLog = true);
        Create<SerialCommsManager>("SerialCommsManager");
        Create<AnimationManager>("AnimationManager");
        Create<MovementManager>("MovementManager");
        Create<ControlSchemeManager>("ControlSchemeManager");
        Create<ToolsManager>("ToolsManager");
        Create<IKManager>("IKManager");
        Create<DynamixelModelManager>("DynamixelModelManager", d => d.controlTables = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DynamixelControlTableDataObject>>(Resources.Load<TextAsset>("DynamixelControlTables").text));
        Create<LTCManager>("LTCManager", l => SetSerialized(l, "timeCodeSource", l.gameObject.AddComponent<LtcTimecodeSource>()));
        Create<APIManager>("APIManager");
        Create<HardwareArduinoLoader>("HardwareArduinoLoader");
        Create<MediaManager>("MediaManager", m => SetSerialized(m, "mediaMonoBehvariourParent", Child(m.gameObject, "Media Players")));
        Create<CustomModelManager>("CustomModelManager", c =>
        {
            CustomModelSpawner spawner = c.gameObject.AddComponent<CustomModelSpawner>();
            SetSerialized(spawner, "spawnParent", new GameObject("Custom Models"));
            SetSerialized(c, "modelSpawner", spawner);
        });

        Transform templates = CreateTemplateHolder();
        Create<SimulationManager>("SimulationManager", s =>
        {
            SetSerialized(s, "rootObjectPrefab", Template(templates, "Simulation Root", typeof(ArticulationBody)));
            SetSerialized(s, "simMaterial", new Material(Shader.Find("Standard")));
            s.simGradient = new Gradient();
        });
        Create<MenuSpawner_ExportAudioModal>("MenuSpawner_ExportAudioModal", s =>
        {
            s.isModal = true;
            SetSerialized(s, "menuTemplate", Template(templates, "Export Audio Modal", typeof(ExportAudioModal)).GetComponent<ExportAudioModal>());
        });

        CameraControl cameraControl = CreateCameraRig();
        Transform parts = new GameObject("Parts").transform;
        Create<PartDepot>("PartDepot", d => d.partSpawn = parts);
        Create<PartSpawner>("PartSpawner", s =>
        {
            s.viewPrefab = CreatePartViewTemplate(templates);
            s.sceneCamera = cameraControl.GetComponent<Camera>();
            s.cameraControl = cameraControl;
            s.partTopLevelParent = parts;
        });
        Create<SaveMonoBehaviour>("SaveMonoBehaviour");

        if (!string.IsNullOrEmpty(fileToOpen))
        {
            CrossSceneDataCarrier.Instance.Add(new CrossSceneData_OpenProject(Path.GetFullPath(fileToOpen)));
        }
        return Create<StudioSceneStart>("StudioSceneStart", s => s.newProject = string.IsNullOrEmpty(fileToOpen));
    }

    /// <summary>
    /// The main camera with the orbit control, its target, the simulation camera and the canvas
    /// scale the scene gizmo is sized by.
    /// </summary>
    private static CameraControl CreateCameraRig()
    {
        CanvasScaleAdjuster scaleAdjuster = Create<CanvasScaleAdjuster>("Canvas", a => a.canvasScaler = a.GetComponent<CanvasScaler>());
        GameObject target = new GameObject("Camera Target");
        return Create<CameraControl>("Main Camera", c =>
        {
            c.gameObject.tag = "MainCamera";
            c.gameObject.AddComponent<Camera>();
            c.Target = target.transform;
            c.simCamera = Child(c.gameObject, "Simulation Camera").AddComponent<Camera>();
            c.canvasScaleAdjuster = scaleAdjuster;
            c.transform.position = new Vector3(0, 2.5f, -5);
            c.transform.rotation = Quaternion.Euler(25, 0, 0);
        });
    }

    /// <summary>
    /// The object every part view is a copy of: the serialization depot with the model parent, the
    /// material, the highlight and one model template for each kind of part. Each part adds its own
    /// view class to its copy.
    /// </summary>
    private static GameObject CreatePartViewTemplate(Transform templates)
    {
        GameObject view = Template(templates, "Part View", typeof(HighlightEffect));
        PartSerializationDepot depot = view.AddComponent<PartSerializationDepot>();
        depot.modelParent = Child(view, "Model Parent");
        depot.handleProxy = Child(view, "Handle Proxy");
        depot.mat = new Material(Shader.Find("Standard"));
        depot.highlightProfile = ScriptableObject.CreateInstance<HighlightProfile>();
        depot.servoModelPrefab = Template(templates, "Servo Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.stepperModelPrefab = Template(templates, "Stepper Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.customMotorModelPrefab = Template(templates, "Custom Motor Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.dynamixelModelPrefab = Template(templates, "Dynamixel Model", typeof(MeshFilter), typeof(MeshRenderer));
        depot.poseBlendModelPrefab = Template(templates, "Pose Blend Model", typeof(MeshFilter), typeof(MeshRenderer));
        // The blend's canvas with its slider, dragger and a weight point template per dimension mode;
        // the points are copied beside their template.
        PoseBlendViewPrefab blend = depot.poseBlendModelPrefab.AddComponent<PoseBlendViewPrefab>();
        blend.weightPointTemplate1D = Child(depot.poseBlendModelPrefab, "Weight Point 1D");
        Wire(blend.weightPointTemplate1D.AddComponent<PoseBlendTargetView>());
        blend.weightPointTemplate2D = Child(depot.poseBlendModelPrefab, "Weight Point 2D");
        Wire(blend.weightPointTemplate2D.AddComponent<PoseBlendTargetView>());
        Wire(blend);
        depot.ikTargetPrefab = Template(templates, "IK Target", typeof(MeshFilter), typeof(MeshRenderer));
        depot.jointModelPrefab = Template(templates, "Joint Model", typeof(ArticulationJointViewModel));
        depot.eventModelPrefab = Template(templates, "Event Model", typeof(EventCasterViewPrefab));
        depot.targetPosePrefab = Template(templates, "Target Pose Model", typeof(RectTransform), typeof(TargetPoseViewModel));
        depot.referenceMediaModelPrefab = Template(templates, "Reference Media Model", typeof(ReferenceMediaViewPrefab));
        depot.poseMixerModelPrefab = Template(templates, "Pose Mixer Model");
        PoseMixerViewPrefab mixer = depot.poseMixerModelPrefab.AddComponent<PoseMixerViewPrefab>();
        SetSerialized(mixer, "cellTemplate", Template(templates, "Pose Mixer Cell", typeof(PoseMixerViewSubcell)));
        Wire(mixer);
        // Layer indices: parts, joints drawn over them, and hidden parts.
        depot.normalLayer = 9;
        depot.priorityLayer = 10;
        depot.invisibleLayer = 12;
        return view;
    }

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_LogUpdated logUpdated && LogManager.Instance.consoleLog)
        {
            LogMessage message = logUpdated.newMessage;
            switch (message.logLevel)
            {
                case CalveVan.LogLevel.Error:
                    Debug.LogError(message.ToExportString());
                    break;
                case CalveVan.LogLevel.Warning:
                    Debug.LogWarning(message.ToExportString());
                    break;
                default:
                    Debug.Log(message.ToExportString());
                    break;
            }
        }
    }

    private void Start()
    {
        EventsManager.Instance.SendEvent(new UIEvent_AppStart());
        if (newProject)
        {
            EventsManager.Instance.SendEvent(new UIEvent_NewProjectLoaded());
        }
    }
}
