/*
 * Holds one track's keyframe data laid out by frame index and splits drawing across as many image
 * builders as needed, at most MAX_COUNT keyframes per builder. Callers set one of three dirty
 * flags. LateUpdate then pulls keyframes, selection and duration from the data provider,
 * recalculates width and per-frame spacing, adds or removes builders, and marks them for a mesh
 * rebuild. Builders call back into GetKeyframesForImagebuilder and
 * GetSelectedKeyframesForImagebuilder to fetch only their own slice. SetDataProvider must run
 * before the first refresh, because LateUpdate reads dataProvider.
 */
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ConsolidatedTrackKeyframesView : UIBehaviour
{
    /// <summary>
    /// 16000 keyframes at four vertices each come to 64000 vertices in one builder's mesh.
    /// </summary>
    private const int MAX_COUNT = 16000;

    [SerializeField] public AnimationKeyframesView parentKeyframesView;
    [SerializeField] public float keyframeWidth;
    [SerializeField] public float visualSizeOffset;
    [SerializeField] public TrackKeyframesClickHandler clickHandler;
    [SerializeField] public ConsolidatedTrackKeyframesImageBuilder imageBuilderTemplate;
    [SerializeField] public UIBoxSelection boxSelection;
    [SerializeField] public CanvasGroup invalidCanvasGroup;

    /// <summary>
    /// Builders multiply this by a frame index to place keyframes.
    /// </summary>
    [HideInInspector] public float xSpacing;
    /// <summary>
    /// Indexed by frame: slot i holds the keyframe at frame i, or null when that frame has none;
    /// selected runs parallel to it.
    /// </summary>
    [HideInInspector] public IFrameContainer[] keyframes;
    [HideInInspector] public bool[] selected;
    [HideInInspector] public int animationLengthInFrames;
    [HideInInspector] public float rtWidth;
    [HideInInspector] public IConsolodatedTrackKeyframesViewDataProvider dataProvider;


    protected bool keyframeDataDirty;
    protected bool selectedOnlyDirty;
    protected bool keyframePositionOnlyDirty;

    protected List<ConsolidatedTrackKeyframesImageBuilder> imageBuilders = new List<ConsolidatedTrackKeyframesImageBuilder>();

    private RectTransform _rt;
    private RectTransform rt
    {
        get 
        {
            if(_rt == null)
            {
                _rt = transform as RectTransform;
            }
            return _rt; 
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        UpdateRTSize();
        UpdateSpacing();
    }

    public void SetDirty()
    {
        keyframeDataDirty = true;
    }

    public void SetSelectionOnlyDirty()
    {
        selectedOnlyDirty = true;
    }

    public void SetPositionOnlyDirty()
    {
        keyframePositionOnlyDirty = true;
    }

    /// <summary>
    /// Points the click handler at box selection for interaction it passes on, and hides the
    /// template so it only serves as a clone source. It then flags a full refresh.
    /// </summary>
    public virtual void SetDataProvider(IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        clickHandler.Configure(this);
        clickHandler.nextPassDownInteractionHandler = boxSelection;
        if(imageBuilderTemplate == null)
        {
            Debug.Log(gameObject.name);
        }
        imageBuilderTemplate.gameObject.SetActive(false);

        this.dataProvider = dataProvider;
        SetDirty();
    }

    public virtual void Dispose()
    {
        clickHandler.Dispose();
    }

    protected virtual void InstantiateAndRemoveBuilders(IFrameContainer[] kfs)
    {
        int fullKFCount = 0;
        for (int i = 0; i < kfs.Length; i++)
        {
            if (kfs[i] != null)
            {
                fullKFCount++;
            }
        }

        // One builder per MAX_COUNT non-null keyframes, rounded up: 40000 keyframes need 3
        // builders, and no keyframes leave 0.
        int totalBuildersRequired = Mathf.CeilToInt((float)fullKFCount / (float)MAX_COUNT);

        if (totalBuildersRequired > imageBuilders.Count)
        {
            //need to add more
            int missingCount = totalBuildersRequired - imageBuilders.Count;

            for (int i = 0; i < missingCount; i++)
            {
                GameObject go = GameObject.Instantiate(imageBuilderTemplate.gameObject, imageBuilderTemplate.transform.parent);
                var imageBuilder = go.GetComponent<ConsolidatedTrackKeyframesImageBuilder>();
                imageBuilders.Add(imageBuilder);
                imageBuilder.Configure(this);
                go.SetActive(true);
            }
        }
        else if (totalBuildersRequired-1 < imageBuilders.Count)
        {
            // remove unneeded      
            int count = imageBuilders.Count - totalBuildersRequired;
            // Destroys builders from the end down to index totalBuildersRequired, then drops the
            // same count from the list, so the remaining builders keep their indexes and slices.
            for (int i = imageBuilders.Count - 1; i > totalBuildersRequired - 1; i--)
            {
                Destroy(imageBuilders[i].gameObject);
            }
            imageBuilders.RemoveRange(imageBuilders.Count - count, count);
        }
    }

    protected virtual void LateUpdate()
    {
        if(imageBuilderTemplate == null) { return; }

        // Only one branch runs per frame. A full refresh clears all three flags, while the
        // selection-only and position-only refreshes reload just the selection and clear only
        // their own flag.
        if (keyframeDataDirty)
        {
            keyframes = dataProvider.GetFrameContainersAtFrameIndexes(this);
            selected = dataProvider.GetSelectedFramesAtFrameIndexes(this);
            animationLengthInFrames = dataProvider.GetFrameDurration();

            UpdateRTSize();
            UpdateSpacing();

            InstantiateAndRemoveBuilders(keyframes);

            foreach (var imageBuilder in imageBuilders)
            {
                imageBuilder.SetDirty();
            }
            RebuildOthers();

            keyframeDataDirty = false;
            selectedOnlyDirty = false;
            keyframePositionOnlyDirty = false;
        }
        else if (selectedOnlyDirty)
        {
            selected = dataProvider.GetSelectedFramesAtFrameIndexes(this);

            foreach (var imageBuilder in imageBuilders)
            {
                imageBuilder.SetDirty();
            }
            RebuildOthers();

            selectedOnlyDirty = false;
        }
        else if (keyframePositionOnlyDirty)
        {
            selected = dataProvider.GetSelectedFramesAtFrameIndexes(this);

            foreach (var imageBuilder in imageBuilders)
            {
                imageBuilder.SetDirty();
            }
            RebuildOthers();

            keyframePositionOnlyDirty = false;
        }
    }

    /// <summary>
    /// Hook for subclasses, called after each refresh has marked the builders dirty.
    /// </summary>
    protected virtual void RebuildOthers()
    {
    }

    private void UpdateSpacing()
    {
        xSpacing = rtWidth / (float)animationLengthInFrames;
    }

    private void UpdateRTSize()
    {
        rtWidth = rt.rect.width;
    }

    public void SetYPos(float yPos)
    {
        rt.anchoredPosition = new Vector2(0, yPos);
    }

    /// <summary>
    /// true restores full opacity and unlocks clicks; false dims the view to 0.4 and locks them.
    /// </summary>
    public void SetInvalid(bool valid)
    {
        if(invalidCanvasGroup != null)
        {
            invalidCanvasGroup.alpha = valid ? 1 : 0.4f;
        }
        clickHandler.LockInteraction(!valid);
    }

    public void SetExpanded(bool isExpanded)
    {
    }

    public IFrameContainer[] GetKeyframesForImagebuilder(ConsolidatedTrackKeyframesImageBuilder imageBuilder)
    {
        IFrameContainer[] segmentedKFs = new IFrameContainer[keyframes.Length];
        // Builder n owns the non-null keyframes numbered n*MAX_COUNT up to (n+1)*MAX_COUNT-1,
        // counted in frame order; builder 1 gets numbers 16000 to 31999.
        int minInclusive = imageBuilders.IndexOf(imageBuilder) * MAX_COUNT;
        int maxInclusive = minInclusive + MAX_COUNT - 1;

        int fullKFCount = 0;
        for (int i = 0; i < keyframes.Length; i++)
        {
            if (keyframes[i] != null)
            {
                if (fullKFCount >= minInclusive && fullKFCount <= maxInclusive)
                {
                    // Kept at its original index so the builder still positions it by frame; every
                    // other slot stays null.
                    segmentedKFs[i] = keyframes[i];
                }
                fullKFCount++;
            }
        }
        return segmentedKFs;
    }

    public bool[] GetSelectedKeyframesForImagebuilder(ConsolidatedTrackKeyframesImageBuilder imageBuilder)
    {
        HashSet<ISelectable> selectionHash = StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelectionHash;
        bool[] segmentedSelected = new bool[keyframes.Length];
        int minInclusive = imageBuilders.IndexOf(imageBuilder) * MAX_COUNT;
        int maxInclusive = minInclusive + MAX_COUNT - 1;

        int fullKFCount = 0;
        for (int i = 0; i < keyframes.Length; i++)
        {
            if (fullKFCount >= minInclusive && fullKFCount <= maxInclusive)
            {
                segmentedSelected[i] = selected[i];
            }
            if (keyframes[i] != null)
            {
                fullKFCount++;
            }
        }
        return segmentedSelected;
    }
}
