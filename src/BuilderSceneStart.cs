using System.Linq;
using Ixdevia.Builder;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Starts the builder scene (build index 1): creates its managers, its camera rig, the instruction
/// project the scene holds (a small sample kit: chapters of steps), the ProjectLoader that runs
/// it (the builder's menus reach the running project through ProjectLoader.Instance.SelectedProject)
/// and its screens, each a spawner holding its menu template, then, once every Start has run,
/// casts Event_AppStart.
/// </summary>
public class BuilderSceneStart : SceneStart
{
    public const int BUILD_INDEX = 1;
    public const string SCENE_NAME = "Builder";

    /// <summary>
    /// Creates the scene's objects. The app starts in the first frame after this.
    /// </summary>
    public static BuilderSceneStart Load()
    {
        CreateCommon();
        CreateCameraRig();
        InstructionProject project = CreateSampleKit();
        Create<ProjectLoader>("ProjectLoader", l => SetSerialized(l, "projectToLoad", project));
        CreateScreens();
        return Create<BuilderSceneStart>("BuilderSceneStart");
    }

    /// <summary>
    /// The screens, in drawing order under one canvas: chapter selection is up at app start, the
    /// chapter's own screens follow its start and end, and the veil sits under the error panel, the
    /// one modal.
    /// </summary>
    private static void CreateScreens()
    {
        Transform templates = CreateTemplateHolder();
        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        Spawner<MenuSpawner_ChapterSelection>(canvas, templates, typeof(Menu_ChapterSelection), true);
        Spawner<MenuSpawner_ChapterParts>(canvas, templates, typeof(Menu_ChapterParts));
        Spawner<MenuSpawner_StepSelection>(canvas, templates, typeof(Menu_StepSelection));
        Spawner<MenuSpawner_ChapterBack>(canvas, templates, typeof(Menu_ChapterBack));
        Spawner<MenuSpawner_NextStepButton>(canvas, templates, typeof(Menu_NextStepButton));
        Spawner<MenuSpawner_StepText>(canvas, templates, typeof(Menu_StepText), setup: (s, menu) => Animate(menu.GetComponent<Menu_StepText>(), "StepTextTrans", "trans", "trans"));
        Spawner<MenuSpawner_ComponentInfo>(canvas, templates, typeof(Menu_ComponentInfo), setup: (s, menu) => Animate(menu.GetComponent<Menu_ComponentInfo>(), "InfoTrans", "trans", "trans"));
        Spawner<MenuSpawner_ProceduralSubbeats>(canvas, templates, typeof(Menu_ProceduralSubbeats));
        Spawner<MenuSpawner_VideoPlayer>(canvas, templates, typeof(Menu_VideoPlayer));
        Spawner<MenuSpawner_Wipe>(canvas, templates, typeof(Menu_Wipe), setup: (s, menu) => Animate(menu.GetComponent<Menu_Wipe>(), "Wipe", "swap", "forward", "back"));
        CreateYouPanel(canvas);
        Spawner<UIMenuSpawner_BuilderVeil>(canvas, templates, typeof(UIMenu_VeilBuilder));
        Spawner<ExceptionPanelSpawner_Builder>(canvas, templates, typeof(ExceptionPanel_Builder), isModal: true);
    }

    /// <summary>
    /// The guide, shown by a step or sub-beat that shows "you": its canvas group fades in and out,
    /// the flash group over it pulses; both start hidden.
    /// </summary>
    private static BuilderYouPanel CreateYouPanel(Transform canvas)
    {
        return Create<BuilderYouPanel>("BuilderYouPanel", p =>
        {
            p.gameObject.AddComponent<RectTransform>();
            CanvasGroup group = p.gameObject.AddComponent<CanvasGroup>();
            CanvasGroup flash = Child(p.gameObject, "Flash").AddComponent<CanvasGroup>();
            group.alpha = flash.alpha = 0;
            SetSerialized(p, "canvasGroup", group);
            SetSerialized(p, "flashCanvasGroup", flash);
        }, canvas);
    }

    /// <summary>
    /// The orbit camera with its grid camera, its target on the height offset, and the ground
    /// plane it hides when below it.
    /// </summary>
    private static CameraControl CreateCameraRig()
    {
        GameObject groundPlane = new GameObject("Ground Plane");
        Transform yOffset = new GameObject("Camera Y Offset").transform;
        Transform target = new GameObject("Camera Target").transform;
        target.SetParent(yOffset, false);
        return Create<CameraControl>("Main Camera", c =>
        {
            c.gameObject.tag = "MainCamera";
            c.gameObject.AddComponent<Camera>();
            c.gridCamera = Child(c.gameObject, "Grid Camera").AddComponent<Camera>();
            c.Target = target;
            c.yOffsetTransform = yOffset;
            c.groundPlane = groundPlane;
            c.transform.position = new Vector3(0, 2.5f, -5);
            c.transform.rotation = Quaternion.Euler(25, 0, 0);
            // Awake keeps this pitch as the pose a step without a camera start of its own returns to.
            c.m_y = 25;
        });
    }

