/*
 * Reports the current environment by checking the loaded scenes in order: the first one with build
 * index 0 gives Studio, build index 1 gives BuilderAssembly, and otherwise the result is Other.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StudioEnvironment : MonoBehaviour
{
    private static StudioEnvironment _instance;
    public static StudioEnvironment Instance { get { if (_instance == null) { _instance = FindObjectOfType<StudioEnvironment>(); } return _instance; } }

    public enum Envinronment
    {
        Studio, BuilderAssembly, Other
    }

    public Envinronment CurrentEnvinronment
    {
        get
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                // Scenes with other build indexes are skipped. With scenes 1 and 0 loaded in that
                // order, the result is BuilderAssembly.
                switch(scene.buildIndex)
                {
                    case 0:
                        return Envinronment.Studio;

                    case 1:
                        return Envinronment.BuilderAssembly;

                    default:
                        break;
                }
            }
            return Envinronment.Other;
        }
    }
}
