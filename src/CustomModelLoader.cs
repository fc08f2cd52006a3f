/*
 * Loads a set of custom model media into inactive template GameObjects under a spawn parent. It
 * stores a holder tree for each one in a caller-supplied pool keyed by media. Each media comes
 * either from an asset bundle, which is instantiated inline, or from a model file read through
 * TriLib's asynchronous loader, whose callbacks finish the work. A per-media status map tracks
 * completion, and once every entry is loaded the completion event is sent and the callback runs.
 * Progress from file loads goes into shared fields that UpdateProgress reports when polled.
 */
using System;
using System.Collections.Generic;
using Ixdevia.Builder;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using TriLib;
using UnityEngine;

/// <summary>
/// This class contains the core methods needed to load and assemble a custom 3D model into a functional skeleton in the Bottango system.
/// </summary>
public class CustomModelLoader : IAssetBundleCheckOut
{
    private Dictionary<CustomModelMedia, CustomModelHolder> pool;

    /// <summary>
    /// Kept across LoadModels calls, and Dictionary.Add throws on any media already present,
    /// including a duplicate within one list.
    /// </summary>
    private Dictionary<CustomModelMedia, bool> status = new Dictionary<CustomModelMedia, bool>();
    
    private CustomModelMedia loadInProgressMedia;
    private float loadInProgressValue;
    
    private Action onComplete;
    public void LoadModels(List<CustomModelMedia> medias, GameObject spawnParent, Action onComplete, Dictionary<CustomModelMedia,CustomModelHolder> pool)
    {
        this.onComplete = onComplete;
        this.pool = pool;
        
        // Every media is registered as unloaded before any load starts. A bundle or invalid media
        // finishes inside LoadModel, and without this step it would find every entry done and
        // complete early. An empty list starts no load, so MarkModelLoaded never runs and
        // onComplete is never called.
        foreach (var media in medias)
        {
            status.Add(media, false);
        }

        foreach (var media in medias)
        {
            LoadModel(media, spawnParent);
        }
    }

