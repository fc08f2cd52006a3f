using Ixdevia.Builder;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Starts the builder scene (build index 1): creates its managers, its camera rig, the instruction
/// project the scene holds (a small sample kit: chapters of steps) and the ProjectLoader that runs
/// it (the builder's menus reach the running project through ProjectLoader.Instance.SelectedProject),
/// then, once every Start has run, casts Event_AppStart.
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
        return Create<BuilderSceneStart>("BuilderSceneStart");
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
        });
    }

    /// <summary>
    /// The kit the scene holds. Chapters are the project's children and steps the chapters'
    /// children, in the order the user builds them.
    /// </summary>
    private static InstructionProject CreateSampleKit()
    {
        InstructionProject project = Create<InstructionProject>("Sample Kit", p =>
        {
            p.projectProgressKey = "SampleKit";
            p.SplashSceneName = StudioSceneStart.SCENE_NAME;
        });
        Chapter(project, "Base", "base", "Lay out the base parts", "Screw the servo to the base", "Fit the servo horn");
        Chapter(project, "Head", "head", "Fit the head shell", "Connect the servo cable");
        return project;
    }

    private static void Chapter(InstructionProject project, string name, string progressKey, params string[] stepNames)
    {
        InstructionChapter chapter = Create<InstructionChapter>(name, c =>
        {
            c.chapterName = name;
            c.chapterProgressKey = progressKey;
            c.partsWithQuantity = new InstructionChapter.ChapterPartWithQuantity[0];
        }, project.transform);
        foreach (string stepName in stepNames)
        {
            Create<BaseInstructionStep>(stepName, s => s.stepName = stepName, chapter.transform);
        }
    }

    private void Start()
    {
        Event_AppStart.CastEvent(new Event_AppStartArguments());
    }
}
