using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

/// <summary>
/// For the graph and indope animation track editors, representing an animation track for an animatable object that has multiple movements
/// (int thise case, a pose mixer)
/// </summary>
public class AnimationTrackCellMixer : AnimationTrackCell
{
    /// <summary>
    /// The animatable representing a pose mixer
    /// </summary>
    IAnimatable animatable;

    /// <summary>
    /// A cell template for mixer "poses". Mixers are composed of multiple poses, but controlled by a master slider.
    /// </summary>
    [SerializeField] AnimationTrackCellMixerPoseSubcell poseSubcellTemplate;

    /// <summary>
    /// A list of the instantiated pose cells for this UI element.
    /// </summary>
    List<AnimationTrackCellMixerPoseSubcell> poseSubcells = new List<AnimationTrackCellMixerPoseSubcell>();

    /// <summary>
    /// Reads the animatable before base.Configure runs, so it is already set when the base sets up
    /// the cell and calls back into the overrides.
    /// </summary>
    public override void Configure(TonicTreeViewItem item)
    {
        //get and set the animatable representing this mixer
        animatable = (item.data as AnimationTrackCellTreeViewItemData)!.track.animatable!;

        base.Configure(item);

        //the name of the mixer
        trackName.text = (animatable as JalveVio.Bottango.Articulation.Part)!.Name;

        // The template stays hidden so it never shows as a pose row itself; only its clones are
        // shown.
        poseSubcellTemplate.gameObject.SetActive(false);

        //if there are no poses in the mixer (likely because user opened mixer edit and closed it with no valid targets)
        if(((animatable as IDimensionalAnimatable)!).GetNumberOfAnimatableDimensions() == 0)
        {
            //there are no sub cells to expand into, so don't allow expansion interation at all
            expandImageGO.SetActive(false);
        }
        else //there are sub cells
        {
            // Adds one subcell per pose. Nothing here clears poseSubcells, so configuring the same
            // cell again appends a second set.
            ConfigureSubcells();

            //tell the expand image to display
            expandImageGO.SetActive(true);
        }

        //update the state of the cell
        if (tracksView.animationPanel.InGraph)
            SetGraph();
        else if (tracksView.animationPanel.InDope)
            SetDope();
    }

    /// <summary>
    /// Create the instances of the pose sub cell cell for each pose in this mixer
    /// </summary>
    void ConfigureSubcells()
    {
        // The template is switched on while it is cloned so that each copy starts active, and
        // switched off again afterwards.
        poseSubcellTemplate.gameObject.SetActive(true);
        for (int i = 0; i < (animatable as PoseMixer)!.targetPoses.Count; i++)
        {
            AnimationTrackCellMixerPoseSubcell subCell = Instantiate(poseSubcellTemplate.gameObject, poseSubcellTemplate.transform.parent).GetComponent<AnimationTrackCellMixerPoseSubcell>();
            // The pose index is passed along so the subcell can find its own internal track and
            // its own value in the mixer's dimensional target.
            subCell.Configure(animationTrack, (animatable as PoseMixer)!, i, this);
            poseSubcells.Add(subCell);
        }
        poseSubcellTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Subcells are switched to dope before the base, so their colours are reset before the parent
    /// cell updates itself.
    /// </summary>
    protected override void SetDope()
    {
        foreach (var subCell in poseSubcells)
            subCell.SetDope();
        
        base.SetDope();
    }

    protected override void SetGraph()
    {
        foreach (var subCell in poseSubcells)
            subCell.SetGraph();

        base.SetGraph();
    }

    /// <summary>
    /// The Y position is given in the parent's space, so a keyframe dragged on a pose row lines up
    /// with that row and not with the mixer row.
    /// </summary>
    public override float GetKeyframeYLocalOffset(JalveVio.Bottango.Articulation.BotAnimationTrack animationTrackForPosition)
    {
        //editing keyframes on this track cell
        if(animationTrackForPosition == animationTrack)
            return base.GetKeyframeYLocalOffset(animationTrackForPosition);

        //user is dragging a keyframe on one of the expanded subcells
        
        //get the index of the subtrack
        int targettedDimensionIndex = (animationTrack as DimensionalAnimationTrack)!.GetIndexForInternalTrack((animationTrackForPosition as JalveVio.Bottango.Articulation.MovementAnimationTrack)!).GetValueOrDefault();
        
        //get the transform of the subcell
        var subcellCenter = poseSubcells[targettedDimensionIndex].keyframeCenter;

        //compare the position relative to the parent cell
        float subcellLocalY = transform.InverseTransformPoint(subcellCenter.position).y;

        //offset by the cell's own position
        return ((RectTransform)transform).anchoredPosition.y + subcellLocalY;
    }


    /// <summary>
    /// The base call runs first because it sets valid, which is then passed down to every pose
    /// subcell.
    /// </summary>
    public override void UpdateValidState(bool animated)
    {
        base.UpdateValidState(animated);
        foreach (var poseSubcell in poseSubcells)
            poseSubcell.UpdateValidState(valid, animated);
    }

    /// <summary>
    /// Colours are applied only in graph view. In dope view SetDope has already restored the
    /// subcells' original keyframe colours.
    /// </summary>
    public override void UpdateColors()
    {
        if (!tracksView.animationPanel.InGraph)
            return;

        foreach (var poseSubcell in poseSubcells)
            poseSubcell.UpdateColor(colorsProvider);

        base.UpdateColors();
    }
}
