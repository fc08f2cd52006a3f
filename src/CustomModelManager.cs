/*
 * Keeps the registry of imported custom model media and keeps the scene's locked part trees built
 * from each media in step with that media's settings. Media enter through AddMediaFromPath or
 * deserialization. The spawner loads them through LoadAllUnloadedModels, and each media is
 * initialized in the completion callback from the top-level holder's internal path and the
 * spawner's scale factor. SpawnModelParts turns a media's internal hierarchy into locked parts.
 * SyncronizeModel reconciles an existing root's tree in a fixed order: trim removed paths, then
 * position and scale, collapse, conversions and visibility. Solo mode spawns a temporary tree for
 * one media and returns to the earlier dispatcher mode on EndSolo.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class CustomModelManager : MonoBehaviour, IMediaProvider, IEventResponder
{
	/// <summary>
	/// Lookups scan this list and compare MediaPath for equality, so the first match wins.
	/// AddMediaFromPath refuses a path that is already present, but RecieveDeserializedMedia and
	/// HandleEvent replace the whole list.
	/// </summary>
	public List<CustomModelMedia> customModelMedias { get; private set; }

	public CustomModelMedia soloedModel { get; private set; }
	public Part soloedTopLevelPart { get; private set; }
	/// <summary>
	/// Captured by SoloModel just before it switches to ModelSolo, and put back by EndSolo.
	/// SoloModel and EndSolo must be paired, because a second SoloModel call would record ModelSolo
	/// as the mode to return to.
	/// </summary>
	private EventsDispatcherManager.Mode modeAtEndOfSolo;

	[SerializeField] private CustomModelSpawner modelSpawner;

	private static CustomModelManager _instance;
	public static CustomModelManager Instance
	{
		get
		{
			// Lazy scene lookup. A found instance is cached, and a null result is searched for
			// again on the next access.
			if (_instance == null)
			{
				_instance = FindObjectOfType<CustomModelManager>();
			}
			return _instance;
		}
	}

	private void Awake()
	{
		customModelMedias = new List<CustomModelMedia>();
		// Registering lets HandleEvent receive the file clear and file opened events. OnDestroy
		// unregisters, guarded because the events manager may already be gone at teardown.
		EventsManager.Instance.RegisterResponder(this, true);
	}

	private void OnDestroy()
	{
		if (EventsManager.Instance != null)
			EventsManager.Instance.RegisterResponder(this, false);
	}

	/// <summary>
	/// Linear scan. Returns null when no registered media has this path.
	/// </summary>
	public CustomModelMedia GetCustomModelMediaForPath(MediaPath path)
	{
		foreach (CustomModelMedia customModelMedia in customModelMedias)
		{
			if (customModelMedia.mediaPath == path)
				return customModelMedia;
		}
		return null;
	}

	/// <summary>
	/// A CustomModel carries its own media path. Any other part resolves only while locked, through
	/// its nearest root CustomModel ancestor. An unlocked non-model part, or a locked one with no
	/// root, yields null.
	/// </summary>
	public CustomModelMedia GetCustomModelMediaForPart(Part part)
	{
		if (part is CustomModel customModel)
		{
			return GetCustomModelMediaForPath(customModel.mediaPath);
		}
		else if (part.Locked)
		{
			CustomModel possibleRoot = GetRootForPart(part);
			if(possibleRoot != null)
			{
				return GetCustomModelMediaForPath(possibleRoot.mediaPath);
			}
		}
		return null;
	}

	public List<MediaPath> GetAllMedia()
	{
		List<MediaPath> mediaPaths = new List<MediaPath>();
		foreach (CustomModelMedia customModelMedia in customModelMedias)
		{
			mediaPaths.Add(customModelMedia.mediaPath);
		}
		return mediaPaths;
	}

	/// <summary>
	/// Media with an asset bundle path is valid only once the spawner has loaded it. Any other path
	/// is checked for existence on disk.
	/// </summary>
	public MediaProviderValidMediaResult MediaIsValid(MediaPath mediaPath)
	{		
		if(mediaPath.assetBundlePath != null)
		{
			return modelSpawner.ModelIsLoaded(GetCustomModelMediaForPath(mediaPath)) ?  new MediaProviderValidMediaResult(true, "") : new MediaProviderValidMediaResult(false, "streaming asset missing");
		}
		//opening a model as a standalone via command line, editor python/json call, or project restore

		return new MediaProviderValidMediaResult(System.IO.File.Exists(mediaPath.GetPath(true)), "Path not found");
	}

	public void UpdateMediaPath(MediaPath originalPath, MediaPath newPath, bool registerCommand, Action onComplete)
	{
		// The media is renamed, marked uninitialized and announced first. Disposing its loaded
		// model makes ModelIsLoaded false, which is what makes LoadAllUnloadedModels reload it
		// from the new path.
		CustomModelMedia media = GetCustomModelMediaForPath(originalPath);
		if(media != null)
		{
			media.mediaPath = newPath;
			media.initialized = false;
			EventsManager.Instance.SendEvent(new UIEvent_MediaPathChanged(originalPath, newPath, this));
			modelSpawner.DisposeModel(media);
		}

		// Every CustomModel part pointing at the old path is repointed, even when no registered
		// media matched it.
		foreach (CustomModel model in PartDepot.Instance.GetParts<CustomModel>())
		{
			if(model.mediaPath == originalPath)
				model.mediaPath = newPath;
		}

		// After loading, the media is re-initialized from the newly loaded holder and every
		// existing tree of it is resynced. When no media matched, only onComplete runs.
		LoadAllUnloadedModels(() =>
		{
			if (media != null)
			{
				CustomModelHolder holder = modelSpawner.GetTopLevelHolder(media);
				media.Init(holder.modelInternalPath, modelSpawner.GetScaleFactor(media));
				SyncAllExistingModels(media);
			}

			onComplete?.Invoke();
		});
	}

	public void RemoveMedia(MediaPath mediaPath, bool registerCommandState)
	{
		CustomModelMedia targetMedia = GetCustomModelMediaForPath(mediaPath);
		if (targetMedia != null)
		{
			// The media leaves the registry before its model is disposed. Parts that used it are
			// not deleted; they only refresh their mesh.
			customModelMedias.Remove(targetMedia);
			EventsManager.Instance.SendEvent(new UIEvent_CustomModelMediaRemoved(targetMedia));


			modelSpawner.DisposeModel(targetMedia);

			foreach (CustomModel model in PartDepot.Instance.GetParts<CustomModel>())
			{
				if(model.mediaPath == mediaPath)
				{
					((CustomModelView)model.partView).UpdateMesh();
				}
			}
		}
	}

	public void AddMediaFromPath(MediaPath mediaPath, Action onComplete)
	{
		// A duplicate path shows a modal and returns without adding anything.
		if(GetCustomModelMediaForPath(mediaPath) != null)
		{
			EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Custom Model Already Exists", "A custom model already exists that has this path.")));
			return;
		}

		CustomModelMedia newMedia = new CustomModelMedia();
		newMedia.mediaPath = mediaPath;
		newMedia.initialized = false;
		// Added before loading so that LoadAllUnloadedModels sees it as unloaded and loads it.
		customModelMedias.Add(newMedia);

		LoadAllUnloadedModels(() =>
		{
			CustomModelHolder holder = modelSpawner.GetTopLevelHolder(newMedia);
			newMedia.Init(holder.modelInternalPath, modelSpawner.GetScaleFactor(newMedia));
			EventsManager.Instance.SendEvent(new UIEvent_CustomModelMediaAdded(newMedia));
			// Media without an asset bundle path is opened straight into solo mode once
			// initialized.
			if (mediaPath.assetBundlePath == null)
			{
				SoloModel(newMedia.mediaPath);
			}
		});
	}

	public void SoloModel(MediaPath mediaPath)
	{
		// The current mode is recorded before the switch to ModelSolo so EndSolo can go back to
		// it. The spawned tree has no parent and is kept as soloedTopLevelPart.
		soloedModel = GetCustomModelMediaForPath(mediaPath);
		modeAtEndOfSolo = EventsDispatcherManager.Instance.GetCurrentMode();
		EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.ModelSolo);
		CustomModelMedia targetMedia = GetCustomModelMediaForPath(mediaPath);
		soloedTopLevelPart = SpawnModelParts(targetMedia, targetMedia.modelRootPath, null);
		SyncronizeModel(soloedTopLevelPart as CustomModel);
	}

	public void EndSolo()
	{
		// Deletes the temporary solo tree, restores the earlier mode, then resyncs every existing
		// tree of the soloed media so that changes made during solo reach them.
		PartDepot.Instance.DeleteParts(new List<Part>() { soloedTopLevelPart }, false);
		EventsDispatcherManager.Instance.SetMode(modeAtEndOfSolo);
		SyncAllExistingModels(soloedModel);
		soloedTopLevelPart = null;
		soloedModel = null;
	}

	/// <summary>
	/// A null targetMedia means every media. Example: locked trees of media A, A and B with target
	/// A give two roots to sync, while null gives three. Duplicate roots are skipped because many
	/// locked parts share one root.
	/// </summary>
	private void SyncAllExistingModels(CustomModelMedia targetMedia)
	{
		List<CustomModel> roots = new List<CustomModel>();
		foreach (Part part in PartDepot.Instance.GetAllParts())
		{
			if (part.Locked)
			{
				CustomModel possibleRoot = GetRootForPart(part);
				if (possibleRoot != null && !roots.Contains(possibleRoot))
				{
					if ((targetMedia != null && possibleRoot.mediaPath == targetMedia.mediaPath) || targetMedia == null)
					{ 
						roots.Add(possibleRoot);
					}
				}
			}
			else if (part is CustomModel customModel)
			{
				((CustomModelView)customModel.partView).UpdateMesh();
			}
		}
		foreach (CustomModel root in roots)
		{
			SyncronizeModel(root);
		}
	}

	public void SpawnPartsForMediaPath(MediaPath mediaPath)
	{
		CustomModelMedia targetMedia = GetCustomModelMediaForPath(mediaPath);
		SpawnModelParts(targetMedia, targetMedia.modelRootPath, null);
	}

	/// <summary>
	/// Builds spawn arguments for rootPath, and optionally all its descendants, under parentOfRoot,
	/// then spawns them in one batch. It returns the part created for rootPath.
	/// </summary>
	private Part SpawnModelParts(CustomModelMedia modelMedia, ModelInternalPath rootPath, Part parentOfRoot = null, bool spawnAllChildren = true)
	{
		// Throws if the media's model is not loaded, since the holder lookup result is used
		// directly.
		CustomModelHolder internalModel = modelSpawner.GetTopLevelHolder(modelMedia).GetInternalCustomModelHolderForPath(rootPath);

		//first figure out which parts to actually spawn
		List<ModelInternalPath> pathsToSpawn = new List<ModelInternalPath>();

		List<CustomModelHolder> parts = new List<CustomModelHolder>();
		parts.Add(internalModel);

		// SwapParts passes false, so only the single part at rootPath is built while its existing
		// children are moved over separately.
		if (spawnAllChildren)
			parts.AddRange(internalModel.GetAllChildrenRecursiveAsOrderedList());

		foreach (CustomModelHolder part in parts)
		{
			// Points the media reports as collapsed get no part.
			if (!modelMedia.PointIsCollapsed(part.modelInternalPath))
			{
				pathsToSpawn.Add(part.modelInternalPath);
			}
		}

		ModelPathHierarchy hierarchy = new ModelPathHierarchy(rootPath, pathsToSpawn);
		// The loop relies on this order listing each parent before its children, because the
		// dictionary lookup for a child's parent would throw otherwise.
		List<ModelPathHierarchy.ModelPathHierarchyPoint> sortedParts = hierarchy.GetPathsInOrder();
		List<PartSpawnArguments> partSpawnArgsList = new List<PartSpawnArguments>();
		Dictionary<ModelInternalPath, PartSpawnArguments> pathSpawnArgsDict = new();

		Part topLevelPart = null;
		foreach (var item in sortedParts)
		{
			PartSpawnArguments spawnArg = new PartSpawnArguments();
			spawnArg.isNew = true;

			Part part = null;
			// A converted point spawns whatever part its conversion point creates. Every other
			// point becomes a CustomModel on the same media.
			if (modelMedia.PointIsConverted(item.path))
			{
				CustomModelMedia.ConversionPoint conversionPoint = modelMedia.GetConversionPointForPath(item.path);
				part = conversionPoint.GetNewPart();
			}
			else
			{
				part = new CustomModel();
				((CustomModel)part).mediaPath = modelMedia.mediaPath;
			}

			part.ModelInternalPath = item.path;

			// Every spawned part is locked. GetRootForPart and SyncAllExistingModels follow only
			// locked parts back to their root.
			part.Locked = true;
			part.Visible = modelMedia.PointIsVisible(item.path);
			spawnArg.part = part;

			// The one point without a parent in this hierarchy is the top of the batch and becomes
			// the returned part.
			if (item.parent == null) 
			{
				//set the spawnArg parent to what was passed in, or if null leave it to be spawned as a root part
				topLevelPart = part;

				spawnArg.parent = parentOfRoot;

				// Under a given parent the part takes its expected offset from its parent path in
				// the model. Spawned as a root, it sits at the origin with no rotation.
				if (parentOfRoot != null && item.path.GetParentPath() != null) //shouldn't reach second clause since parent is part of model
				{
					spawnArg.localRot = modelSpawner.GetExpectedLocalRotationOfPath(modelMedia, item.path, item.path.GetParentPath());
					spawnArg.localPos = modelSpawner.GetExpectedLocalPositionOfPath(modelMedia, item.path, item.path.GetParentPath());
				}
				else
				{
					spawnArg.localPos = Vector3.zero;
					spawnArg.localRot = Quaternion.identity;
				}
			}
			else
			{
				// Children attach to the part built for their parent path earlier in this loop.
				PartSpawnArguments parentSpawnArgs = pathSpawnArgsDict[item.parent.path];
				spawnArg.parent = parentSpawnArgs.part;

				spawnArg.localRot = modelSpawner.GetExpectedLocalRotationOfPath(modelMedia, item.path, item.parent.path);
				spawnArg.localPos = modelSpawner.GetExpectedLocalPositionOfPath(modelMedia, item.path, item.parent.path);
			}

			partSpawnArgsList.Add(spawnArg);
			pathSpawnArgsDict.Add(item.path, spawnArg);
		}

		PartSpawner.Instance.SpawnNew(partSpawnArgsList, false, topLevelPart, false);
		return topLevelPart;
	}

	public CustomModelHolder GetModelCloneWithPathOrigin(MediaPath mediaPath, ModelInternalPath splitPoint)
	{
		// Returns null for unknown media instead of passing null to the spawner.
		if(GetCustomModelMediaForPath(mediaPath) == null)
		{
			return null;
		}

		return modelSpawner.GetModelCloneWithPathOrigin(GetCustomModelMediaForPath(mediaPath), splitPoint);
	}

	/// <summary>
	/// Needs an active solo, since soloedModel and soloedTopLevelPart are used without checks. The
	/// spawner and the media both get the new factor before the tree is rescaled.
	/// </summary>
	public void UpdateSoloedScale(float newScale)
	{
		modelSpawner.SetScaleFactor(soloedModel, newScale);
		soloedModel.scaleFactor = newScale;

		SyncronizePosRotAndScale(soloedTopLevelPart as CustomModel, true);
	}

	/// <summary>
	/// Order matters. Parts whose paths left the model are deleted before transforms are applied.
	/// Collapse may delete or spawn parts, and conversions swap part types. Visibility runs last,
	/// over the final set of parts.
	/// </summary>
	public void SyncronizeModel(CustomModel rootModel)
	{
		TrimRemovedPaths(rootModel);
		SyncronizePosRotAndScale(rootModel);
		SyncronizeCollapse(rootModel);
		SyncronizeConversions(rootModel);
		SyncronizeVisibility(rootModel);
	}

	private void TrimRemovedPaths(CustomModel rootModel)
	{
		CustomModelMedia media = GetCustomModelMediaForPath(rootModel.mediaPath);

		// The root is listed here but dropped by the trim filter below, so the root itself is
		// never deleted.
		PartHolder rootHolder = new PartHolder(rootModel);
		List<PartHolder> existingPartHolders = new();
		existingPartHolders.Add(rootHolder);
		existingPartHolders.AddRange(rootHolder.GetAllChildHoldersRecursive());

		existingPartHolders = TrimPartHoldersToValidLockedModelChildren(existingPartHolders, rootModel);
		List<Part> partsToDelete = new();

		CustomModelHolder internalRoot = modelSpawner.GetTopLevelHolder(media);
		// Without a loaded model there is nothing to compare against, so nothing is deleted.
		if (internalRoot == null)
			return;

		foreach (PartHolder holder in existingPartHolders)
		{
			if (internalRoot.GetInternalCustomModelHolderForPath(holder.part.ModelInternalPath) == null)
			{
				bool parentAlreadyMarkedForDelete = false;
				foreach (Part partToDelete in partsToDelete)
				{
					// Only the topmost missing part of a branch is queued. Descendants of an
					// already queued part are not added separately.
					if (ModelInternalPath.PathIsChild(partToDelete.ModelInternalPath, holder.part.ModelInternalPath))
					{
						parentAlreadyMarkedForDelete = true;
						break;
					}

				}

				if (!parentAlreadyMarkedForDelete)
				{
					partsToDelete.Add(holder.part);
				}
			}
		}

		PartDepot.Instance.DeleteParts(partsToDelete, false);
	}

	/// <summary>
	/// Keeps parts that carry a model internal path. From those it drops CustomModels of other
	/// media, the CustomModel at the root's own path, and ArticulationJoints that do not sit on one
	/// of this media's conversion points.
	/// </summary>
	private List<PartHolder> TrimPartHoldersToValidLockedModelChildren(List<PartHolder> holders, CustomModel rootModel)
	{
		CustomModelMedia targetMedia = GetCustomModelMediaForPath(rootModel.mediaPath);
		List<PartHolder> newHolders = new List<PartHolder>();

		foreach (PartHolder holder in holders)
		{
			if (holder.part.ModelInternalPath == null) //only track parts from model
				continue;

			if(holder.part is CustomModel)
			{
				if(GetCustomModelMediaForPath(((CustomModel)holder.part).mediaPath) != targetMedia)
				{
					continue; //locked custom model, but different media
				}

				if (holder.part.ModelInternalPath == rootModel.ModelInternalPath) //leave out the root
					continue;
			}

			if(holder.part is ArticulationJoint)
			{
				bool isConversionPoint = false;
				foreach (CustomModelMedia.ConversionPoint convPoint in targetMedia.conversionPoints)
				{
					if (convPoint.path == holder.part.ModelInternalPath)
					{
						isConversionPoint = true;
						break;
					}
				}

				if(!isConversionPoint)
				{
					continue;
				}
			}

			newHolders.Add(holder);
		}

		return newHolders;
	}

	public void SyncronizePosRotAndScale(CustomModel rootModel, bool syncScale = true)
	{
		CustomModelMedia targetMedia = GetCustomModelMediaForPath(rootModel.mediaPath);
		CustomModelHolder internalRoot = modelSpawner.GetTopLevelHolder(targetMedia);
		if (internalRoot == null)
			return;

		// Ratio of the wanted scale to the current one. Example: media scaleFactor 2 and current
		// view scale 0.5 give 4, which is applied to the root and to each CustomModel below it.
		float currentScaleFactor = targetMedia.scaleFactor / ((CustomModelView)rootModel.partView).GetCurrentModelScale();

		if (syncScale)
		{
			((CustomModelView)rootModel.partView).ScaleModelByFactor(currentScaleFactor);
		}

		PartHolder rootHolder = new PartHolder(rootModel);

		List<PartHolder> existingPartHolders = rootHolder.GetAllChildHoldersRecursive();
		existingPartHolders = TrimPartHoldersToValidLockedModelChildren(existingPartHolders, rootModel);

		foreach (PartHolder holder in existingPartHolders)
		{
			Part part = holder.part;
			Part parent = holder.parent;

			if (part.ModelInternalPath == null) //only track parts from model
				continue;

			if (holder.part is CustomModel && syncScale)
			{
				((CustomModelView)holder.part.partView).ScaleModelByFactor(currentScaleFactor);
			}

			// resyncChildren is false because this loop already visits every descendant.
			SyncronizePositionRotationAndPivotOffset(targetMedia, holder.part, parent, false);
		}
	}

	/// <summary>
	/// The home transform is the expected local position and rotation relative to the parent's
	/// path, plus this part's pivot offset, minus the parent's position offset. Example: expected
	/// (1,0,0), own offset (0,1,0) and parent offset (0,0.5,0) give (1,0.5,0). The parent's
	/// rotation offset is not subtracted. parentPart must be non-null.
	/// </summary>
	public void SyncronizePositionRotationAndPivotOffset(CustomModelMedia media, Part offsetPart, Part parentPart, bool resyncChildren)
	{
		//find and apply translation offset + pivot offset
		offsetPart.HomeLocalPosition = modelSpawner.GetExpectedLocalPositionOfPath(media, offsetPart.ModelInternalPath, parentPart.ModelInternalPath);
		offsetPart.HomeLocalRotation = modelSpawner.GetExpectedLocalRotationOfPath(media, offsetPart.ModelInternalPath, parentPart.ModelInternalPath);

		CustomModelPivotOffset offset = media.GetPivotOffsetForPoint(offsetPart.ModelInternalPath);
		if(offset != null)
		{
			offsetPart.HomeLocalPosition = offsetPart.HomeLocalPosition + offset.positionOffset;
			offsetPart.HomeLocalRotation = offsetPart.HomeLocalRotation * offset.rotationOffset;
		}

		CustomModelPivotOffset parentOffset = media.GetPivotOffsetForPoint(parentPart.ModelInternalPath);
		if (parentOffset != null)
		{
			offsetPart.HomeLocalPosition = offsetPart.HomeLocalPosition - parentOffset.positionOffset;
		}

		// The view is snapped to the new home transform so the change shows at once.
		offsetPart.partView.ResetViewTransformToHomeTransform();

		if (resyncChildren)
		{
			foreach (Part child in PartDepot.Instance.GetAllChildParts(offsetPart))
			{
				SyncronizePositionRotationAndPivotOffset(media, child, offsetPart, false);
			}
		}
	}

	public Vector3 GetExpectedLocalPositionOfPath(CustomModelMedia media, ModelInternalPath target, ModelInternalPath relativeParent)
	{
		return modelSpawner.GetExpectedLocalPositionOfPath(media, target, relativeParent);
	}

	/// <summary>
	/// Works in three passes. It deletes the descendants of every collapse point, refreshes the
	/// meshes and hierarchy entries of surviving parts, then spawns subtrees for internal paths
	/// that are no longer collapsed and have no part yet.
	/// </summary>
	private void SyncronizeCollapse(CustomModel rootModel)
	{
		CustomModelMedia media = GetCustomModelMediaForPath(rootModel.mediaPath);
		CustomModelHolder internalRoot = modelSpawner.GetTopLevelHolder(media);
		if (internalRoot == null)
			return;

		PartHolder rootHolder = new PartHolder(rootModel);
		List<PartHolder> existingPartHolders = new();
		existingPartHolders.AddRange(rootHolder.GetAllChildHoldersRecursive());
		existingPartHolders = TrimPartHoldersToValidLockedModelChildren(existingPartHolders, rootModel);
		// The root is inserted after trimming, because the filter drops it and it can itself be a
		// collapse point.
		existingPartHolders.Insert(0, rootHolder);

		List<Part> partsToDelete = new();

		foreach (PartHolder holder in existingPartHolders)
		{
			if (holder.part is CustomModel)
			{
				CustomModel model = (CustomModel)holder.part;
				if (model.isCollapsePoint)
				{
					//found existing collapse point, queue all existing children for deletion
					List<Part> childParts = PartDepot.Instance.GetAllChildPartsRecursive(model);
					foreach (Part part in childParts)
					{
						partsToDelete.Add(part);
					}
				}
			}

		}
		// Deletion happens before the refresh so that surviving meshes reflect the collapsed
		// state.
		PartDepot.Instance.DeleteParts(partsToDelete, false); //now valid collapse point as needed
		((CustomModelView)rootModel.partView).UpdateMesh();

		foreach (PartHolder holder in existingPartHolders) //now update remaining models
		{
			if (!partsToDelete.Contains(holder.part))
			{
				if (holder.part is CustomModel)
				{
					((CustomModelView)holder.part.partView).UpdateMesh();
				}
				EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(holder.part));
			}
		}

		// A point only spawns when its parent's part already exists in this tree. A point whose
		// parent part is missing is skipped.
		foreach (CustomModelHolder holder in internalRoot.GetAllChildrenRecursiveAsOrderedList())
		{
			if (!media.PointIsCollapsed(holder.modelInternalPath))
			{
				Part alreadyExists = GetPartFromRootModelThatContainsPath(rootModel, holder.modelInternalPath);
				if (alreadyExists == null)
				{
					//part needs spawning - it's newly decollapsed
					Part parentPart = GetPartFromRootModelThatContainsPath(rootModel, holder.parent.modelInternalPath);
					if (parentPart != null)
					{
						SpawnModelParts(media, holder.modelInternalPath, parentPart);
					}
				}
			}
		}
	}

	/// <summary>
	/// Non-CustomModel parts at unconverted points go back to being CustomModels. CustomModels at
	/// converted points become the converted part. Both lists are filled before any swap because
	/// swapping changes the tree being walked.
	/// </summary>
	private void SyncronizeConversions(CustomModel rootModel)
	{
		CustomModelMedia media = GetCustomModelMediaForPath(rootModel.mediaPath);

		PartHolder rootHolder = new PartHolder(rootModel);
		List<PartHolder> existingPartHolders = new();
		existingPartHolders.AddRange(rootHolder.GetAllChildHoldersRecursive());
		existingPartHolders = TrimPartHoldersToValidLockedModelChildren(existingPartHolders, rootModel);
		existingPartHolders.Insert(0, rootHolder);

		List<PartHolder> bottangoJointsToConvert = new List<PartHolder>();
		List<PartHolder> modelsToConvert = new List<PartHolder>();

		foreach (PartHolder holder in existingPartHolders)
		{
			if (holder.part.ModelInternalPath == null) //only track parts from model
				continue;

			if (!(holder.part is CustomModel) && !media.PointIsConverted(holder.part.ModelInternalPath))
			{
				bottangoJointsToConvert.Add(holder);
			}
			else if (holder.part is CustomModel && media.PointIsConverted(holder.part.ModelInternalPath))
			{
				modelsToConvert.Add(holder);
			}
		}

		foreach (PartHolder holder in bottangoJointsToConvert)
		{
			SwapParts(media, holder.part.ModelInternalPath, holder);
		}

		foreach (PartHolder holder in modelsToConvert)
		{
			SwapParts(media, holder.part.ModelInternalPath, holder);
		}
	}

	/// <summary>
	/// Applies the media's visibility to every tracked part and sends an event only for parts whose
	/// state actually changes.
	/// </summary>
	private void SyncronizeVisibility(CustomModel rootModel)
	{
		CustomModelMedia media = GetCustomModelMediaForPath(rootModel.mediaPath);

		PartHolder rootHolder = new PartHolder(rootModel);
		List<PartHolder> existingPartHolders = new();
		existingPartHolders.AddRange(rootHolder.GetAllChildHoldersRecursive());
		existingPartHolders = TrimPartHoldersToValidLockedModelChildren(existingPartHolders, rootModel);
		existingPartHolders.Insert(0, rootHolder);


		foreach (PartHolder holder in existingPartHolders)
		{
			if (holder.part.ModelInternalPath == null) //only track parts from model
				continue;

			if (media.PointIsVisible(holder.part.ModelInternalPath) && !holder.part.Visible)
			{
				holder.part.Visible = true;
				EventsManager.Instance.SendEvent(new UIEvent_PartVisibilityChanged(holder.part));
			}
			else if (!media.PointIsVisible(holder.part.ModelInternalPath) && holder.part.Visible)
			{
				holder.part.Visible = false;
				EventsManager.Instance.SendEvent(new UIEvent_PartVisibilityChanged(holder.part));
			}
		}
	}

	/// <summary>
	/// Selection and sibling index are read before the replacement exists. The new part is spawned
	/// alone under the same parent, the old part's children are moved onto it keeping their world
	/// transforms, and only then is the old part deleted so the children survive.
	/// </summary>
	private void SwapParts(CustomModelMedia media, ModelInternalPath pathToSwap, PartHolder existingPart)
	{
		bool wasSelected = SelectionUtil.CurrentSelectionToParts().Contains(existingPart.part);
		int oldSiblingIndex = PartDepot.Instance.GetPartSiblingIndex(existingPart.part);

		Part newPart = SpawnModelParts(media, pathToSwap, existingPart.parent, false);
		newPart.partView.transform.SetSiblingIndex(oldSiblingIndex);
		for (int i = 0; i < existingPart.children.Count; i++)
		{
			existingPart.children[i].part.partView.transform.SetParent(newPart.partView.transform, true);
			EventsManager.Instance.SendEvent(new UIEvent_PartReparented(existingPart.children[i].part, newPart));
		}




		PartDepot.Instance.DeleteParts(new List<PartHolder> { new PartHolder(existingPart.part) }, false);

		if (wasSelected)
		{
			StudioSelectionManager.Instance.PartSelectionSet.AddToSelection(newPart);
		}
	}

	/// <summary>
	/// Replaces the registry wholesale. Loading is a separate step through LoadAllUnloadedModels.
	/// </summary>
	public void RecieveDeserializedMedia(List<CustomModelMedia> deserializedMedia)
	{
		customModelMedias = deserializedMedia;
	}

	/// <summary>
	/// Only media whose model is not loaded are passed on. With nothing to load, onComplete runs at
	/// once in this call; otherwise the spawner receives it.
	/// </summary>
	public void LoadAllUnloadedModels(Action onComplete)
	{
		List<CustomModelMedia> toLoad = new List<CustomModelMedia>();
		foreach (var item in customModelMedias)
		{
			if (!modelSpawner.ModelIsLoaded(item))
			{
				toLoad.Add(item);
			}
		}

		if (toLoad.Count > 0)
		{
			EventsManager.Instance.SendEvent(new UIEvent_CustomModelLoadBegan(toLoad));

			modelSpawner.LoadModels(toLoad, onComplete);
		}
		else
		{
			onComplete?.Invoke();
		}
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		// Clearing for a file open disposes every loaded model and starts an empty registry. A
		// file opened event resyncs every root of every media.
		if (baseEvent is UIEvent_ClearForFileOpening clearEvent)
		{
			foreach (CustomModelMedia customModelMedia in customModelMedias)
			{
				modelSpawner.DisposeModel(customModelMedia);
			}
			customModelMedias = new();
		}
		else if (baseEvent is UIEvent_FileOpened openedEvent)
		{
			SyncAllExistingModels(null);
		}
	}

	/// <summary>
	/// Searches the root and the parts returned by GetAllChildParts, returning the first whose
	/// internal path equals the given path, or null.
	/// </summary>
	public Part GetPartFromRootModelThatContainsPath(CustomModel rootModel, ModelInternalPath path)
	{
		List<Part> allPartsToCheck = new List<Part>();
		PartHolder rootModelHolder = new PartHolder(rootModel);
		allPartsToCheck.Add(rootModel);
		allPartsToCheck.AddRange(rootModelHolder.GetAllChildParts());

		foreach (Part part in allPartsToCheck)
		{
			if(part.ModelInternalPath == path)
			{
				return part;
			}
		}

		return null;
	}

	/// <summary>
	/// A root CustomModel returns itself. An unlocked non-root part returns null. Otherwise the
	/// walk climbs parents, starting with the part itself, until it reaches a root CustomModel, and
	/// returns null if it runs out of parents.
	/// </summary>
	public CustomModel GetRootForPart(Part part)
	{
		if (part is CustomModel customModel && customModel.isRoot)
			return customModel;

		if (!part.Locked)
			return null;

		Part possibleRootModel = part;
		CustomModel foundModel = null;
		while (possibleRootModel != null)
		{
			if (possibleRootModel is CustomModel customModelInner)
			{
				if (customModelInner.isRoot)
				{
					foundModel = customModelInner;
					break;
				}
			}
			possibleRootModel = PartDepot.Instance.GetPartParent(possibleRootModel);
		}
		return foundModel;
	}

	/// <summary>
	/// Unlocks whole trees: each selected part maps to its root, duplicates are dropped, and the
	/// same root list goes into the undo state so RestoreLockOnParts can relock them.
	/// </summary>
	public void UnlockSelectedParts()
	{
		List<CustomModel> rootModels = new List<CustomModel>();
		var selectedParts = SelectionUtil.CurrentSelectionToParts();

		foreach (Part part in selectedParts)
		{
			CustomModel cmRoot = GetRootForPart(part);
			if (cmRoot != null && !rootModels.Contains(cmRoot))
			{
				rootModels.Add(cmRoot);
			}
		}

		UnlockParts(rootModels);

		StudioUndo.Instance.RegisterCommandState(new CustomModelsUnlockedCommandState(rootModels));
	}

	public void UnlockParts(List<CustomModel> rootModels)
	{
		foreach (var root in rootModels)
		{
			// The root is unlocked without events; only its children send hierarchy and lock
			// change events.
			PartHolder holder = new PartHolder(root);
			root.Locked = false;
			foreach (Part part in holder.GetAllChildParts())
			{
				part.Locked = false;
				EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(part));
				EventsManager.Instance.SendEvent(new UIEvent_PartLockChanged(part));
			}
		}
	}

	public void RestoreLockOnParts(List<CustomModel> rootModels)
	{
		foreach (var root in rootModels)
		{
			PartHolder holder = new PartHolder(root);
			root.Locked = true;
			foreach (Part part in holder.GetAllChildParts())
			{
				part.Locked = true;
				EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(part));
				EventsManager.Instance.SendEvent(new UIEvent_PartLockChanged(part));
			}
		}
	}

	/// <summary>
	/// A fixed list. With includePeriod, "fbx" and "obj" become ".fbx" and ".obj".
	/// </summary>
	public List<string> GetPlatformModelExtensions(bool includePeriod)
	{
		List<string> platformExtensions = new List<string> { "fbx", "obj" };

		if (includePeriod)
		{
			List<string> formattedPlatformExtensions = new List<string>();
			foreach (string extension in platformExtensions)
			{
				formattedPlatformExtensions.Add("." + extension);
			}
			return formattedPlatformExtensions;
		}
		else
		{
			return platformExtensions;
		}
	}
}