    private void MarkModelLoaded(CustomModelMedia media)
    {
        status[media] = true;
        foreach (var key in status.Keys)
        {
            if(!status[key])
            {
                // some keys are still not loaded yet. Don't complete.
                return;
            }
        }
        
        // With no callback, the completion event is not sent either.
        if(onComplete != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_CustomModelLoadEnded());
            onComplete();    
        }
   
    }

    private void LoadModel(CustomModelMedia customModelMedia, GameObject spawnParent)
    {
        // Invalid file-based media are counted as loaded so they don't hold back completion, but
        // nothing is added to the pool for them.
        if(customModelMedia.mediaPath.assetBundlePath == null && !CustomModelManager.Instance.MediaIsValid(customModelMedia.mediaPath).isValid)
        {
            MarkModelLoaded(customModelMedia);
            return;
        }

        if(customModelMedia.mediaPath.assetBundlePath != null)
        {
            AssetBundle bundle = StreamingAssetManager.Instance.CheckoutAssetBundle(customModelMedia.mediaPath.assetBundlePath, this);    
            if(bundle == null)
            {
                Debug.LogError("Cannot load asset bundle " + customModelMedia.mediaPath.assetBundlePath);
                MarkModelLoaded(customModelMedia);
                return;
            }
            GameObject prefabTemplate = null;
            try
            {
               prefabTemplate = GameObject.Instantiate(bundle.LoadAsset<GameObject>(customModelMedia.mediaPath.GetPath(true)));     
            }
            catch 
            {
                Debug.LogError("Cannot load asset bundle from path " + customModelMedia.mediaPath.GetPath(true));
                MarkModelLoaded(customModelMedia);
                return;
            }
            prefabTemplate.transform.SetParent(spawnParent.transform);
            ComponentDetailsContainer componentDetails = prefabTemplate.GetComponent<ComponentDetailsContainer>();
            if(componentDetails != null)
            {
                prefabTemplate.name = componentDetails.componentDetails.componentName;   
            }
            else
            {
                prefabTemplate.name = customModelMedia.mediaPath.GetName(false);   
            }
            
            
            // This tree serves only to reach the root and every descendant for the layer change.
            // The pool receives a separately constructed tree of the same object.
            CustomModelHolder newHolder = new CustomModelHolder(null, 0, prefabTemplate);
            List<CustomModelHolder> models = new List<CustomModelHolder>() { newHolder };
            models.AddRange(newHolder.GetAllChildrenRecursiveAsOrderedList());

            foreach (var model in models)
            {
                model.associatedGameobject.gameObject.layer = 9;
            }

            pool.Add(customModelMedia, new CustomModelHolder(null, 0, prefabTemplate));
            
            // Deactivated so the template stays hidden, and the bundle checkout is released only
            // after the pool entry is made.
            prefabTemplate.SetActive(false);
            MarkModelLoaded(customModelMedia);
            StreamingAssetManager.Instance.RemoveAssetBundleCheckout(bundle, this);

        }
        else
        {
            using (var assetLoader = new AssetLoaderAsync())
            {
                var assetLoaderOptions = AssetLoaderOptions.CreateInstance();
                assetLoaderOptions.UseOriginalPositionRotationAndScale = true;
                assetLoaderOptions.DontLoadAnimations = true;
                assetLoaderOptions.DontLoadCameras = true;
                assetLoaderOptions.DontLoadLights = true;
                assetLoaderOptions.DontLoadSkinning = true;
                // Default scale used when no UnitScaleFactor metadata arrives. With that metadata
                // the value becomes UnitScaleFactor times 0.01, so 100 gives 1.0.
                float loadedScaleFactor = 0.01f;
                assetLoader.OnMetadataProcessed += delegate (AssimpMetadataType metatdataType, uint metadataIndex, string metadataKey, object metadataValue)
                {
                    if (metadataKey == "UnitScaleFactor")
                    {
                        loadedScaleFactor = Convert.ToSingle(metadataValue);
                        loadedScaleFactor = loadedScaleFactor * 0.01f;
                    }
                };

                ObjectLoadedHandle objectLoadedhandler = null;
                AssimpInterop.ProgressCallback progressCallback = null;

                objectLoadedhandler = delegate (GameObject loadedGameObject)
                {
                    // An initialized media overrides the scale with its stored factor, so
                    // scaleFactor 50 gives a uniform 0.5. Otherwise the existing scale is
                    // multiplied by the metadata-derived factor.
                    if(customModelMedia.initialized)
                    {
                        loadedGameObject.transform.localScale = new Vector3(customModelMedia.scaleFactor * 0.01f, customModelMedia.scaleFactor * 0.01f, customModelMedia.scaleFactor * 0.01f);
                    }
                    else
                    {
                        loadedGameObject.transform.localScale *= loadedScaleFactor;
                    }
                    
                    
                    // Scale is applied to the loaded wrapper first, and SetParent keeps the
                    // child's world transform, so the scaling carries over before the wrapper is
                    // destroyed. GetChild(0) requires the wrapper to have at least one child.
                    GameObject prefabTemplate = loadedGameObject.transform.GetChild(0).gameObject;
                    prefabTemplate.transform.SetParent(spawnParent.transform);
                    GameObject.Destroy(loadedGameObject);
                    loadedGameObject = prefabTemplate;

                    loadedGameObject.name = customModelMedia.mediaPath.GetName(false);

                    CustomModelHolder newHolder = new CustomModelHolder(null, 0, loadedGameObject);
                    List<CustomModelHolder> models = new List<CustomModelHolder>() { newHolder };
                    models.AddRange(newHolder.GetAllChildrenRecursiveAsOrderedList());


                    foreach (var model in models)
                    {
                        model.associatedGameobject.gameObject.layer = 9;
                    }

                    pool.Add(customModelMedia, new CustomModelHolder(null, 0, loadedGameObject));
            
                    loadedGameObject.SetActive(false);
                    MarkModelLoaded(customModelMedia);
                };
                
                // Overwrites shared fields, so with several file loads running, the reported media
                // is whichever one called back last. Raw progress 0.75 maps to 0.5, and anything
                // at or below 0.5 maps to 0.
                progressCallback = (progress) =>
                {
                    loadInProgressMedia = customModelMedia;
                    // the progress for obj files all goes to 0.5 with a strange "finishing edit" step, so I trimmed it to be between 50% and 100%
                    loadInProgressValue = Mathf.InverseLerp(0.5f, 1.0f, progress);
                };
                
                assetLoader.LoadFromFile(customModelMedia.mediaPath.GetPath(true), assetLoaderOptions, spawnParent, objectLoadedhandler, null,
                    progressCallback);   
            }
        }
    }

    /// <summary>
    /// Sends nothing until some file load has reported progress, and after that keeps re-sending
    /// the last stored media and value on each call.
    /// </summary>
    public void UpdateProgress()
    {
        if(loadInProgressMedia == null)
        {
            return;
        }
        EventsManager.Instance.SendEvent(new UIEvent_CustomModelLoadProgressed(loadInProgressMedia, loadInProgressValue));
    }
}