    /// <summary>
    /// The kit the scene holds. Chapters are the project's children and steps the chapters'
    /// children, in the order the user builds them; a step holds the parts it uses and its text.
    /// The base's steps show the guide, select the screws from a camera start of their own, and
    /// move the camera to the servo's shaft.
    /// </summary>
    private static InstructionProject CreateSampleKit()
    {
        InstructionProject project = Create<InstructionProject>("Sample Kit", p =>
        {
            p.projectProgressKey = "SampleKit";
            p.SplashSceneName = StudioSceneStart.SCENE_NAME;
        });
        SelectableComponentDetails plate = Details("Base plate", "Under the kit", "The plate the servo stands on.");
        SelectableComponentDetails servo = Details("Servo", "On the base plate", "The motor that turns the head.");
        SelectableComponentDetails screw = Details("Screw", "Through the servo's tabs", "An M2 screw that holds the servo to the plate.");
        SelectableComponentDetails horn = Details("Servo horn", "On the servo's shaft", "The arm the head sits on.");
        SelectableComponentDetails shell = Details("Head shell", "On the servo horn", "The cover of the head.");
        SelectableComponentDetails cable = Details("Servo cable", "From the servo to the board", "The servo's three wire lead.");

        InstructionChapter baseChapter = Chapter(project, "Base", "base", (plate, 1), (servo, 1), (screw, 2), (horn, 1));
        Step(baseChapter, "Lay out the base parts", "Lay out the base plate, the servo and its two screws.", plate, servo, screw, screw).showYou = true;
        InstructionStepSubBeat screwing = Step(baseChapter, "Screw the servo to the base", "Screw the servo to the base plate with the two screws.", plate, servo, screw, screw);
        screwing.hasSelection = true;
        screwing.components = screwing.transform.parent.GetComponentsInChildren<SelectableComponent>().Where(c => c.ComponentDetails == screw).ToList();
        BaseInstructionStep screwingStep = screwing.transform.parent.GetComponent<BaseInstructionStep>();
        screwingStep.hasCameraStartOverride = true;
        screwingStep.cameraStartOverride = new Vector3(0, 60, 3);
        InstructionStepSubBeat fitting = Step(baseChapter, "Fit the servo horn", "Push the servo horn onto the servo's shaft.", servo, horn);
        fitting.hasCamera = true;
        fitting.desiredPosition = new Vector3(30, 20, 2);
        fitting.desiredYPosition = 0.5f;

        InstructionChapter head = Chapter(project, "Head", "head", (shell, 1), (cable, 1));
        Step(head, "Fit the head shell", "Fit the head shell onto the servo horn.", shell);
        Step(head, "Connect the servo cable", "Plug the servo cable into the servo.", cable);
        return project;
    }

    private static SelectableComponentDetails Details(string name, string location, string description)
    {
        SelectableComponentDetails details = ScriptableObject.CreateInstance<SelectableComponentDetails>();
        details.componentName = name;
        details.locationDescription = location;
        details.componentDescription = description;
        return details;
    }

    /// <summary>
    /// A chapter with the parts its list shows, each kind with its quantity.
    /// </summary>
    private static InstructionChapter Chapter(InstructionProject project, string name, string progressKey, params (SelectableComponentDetails details, int quantity)[] parts)
    {
        return Create<InstructionChapter>(name, c =>
        {
            c.chapterName = name;
            c.chapterProgressKey = progressKey;
            c.partsWithQuantity = parts.Select(p => new InstructionChapter.ChapterPartWithQuantity { componentDetails = p.details, quantity = p.quantity }).ToArray();
        }, project.transform);
    }

    /// <summary>
    /// A step of the chapter holding its parts, each a cube the user clicks (its collider), side by
    /// side, and the sub-beat its desiredSubbeat picks, with its text.
    /// </summary>
    private static InstructionStepSubBeat Step(InstructionChapter chapter, string name, string text, params SelectableComponentDetails[] parts)
    {
        BaseInstructionStep step = Create<BaseInstructionStep>(name, s =>
        {
            s.stepName = name;
            s.desiredSubbeat = 0;
        }, chapter.transform);
        for (int i = 0; i < parts.Length; i++)
        {
            Create<SelectableComponent>(parts[i].componentName, c =>
            {
                c.ComponentDetails = parts[i];
                c.gameObject.AddComponent<BoxCollider>();
                c.transform.localPosition = new Vector3(i * 1.5f, 0.5f, 0);
            }, step.transform);
        }
        return Create<InstructionStepSubBeat>("Sub-beat", b =>
        {
            b.hasText = true;
            b.stepText = text;
        }, step.transform);
    }

    private void Start()
    {
        Event_AppStart.CastEvent(new Event_AppStartArguments());
    }
}
