// Stand-in for TriLib: the model loader reads OBJ files and answers, one frame later, with a wrapper holding an object named after the file, with a child per `o`/`g` object carrying its mesh from the `v` and `f` lines and a material of its own; a file it cannot read (missing, or another format) is logged as an error and not answered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace TriLib
{
    /// <summary>
    /// Reading happens at once in LoadFromFile, but building waits for the next
    /// EngineLoop.OnFrameUpdate. There the finish action unsubscribes itself, reports progress 0.5
    /// and then 1, builds the wrapper and model, and hands the wrapper to onAssetLoaded. ReadObj
    /// gathers positions and passes each object's faces to AddObject when an o/g line or the end of
    /// the file is reached, and Index turns OBJ corners into zero-based positions.
    /// </summary>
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

        /// <summary>
        /// The options and basePath arguments are never read here, unlike TriLib, where the options
        /// decide whether animations, cameras, lights and skinning are loaded.
        /// </summary>
        public void LoadFromFile(string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null, ObjectLoadedHandle onAssetLoaded = null, string basePath = null, AssimpInterop.ProgressCallback progressCallback = null)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                Debug.LogError("TriLib: file not found: " + filename);
                return;
            }
            if (Path.GetExtension(filename).ToLowerInvariant() != ".obj")
            {
                Debug.LogError("TriLib: cannot read this format: " + filename);
                return;
            }
            string[] lines = File.ReadAllLines(filename);
            Action finish = null;
            finish = () =>
            {
                EngineLoop.OnFrameUpdate -= finish;
                progressCallback?.Invoke(0.5f);
                GameObject wrapper = new GameObject("Wrapper");
                if (wrapperGameObject != null) wrapper.transform.SetParent(wrapperGameObject.transform, false);
                GameObject model = new GameObject(Path.GetFileNameWithoutExtension(filename));
                model.transform.SetParent(wrapper.transform, false);
                ReadObj(lines, model);
                progressCallback?.Invoke(1f);
                onAssetLoaded?.Invoke(wrapper);
            };
            EngineLoop.OnFrameUpdate += finish;
        }

        /// <summary>
        /// Faces are fanned into triangles; each object's mesh holds the vertices its faces use.
        /// </summary>
        private static void ReadObj(string[] lines, GameObject model)
        {
            List<Vector3> positions = new List<Vector3>();
            string name = model.name;
            List<int> faces = null;
            foreach (string line in lines)
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                switch (parts[0])
                {
                    case "v":
                        // Only v and f lines shape the mesh: vt and vn lines are skipped, so
                        // meshes get no UVs or normals, unlike TriLib, which imports them.
                        positions.Add(new Vector3(Number(parts[1]), Number(parts[2]), Number(parts[3])));
                        break;
                    case "o":
                    case "g":
                        AddObject(model, name, faces, positions);
                        name = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : model.name;
                        faces = null;
                        break;
                    case "f":
                        faces = faces ?? new List<int>();
                        for (int i = 2; i + 1 < parts.Length; i++)
                        {
                            faces.Add(Index(parts[1], positions.Count));
                            faces.Add(Index(parts[i], positions.Count));
                            faces.Add(Index(parts[i + 1], positions.Count));
                        }
                        break;
                }
            }
            AddObject(model, name, faces, positions);
        }

        private static void AddObject(GameObject model, string name, List<int> faces, List<Vector3> positions)
        {
            if (faces == null)
            {
                return;
            }
            Dictionary<int, int> used = new Dictionary<int, int>();
            List<Vector3> vertices = new List<Vector3>();
            int[] triangles = new int[faces.Count];
            for (int i = 0; i < faces.Count; i++)
            {
                if (!used.TryGetValue(faces[i], out int local))
                {
                    local = vertices.Count;
                    used.Add(faces[i], local);
                    vertices.Add(positions[faces[i]]);
                }
                triangles[i] = local;
            }
            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles;
            GameObject part = new GameObject(name);
            part.transform.SetParent(model.transform, false);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "7", "7/2" or "7/2/5" name vertex 7 (counted from 1); a negative number counts back from
        /// the last vertex read.
        /// </summary>
        private static int Index(string corner, int count)
        {
            int index = int.Parse(corner.Split('/')[0], CultureInfo.InvariantCulture);
            return index < 0 ? count + index : index - 1;
        }

        public void Dispose()
        {
        }
    }
}
