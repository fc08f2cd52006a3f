/*
 * Keeps data objects in a dictionary keyed by the string each object returns from GetKey, on a
 * MonoBehaviour found through a lazily cached static Instance. A caller stores an object with Add.
 * A later reader calls Peek to read it and leave it stored, or Pop to read it and remove it. Both
 * return null when the key is absent. Each of the three data classes returns a fixed key, so at
 * most one object of each class is held at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CrossSceneDataCarrier : MonoBehaviour
{
    private static CrossSceneDataCarrier _instance;
    /// <summary>
    /// The first lookup caches whatever FindObjectOfType returns. If no carrier exists in the
    /// loaded scenes, this stays null and the search is repeated on the next call.
    /// </summary>
    public static CrossSceneDataCarrier Instance { get { if (_instance == null) { _instance = FindObjectOfType<CrossSceneDataCarrier>(); } return _instance; } }

    Dictionary<string, ICrossSceneData> crossSceneData;

    void Awake()
    {
        // The dictionary only exists after Awake, so Peek, Pop or Add called earlier would throw a
        // NullReferenceException.
        crossSceneData = new Dictionary<string, ICrossSceneData>();
    }

    public ICrossSceneData Peek(string key)
    {
        if (crossSceneData.ContainsKey(key)) { return crossSceneData[key]; }
        return null;
    }

    public ICrossSceneData Pop(string key)
    {
        if (crossSceneData.ContainsKey(key))
        {
            ICrossSceneData dataToReturn = crossSceneData[key];
            crossSceneData.Remove(key);
            return dataToReturn;
        }
        return null;
    }

    public void Add(ICrossSceneData data, bool replace = true)
    {
        // With replace false, an entry already stored under the same key is kept and the new
        // object is dropped. With the default true, the stored entry is overwritten.
        if (crossSceneData.ContainsKey(data.GetKey()) && !replace)
        {
            return; 
        }
        crossSceneData[data.GetKey()] = data; 
    }
}

public class CrossSceneData_BoltProject : ICrossSceneData
{
    public const string KEY = "BoltProject";
    public string GetKey() { return KEY; }

    public string jsonPath;
    public string projectName;

    public CrossSceneData_BoltProject(string jsonPath, string projectName)
    {
        this.jsonPath = jsonPath;
        this.projectName = projectName;
    }
}

public class CrossSceneData_BuilderProject : ICrossSceneData
{
    public const string KEY = "BuilderProject";
    public string GetKey() { return KEY; }

    public string assetBundlePath;
    public string instructionProjectGameObjectPath;
    public string revisionID;

    public CrossSceneData_BuilderProject(string assetBundleKey, string instructionProjectGameObjectKey, string revisionID)
    {
        this.assetBundlePath = assetBundleKey;
        this.instructionProjectGameObjectPath = instructionProjectGameObjectKey;
        this.revisionID = revisionID;
    }
}

public class CrossSceneData_OpenProject : ICrossSceneData
{
    public const string KEY = "OpenProject";
    public string GetKey() { return KEY; }

    public string filePath;

    public CrossSceneData_OpenProject(string filePath)
    {
        this.filePath = filePath;
    }
}
