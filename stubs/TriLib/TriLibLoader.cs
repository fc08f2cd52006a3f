// Stand-in for TriLib: the model loader answers, one frame later, with an empty hierarchy (a wrapper holding one object named after the file); it reads no geometry.
using System;
using System.IO;
using UnityEngine;

namespace TriLib
{
    public enum AssimpMetadataType
    {
        AI_BOOL,
        AI_INT32,
        AI_UINT64,
        AI_FLOAT,
        AI_DOUBLE,
        AI_AISTRING,
        AI_AIVECTOR3D
    }

    public delegate void ObjectLoadedHandle(GameObject loadedGameObject);

    public delegate void MetadataProcessed(AssimpMetadataType metadataType, uint metadataIndex, string metadataKey, object metadataValue);

    public static class AssimpInterop
    {
        public delegate void ProgressCallback(float progress);
    }

    public class AssetLoaderOptions : ScriptableObject
    {
        public bool UseOriginalPositionRotationAndScale;
        public bool DontLoadAnimations;
        public bool DontLoadCameras;
        public bool DontLoadLights;
        public bool DontLoadSkinning;

        public static AssetLoaderOptions CreateInstance()
        {
            return ScriptableObject.CreateInstance<AssetLoaderOptions>();
        }
    }

    public class AssetLoaderAsync : IDisposable
    {
        public event MetadataProcessed OnMetadataProcessed;

        public void LoadFromFile(string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null, ObjectLoadedHandle onAssetLoaded = null, string basePath = null, AssimpInterop.ProgressCallback progressCallback = null)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                Debug.LogError("TriLib: file not found: " + filename);
                return;
            }
            Action finish = null;
            finish = () =>
            {
                EngineLoop.OnFrameUpdate -= finish;
                progressCallback?.Invoke(0.5f);
                GameObject wrapper = new GameObject("Wrapper");
                if (wrapperGameObject != null) wrapper.transform.SetParent(wrapperGameObject.transform, false);
                GameObject model = new GameObject(Path.GetFileNameWithoutExtension(filename));
                model.transform.SetParent(wrapper.transform, false);
                progressCallback?.Invoke(1f);
                onAssetLoaded?.Invoke(wrapper);
            };
            EngineLoop.OnFrameUpdate += finish;
        }

        public void Dispose()
        {
        }
    }
}
