/*
 * Loads custom models through a CustomModelLoader into a pool keyed by media, then hands out the
 * loaded holders and clones of their sub-nodes. Only one load runs at a time: LoadModels sets the
 * flag, LateUpdate pumps the loader each frame while the flag is set, and the completion callback
 * clears it. Asset bundles are checked out per media and tracked in checkoutList. A bundle's
 * checkout is released only when the last media using it is disposed. Most queries expect the
 * media to be in the pool already.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomModelSpawner : MonoBehaviour, IAssetBundleCheckOut
{
    [SerializeField] private GameObject spawnParent;

    private Dictionary<CustomModelMedia, CustomModelHolder> pool = new Dictionary<CustomModelMedia, CustomModelHolder>();
    /// <summary>
    /// Maps an asset bundle path to the media currently using it; an entry is removed once its list
    /// is empty.
    /// </summary>
    private Dictionary<string, List<CustomModelMedia>> checkoutList = new Dictionary<string, List<CustomModelMedia>>();

    private CustomModelLoader modelLoader;
    private bool loadInProgress = false;
    public void LoadModels(List<CustomModelMedia> models, Action onComplete)
    {
        if (loadInProgress)
        {
            Debug.LogError("Attempting to load models while load already in progress");
            return;
        }

        // The reset is added after the caller's callback, so the caller's code runs first and the
        // spawner is reset afterwards. If onComplete is null, the reset alone becomes the
        // callback.
        onComplete += () =>
        {
            loadInProgress = false;
            modelLoader = null;
        };

        modelLoader = new CustomModelLoader();
        loadInProgress = true;

        foreach (CustomModelMedia media in models)
        {
            // Only bundle-backed media are checked out. A media is listed once per bundle, even if
            // it appears in several loads.
            if (media.mediaPath.assetBundlePath != null)
            {
                StreamingAssetManager.Instance.CheckoutAssetBundle(media.mediaPath.assetBundlePath, this);
                if (!checkoutList.ContainsKey(media.mediaPath.assetBundlePath))
                {
                    checkoutList.Add(media.mediaPath.assetBundlePath, new List<CustomModelMedia>());
                }
                if (!checkoutList[media.mediaPath.assetBundlePath].Contains(media))
                {
                    checkoutList[media.mediaPath.assetBundlePath].Add(media);
                }
            }
        }

        // The loader receives the shared pool; the lookups in this class see only models that are
        // in it.
        modelLoader.LoadModels(models, spawnParent, onComplete, pool);
    }

    public bool ModelIsLoaded(CustomModelMedia media)
    {
        return pool.ContainsKey(media);
    }

    private CustomModelHolder CacheModel(CustomModelMedia customModelMedia)
    {
        if (!pool.ContainsKey(customModelMedia))
        {
            return null;
        }
        return pool[customModelMedia];
    }

    private void FinishLoadModel(GameObject loadedGameObject)
    {
    }


    private void UpdateLoadProgress(float progress)
    {
        Debug.Log(progress);
    }

    /// <summary>
    /// Media not in the pool are ignored. For bundle-backed media, the bundle path must already be
    /// in checkoutList, as LoadModels arranges, because the indexer is used without a key check.
    /// </summary>
    public void DisposeModel(CustomModelMedia media)
    {
        if (pool.ContainsKey(media))
        {
            Destroy(pool[media].associatedGameobject.gameObject);
            pool.Remove(media);

            if (media.mediaPath.assetBundlePath != null)
            {
                if (checkoutList[media.mediaPath.assetBundlePath].Contains(media))
                {
                    checkoutList[media.mediaPath.assetBundlePath].Remove(media);
                }
                if (checkoutList[media.mediaPath.assetBundlePath].Count == 0)
                {
                    checkoutList.Remove(media.mediaPath.assetBundlePath);
                    StreamingAssetManager.Instance.RemoveAssetBundleCheckout(media.mediaPath.assetBundlePath, this);
                }
            }
        }
    }

    public CustomModelHolder GetTopLevelHolder(CustomModelMedia customModelMedia)
    {
        var topLevelHolder = CacheModel(customModelMedia);
        return topLevelHolder;
    }

    /// <summary>
    /// A collapse point keeps its whole subtree in the clone; any other node loses its children,
    /// leaving only that node.
    /// </summary>
    public CustomModelHolder GetModelCloneWithPathOrigin(CustomModelMedia customModelMedia, ModelInternalPath splitPointOrigin)
    {
        var splitPoint = CloneModelHolder(customModelMedia, splitPointOrigin);
        if (splitPoint == null)
        {
            return null;
        }

        if (!customModelMedia.PointIsCollapsePoint(splitPointOrigin))
        {
            foreach (var child in splitPoint.children)
            {
                DestroyImmediate(child.associatedGameobject); // not using destoy as we need to remove the model holder from the splitpoint immediately
            }
            return splitPoint;
        }

        return splitPoint;
    }

    private CustomModelHolder CloneModelHolder(CustomModelMedia media, ModelInternalPath splitPoint)
    {
        var cachedModelHolder = CacheModel(media);
        if (cachedModelHolder == null)
        {
            return null;
        }

        var TargetHolder = cachedModelHolder.GetInternalCustomModelHolderForPath(splitPoint);
        if (TargetHolder != null)
        {
            // The clone is parented beside the top-level model with its world pose kept, so it
            // appears where the source node sits in the scene.
            var cloneGameObject = Instantiate(TargetHolder.associatedGameobject, cachedModelHolder.associatedGameobject.transform.parent, true);
            // Strips the seven-character "(Clone)" suffix that Instantiate appends, so the clone
            // keeps the source node's name.
            cloneGameObject.name = cloneGameObject.name.Remove(cloneGameObject.name.Length - 7);
            cloneGameObject.SetActive(true);

            return new CustomModelHolder(null, 0, cloneGameObject);
        }

        return null;
    }

    /// <summary>
    /// The model and both paths must resolve. The target's point in the parent's local space is
    /// multiplied back by the parent's world scale, giving an offset along the parent's axes in
    /// world units. For example, with a parent scale of 0.01 and the target one unit along its x
    /// axis, InverseTransformPoint gives 100 and the result is 1.
    /// </summary>
    public Vector3 GetExpectedLocalPositionOfPath(CustomModelMedia modelMedia, ModelInternalPath target, ModelInternalPath relativeParent)
    {
        var cachedModelHolder = CacheModel(modelMedia);

        var targetModelHolder = cachedModelHolder.GetInternalCustomModelHolderForPath(target);
        var parentModelHolder = cachedModelHolder.GetInternalCustomModelHolderForPath(relativeParent);

        return Vector3.Scale(parentModelHolder.associatedGameobject.transform.InverseTransformPoint(targetModelHolder.associatedGameobject.transform.position),
            parentModelHolder.associatedGameobject.transform.lossyScale);
    }

    /// <summary>
    /// Gives the target's rotation relative to the parent's frame; scale plays no part.
    /// </summary>
    public Quaternion GetExpectedLocalRotationOfPath(CustomModelMedia modelMedia, ModelInternalPath target, ModelInternalPath relativeParent)
    {
        var cachedModelHolder = CacheModel(modelMedia);

        var targetModelHolder = cachedModelHolder.GetInternalCustomModelHolderForPath(target);
        var parentModelHolder = cachedModelHolder.GetInternalCustomModelHolderForPath(relativeParent);

        return Quaternion.Inverse(parentModelHolder.associatedGameobject.transform.rotation) * targetModelHolder.associatedGameobject.transform.rotation;
    }

    /// <summary>
    /// The scale factor is the x scale times 100, so a localScale of 0.015 reads as 1.5.
    /// SetScaleFactor reverses this and applies the result evenly to all three axes.
    /// </summary>
    public float GetScaleFactor(CustomModelMedia modelMedia) => CacheModel(modelMedia).associatedGameobject.transform.localScale.x * 100;
    public void SetScaleFactor(CustomModelMedia modelMedia, float newScale)
    {
        newScale /= 100;

        CacheModel(modelMedia).associatedGameobject.transform.localScale = new Vector3(newScale, newScale, newScale);
    }

    /// <summary>
    /// Advances the loader once per frame while a load runs; modelLoader is set only during that
    /// window.
    /// </summary>
    private void LateUpdate()
    {
        if (loadInProgress)
        {
            modelLoader.UpdateProgress();
        }
    }

    private class ModelLoadStatus
    {
        public List<CustomModelMedia> allLoadingMedia = new List<CustomModelMedia>();
    }
}
