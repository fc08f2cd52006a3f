/*
 * Keeps a single loader object alive across scene loads: in Awake, any copy that is not the object
 * Instance resolves to destroys itself before it can be marked DontDestroyOnLoad.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CrossSceneManagerLoader : MonoBehaviour
{
    private static CrossSceneManagerLoader _instance;
    public static CrossSceneManagerLoader Instance { get { if (_instance == null) { _instance = FindObjectOfType<CrossSceneManagerLoader>(); } return _instance; } }


    void Awake()
    {
        if (Instance != this)
        {
            DestroyImmediate(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
    }
}
