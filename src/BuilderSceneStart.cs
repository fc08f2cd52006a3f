using System;
using System.Collections.Generic;
using System.Linq;
using Ixdevia.Builder;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Video;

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
        StepKindsChapter(project);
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
        BaseInstructionStep step = Step<BaseInstructionStep>(chapter, name, s =>
        {
            s.desiredSubbeat = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                Cube(s.transform, parts[i].componentName, new Vector3(i * 1.5f, 0.5f, 0)).AddComponent<SelectableComponent>().ComponentDetails = parts[i];
            }
        }, text);
        return step.GetComponentInChildren<InstructionStepSubBeat>(true);
    }

    /// <summary>
    /// A chapter with a step of each kind the builder offers, in its plainest form: cubes for
    /// parts, clips of a second or two. It is hidden from the start, so its steps' monitors watch
    /// only in a running copy.
    /// </summary>
    private static void StepKindsChapter(InstructionProject project)
    {
        SelectableComponentDetails horn = Details("Servo horn", "On the servo's shaft", "The arm the head sits on.");
        InstructionChapter chapter = Chapter(project, "Step Kinds", "stepKinds", (horn, 1));
        chapter.gameObject.SetActive(false);

        // The clip moves desiredSubbeat from 0 to 2 over its 2 seconds: beat 1, which pauses,
        // starts at 1 s. It moves the screw's bouncer and rotation from 0 to 1: the screw drops
        // from a unit above into its place, turning two and a half times (whole turns would end
        // unturned).
        AnimationClip fitHorn = new AnimationClip { name = "Fit Horn", length = 2 };
        fitHorn.SetCurve("", typeof(InstructionStep_ScrubbableAnimation), "desiredSubbeat", AnimationCurve.Linear(0, 0, 2, 2));
        fitHorn.SetCurve("Screw", typeof(AnimationBouncer), "animatorValue", AnimationCurve.Linear(0, 0, 2, 1));
        fitHorn.SetCurve("Screw", typeof(AnimationScrewRotate), "animatorValue", AnimationCurve.Linear(0, 0, 2, 1));
        Step<InstructionStep_ScrubbableAnimation>(chapter, "Watch the horn go on", s =>
        {
            s.animator = Animated(s, fitHorn);
            SetSerialized(s, "contentClip", fitHorn);
            GameObject screw = Cube(s.transform, "Screw", Vector3.up);
            AnimationBouncer bouncer = screw.AddComponent<AnimationBouncer>();
            bouncer.sequenceType = ProceduralBuilderAnimationSequencer.SequenceType.Bounce;
            bouncer.screwRotate = screw.AddComponent<AnimationScrewRotate>();
            bouncer.screwRotate.useRotationsOverride = true;
            bouncer.screwRotate.rotationsOverride = 2.5f;
            bouncer.CacheStart();
        }, "The horn slides onto the shaft", "Press it down until it clicks");
        AnimationClip turn = new AnimationClip { name = "Servo Turn", length = 1 };
        Step<InstructionStep_LoopingAnimation>(chapter, "Watch the servo turn", s =>
        {
            s.desiredSubbeat = 0;
            SetSerialized(s, "animator", Animated(s, turn, new AnimationEventSenderMecanim.ClipEvent { normalizedTime = 0.5f, name = "ready" }));
        }, "The servo turns the horn back and forth");

        ProceduralAnimConfigScriptableObject buildIn = AnimConfig(ProceduralAnimConfigScriptableObject.AnimType.BuildIn, 1, false);
        ProceduralAnimConfigScriptableObject explode = AnimConfig(ProceduralAnimConfigScriptableObject.AnimType.Explode, 0.3f, true);
        ProceduralAnimConfigScriptableObject bounce = AnimConfig(ProceduralAnimConfigScriptableObject.AnimType.PartsListBounce, 0.2f, false);
        Step<InstructionStep_LoopingProceduralAnimation>(chapter, "See the parts come apart", s =>
        {
            SetSerialized(s, "startingAnimType", buildIn.animType);
            SetSerialized(s, "loopingAnimType", explode.animType);
            foreach (GameObject part in new[] { Cube(s.transform, "Servo", Vector3.zero), Cube(s.transform, "Horn", Vector3.up) })
            {
                SubAnim(part, buildIn, 0);
                SubAnim(part, explode, 0);
            }
        }, "The parts come apart and go back together");
        Step<InstructionStep_ProceduralSubbeats>(chapter, "Screw the horn on", s =>
        {
            SetSerialized(s, "startingAnimType", bounce.animType);
            SetSerialized(s, "subBeatAnimType", buildIn.animType);
            SubAnim(Cube(s.transform, "Servo", Vector3.zero), bounce, 0);
            for (int i = 0; i < 3; i++)
            {
                SetSerialized(SubAnim(Cube(s.transform, "Screw " + (i + 1), new Vector3(i - 1, 1, 0)), buildIn, i), "isScrew", true);
            }
        }, "Drive the first screw", "Then the second", "And the last one");

        Step<InstructionStep_ScrubbableVideo>(chapter, "Watch the wiring", s =>
        {
            s.videoPlayer = s.gameObject.AddComponent<VideoPlayer>();
            s.videoPlayer.clip = new VideoClip(120, 60);
            s.videoPlayer.targetTexture = new RenderTexture(640, 360, 0);
        });
        // A camera step's copy goes at the end of the frame the next step starts in, and its
        // monitor's end stops the camera's watch, so the camera steps are kept apart. The guide,
        // which stays up until a step starts, isn't last.
        Tutorial<TutorialStepMonitor_CameraDrag>(chapter, "Turn the view", "Drag to turn the view around the kit");
        Tutorial<TutorialStepMonitor_You>(chapter, "Meet your guide", "Your guide shows you where to look");
        Tutorial<TutorialStepMonitor_CameraZoom>(chapter, "Zoom in", "Scroll to zoom in and out");
        TutorialInstructionStep find = Tutorial<TutorialStepMonitor_PartClick>(chapter, "Find the horn", "Click the servo horn in the parts list");
        Cube(find.transform, "Servo Horn", Vector3.up).AddComponent<SelectableComponent>().ComponentDetails = horn;
    }

    /// <summary>
    /// A step of the chapter, with a beat for each text.
    /// </summary>
    private static T Step<T>(InstructionChapter chapter, string name, Action<T> setup, params string[] texts) where T : BaseInstructionStep
    {
        return Create<T>(name, s =>
        {
            s.stepName = name;
            setup(s);
            foreach (string text in texts)
            {
                Create<InstructionStepSubBeat>("Beat", b =>
                {
                    b.hasText = true;
                    b.stepText = text;
                }, s.transform);
            }
        }, chapter.transform);
    }

    /// <summary>
    /// A step that is ready once its monitor has seen the user's action.
    /// </summary>
    private static TutorialInstructionStep Tutorial<T>(InstructionChapter chapter, string name, string text) where T : MonoBehaviour
    {
        return Step<TutorialInstructionStep>(chapter, name, s =>
        {
            s.desiredSubbeat = 0;
            SetSerialized(s.gameObject.AddComponent<T>(), "step", s);
        }, text);
    }

    /// <summary>
    /// The step's animator playing the clip, and the sender that tells the step the clip's start,
    /// its named events and its end.
    /// </summary>
    private static Animator Animated(Component step, AnimationClip clip, params AnimationEventSenderMecanim.ClipEvent[] events)
    {
        Animator animator = step.gameObject.AddComponent<Animator>();
        animator.clip = clip;
        AnimationEventSenderMecanim sender = step.gameObject.AddComponent<AnimationEventSenderMecanim>();
        SetSerialized(sender, "animator", animator);
        SetSerialized(sender, "clip", clip);
        SetSerialized(sender, "events", new List<AnimationEventSenderMecanim.ClipEvent>(events));
        return animator;
    }

    /// <summary>
    /// A move of the given length upwards, looping, or else into place from below.
    /// </summary>
    private static ProceduralAnimConfigScriptableObject AnimConfig(ProceduralAnimConfigScriptableObject.AnimType type, float distance, bool loop)
    {
        ProceduralAnimConfigScriptableObject config = ScriptableObject.CreateInstance<ProceduralAnimConfigScriptableObject>();
        config.animType = type;
        config.moveDirection = Vector3.up;
        config.moveDistance = distance;
        config.loop = loop;
        config.offsetBeforeMove = !loop;
        return config;
    }

    private static ProceduralBuilderAnimSubAnim SubAnim(GameObject part, ProceduralAnimConfigScriptableObject config, int group)
    {
        ProceduralBuilderAnimSubAnim subAnim = part.AddComponent<ProceduralBuilderAnimSubAnim>();
        SetSerialized(subAnim, "config", config);
        subAnim.group = group;
        return subAnim;
    }

    private static GameObject Cube(Transform parent, string name, Vector3 position)
    {
        GameObject cube = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        cube.transform.SetParent(parent, false);
        cube.transform.localPosition = position;
        return cube;
    }

    private void Start()
    {
        Event_AppStart.CastEvent(new Event_AppStartArguments());
    }
}
