/*
 * Moves the selected animation markers along the timeline while the mouse drags, and records the
 * whole drag as one undo step. HandleDragStart takes an edited command state for each selected
 * marker, starts an empty deleted command state and works out the frame range the mouse may reach.
 * It must run first, since HandleDrag and HandleDragEnd use the state it creates. HandleDrag
 * shifts every selected marker by the frame delta, removes unselected markers that land on the
 * same frame in the same track or clip, and restores them once nothing covers them. HandleDragEnd
 * captures the edited states and registers them together with the deleted state.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class AnimationMarkersDragHandler : MonoBehaviour
{
	[SerializeField]
	TimeStampView timeStampView;


	/// <summary>
	/// Mouse frame at the last applied move; each drag step shifts markers by the difference from
	/// this value.
	/// </summary>
	int lastDraggedFrame;

	/// <summary>
	/// Bounds for the mouse frame, set in HandleDragStart so that no selected marker is pushed
	/// below frame 0 or past the clip's duration.
	/// </summary>
	int minimumTargetFrame;
	int maximumTargetFrame;


	/// <summary>
	/// Unselected markers currently removed because a dragged marker sits on their frame, mapped to
	/// the track they came from so they can be restored there; clip-level markers (no parent track)
	/// are kept in obscuredClipMarkers instead.
	/// </summary>
	Dictionary<AnimationMarker, BotAnimationTrack> obscuredMarkers = new Dictionary<AnimationMarker, BotAnimationTrack>();
	List<AnimationMarker> obscuredClipMarkers = new List<AnimationMarker>();

	/// <summary>
	/// Undo state holding the markers that stay hidden; a marker is taken out of it again when it
	/// is restored during the same drag.
	/// </summary>
	AnimationMarkersDeletedCommandState finalDeletedCommandState;
	List<AnimationMakerEditedCommandState> finalEditedCommandStates;

	public void HandleDragStart(Vector2 mousePositionInContainer, int startFrame)
    {
		// Fresh collections for each drag keep markers hidden by an earlier drag out of this
		// drag's restore logic.
		obscuredMarkers = new Dictionary<AnimationMarker, BotAnimationTrack>();
		obscuredClipMarkers = new List<AnimationMarker>();

		finalDeletedCommandState = new AnimationMarkersDeletedCommandState(
			new Dictionary<BotAnimationTrack, List<AnimationMarker>>(),
			new List<AnimationMarker>(),
			AnimationManager.Instance.selectedAnimationClip);

		List<AnimationMarker> animationMakersToDrag = new List<AnimationMarker>();

		foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection)
        {
			animationMakersToDrag.Add(selectable as AnimationMarker);
		}


		finalEditedCommandStates = new List<AnimationMakerEditedCommandState>();
		// One edited state per selected marker, taken before any move; clip-level markers also
		// pass the clip they belong to.
		foreach (AnimationMarker marker in animationMakersToDrag)
		{
			if (marker.parentTrack == null)
			{
				finalEditedCommandStates.Add(new AnimationMakerEditedCommandState(marker, AnimationManager.Instance.selectedAnimationClip));
			}
			else
			{
				finalEditedCommandStates.Add(new AnimationMakerEditedCommandState(marker));
			}
		}

		lastDraggedFrame = startFrame;


		int farthestBackwardFrame = startFrame;
		int farthestForwardFrame = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
		int? minFrame = null;
		int? maxFrame = null;

		foreach (AnimationMarker marker in animationMakersToDrag)
		{
			if (minFrame == null || marker.frame < minFrame)
			{
				minFrame = marker.frame;
			}
			if (maxFrame == null || marker.frame > maxFrame)
			{
				maxFrame = marker.frame;
			}
		}
		// The mouse may move back by at most the earliest marker's frame and forward by at most
		// the gap between the latest marker and the clip end. Example: start 50, markers at 20 and
		// 80, duration 100 give a range of 30 to 70; at 30 the marker at 20 reaches 0, and at 70
		// the marker at 80 reaches 100. With nothing selected the range is start to start plus
		// duration.
		minimumTargetFrame = farthestBackwardFrame - (minFrame ?? 0);
		maximumTargetFrame = farthestBackwardFrame + farthestForwardFrame - (maxFrame ?? 0);
	}
    public void HandleDrag(Vector2 mousePositionInContainer)
	{
		List<AnimationMarker> animationMakersToDrag = new List<AnimationMarker>();

		// The selection is read again on every call rather than kept from HandleDragStart.
		foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationMakerSelectionSet.CurrentSelection)
		{
			animationMakersToDrag.Add(selectable as AnimationMarker);
		}

		List<AnimationMarker> restAnimationMakers = new List<AnimationMarker>();

		foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationMakerSelectionSet.GetUnselectedSelectables())
		{
			restAnimationMakers.Add(selectable as AnimationMarker);
		}

		int targetFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);

		targetFrame = Mathf.Clamp(targetFrame, minimumTargetFrame, maximumTargetFrame);

		if (targetFrame != lastDraggedFrame)
		{
			int frameChange = targetFrame - lastDraggedFrame;
			int animationClipDuration = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

			foreach (AnimationMarker marker in animationMakersToDrag)
			{
				int potentialTargetFrame = marker.frame + frameChange;

				// A move that would put any marker outside 0 to the clip duration is dropped
				// whole, and lastDraggedFrame stays unchanged, so the next call still measures
				// from the last applied position.
				if (potentialTargetFrame < 0 || potentialTargetFrame > animationClipDuration)
				{
					// one of the selected markers can't continue due to the track or clip it is in
					// stop the whole drag event
					return;
				}
			}

			lastDraggedFrame = targetFrame;

			foreach (AnimationMarker marker in animationMakersToDrag)
			{
				marker.frame = marker.frame + frameChange;
			}

			Dictionary<BotAnimationTrack, List<AnimationMarker>> selectedTracksWithMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
			List<AnimationMarker> selectedClipMarkers = new List<AnimationMarker>();
			foreach (AnimationMarker marker in animationMakersToDrag)
			{
				if (marker.parentTrack == null)
				{
					selectedClipMarkers.Add(marker);
				}
				else
				{
					if (!selectedTracksWithMarkers.ContainsKey(marker.parentTrack))
					{
						selectedTracksWithMarkers.Add(marker.parentTrack, new List<AnimationMarker>());
					}
					selectedTracksWithMarkers[marker.parentTrack].Add(marker);
				}
			}

			// An obscured marker is restored once no dragged marker in its own track, or in the
			// clip for clip-level markers, still shares its frame.
			Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToRestoreMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
			List<AnimationMarker> clipMarkersToRestore = new List<AnimationMarker>();

			foreach (KeyValuePair<AnimationMarker, BotAnimationTrack> obscuredMarker in obscuredMarkers)
			{
				bool someSelectedMarkerOverlapsInTrack = false;
				foreach(AnimationMarker selectedMarker in selectedTracksWithMarkers[obscuredMarker.Value])
                {
					if(selectedMarker.frame == obscuredMarker.Key.frame)
                    {
						someSelectedMarkerOverlapsInTrack = true;
						break;
                    }
                }

				if(!someSelectedMarkerOverlapsInTrack)
                {
					if (!tracksToRestoreMarkers.ContainsKey(obscuredMarker.Value))
					{
						tracksToRestoreMarkers.Add(obscuredMarker.Value, new List<AnimationMarker>());
					}

					if (!tracksToRestoreMarkers[obscuredMarker.Value].Contains(obscuredMarker.Key))
					{
						tracksToRestoreMarkers[obscuredMarker.Value].Add(obscuredMarker.Key);
					}
				}
			}
			foreach (AnimationMarker obscuredMarker in obscuredClipMarkers)
			{
				bool someSelectedMarkerOverlapsInClip = false;
				foreach (AnimationMarker selectedMarker in selectedClipMarkers)
				{
					if (selectedMarker.frame == obscuredMarker.frame)
					{
						someSelectedMarkerOverlapsInClip = true;
						break;
					}
				}

				if (!someSelectedMarkerOverlapsInClip && !clipMarkersToRestore.Contains(obscuredMarker))
				{
					clipMarkersToRestore.Add(obscuredMarker);
				}		
			}

			if (tracksToRestoreMarkers.Count > 0)
			{
				foreach(KeyValuePair<BotAnimationTrack, List<AnimationMarker>> entry in tracksToRestoreMarkers)
				{
					foreach (AnimationMarker marker in entry.Value)
					{
						obscuredMarkers.Remove(marker);
					}

					entry.Key.RestoreMarkers(entry.Value);

					// Restored markers are taken out of the deleted undo state, so undo does not
					// record them as deleted.
					if (finalDeletedCommandState.tracksToMarkers.ContainsKey(entry.Key))
					{
						foreach (AnimationMarker marker in entry.Value)
						{
							if (finalDeletedCommandState.tracksToMarkers[entry.Key].Contains(marker))
                            {
								finalDeletedCommandState.tracksToMarkers[entry.Key].Remove(marker);
							}
						}
					}			
				}
			}
			if (clipMarkersToRestore.Count > 0)
			{
				foreach (AnimationMarker marker in clipMarkersToRestore)
				{
					obscuredClipMarkers.Remove(marker);
					finalDeletedCommandState.clipMarkers.Remove(marker);
				}

				AnimationManager.Instance.selectedAnimationClip.RestoreMarkers(clipMarkersToRestore);
			}


			List<AnimationMarker> markersToObscure = new List<AnimationMarker>();
			foreach (AnimationMarker restMarker in restAnimationMakers)
			{

				foreach (AnimationMarker dragMarker in animationMakersToDrag)
				{
					BotAnimationTrack restTrack = restMarker.parentTrack;
					BotAnimationTrack dragTrack = dragMarker.parentTrack;

					// Casting to object compares references, so two null tracks match, which pairs
					// clip-level markers with each other.
					if (restMarker.frame == dragMarker.frame && (object)dragTrack == (object)restTrack)
					{
						markersToObscure.Add(restMarker);
						break;
					}
				}
			}
			if (markersToObscure.Count > 0)
            {
				foreach (AnimationMarker restMarker in markersToObscure)
				{
					if (restMarker.parentTrack == null && !obscuredClipMarkers.Contains(restMarker))
					{
						obscuredClipMarkers.Add(restMarker);
						// Covered markers are removed from their track or clip at once and
						// remembered, so a later step can put them back.
						AnimationManager.Instance.selectedAnimationClip.DeleteMarkers(new List<AnimationMarker>() { restMarker });
					}
					else if (restMarker.parentTrack != null && !obscuredMarkers.ContainsKey(restMarker))
					{
						obscuredMarkers.Add(restMarker, restMarker.parentTrack);
						restMarker.parentTrack.DeleteMarkers(new List<AnimationMarker>() { restMarker });
					}
				}

				// Every newly covered marker is also added to the deleted undo state, grouped by
				// its track or listed as a clip marker.
				foreach (AnimationMarker marker in markersToObscure)
				{
					if (marker.parentTrack == null)
					{
						finalDeletedCommandState.clipMarkers.Add(marker);
					}
					else
					{
						if (!finalDeletedCommandState.tracksToMarkers.ContainsKey(marker.parentTrack))
						{
							finalDeletedCommandState.tracksToMarkers.Add(marker.parentTrack, new List<AnimationMarker>());
						}
						finalDeletedCommandState.tracksToMarkers[marker.parentTrack].Add(marker);
					}
				}
			}



			// Listeners are told about every track that holds dragged markers, whether or not
			// anything was covered or restored.
			foreach (KeyValuePair<BotAnimationTrack, List<AnimationMarker>> entry in selectedTracksWithMarkers)
			{
				EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersChanged(entry.Key, entry.Value));
			}
			if (selectedClipMarkers.Count > 0)
			{
				// Clip markers are re-sorted after their frames change, before the clip-level
				// event is sent with a null track.
				AnimationManager.Instance.selectedAnimationClip.SortMarkers();
				EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersChanged(null, selectedClipMarkers));
			}
		}
	}
    public void HandleDragEnd()
	{
		// Capture is called only here, after the last move, so whatever it records reflects the
		// markers where the drag left them.
		foreach(AnimationMakerEditedCommandState commandState in finalEditedCommandStates)
        {
			commandState.Capture();
		}

		List<ICommandState> commandStateList = new List<ICommandState>();
		commandStateList.AddRange(finalEditedCommandStates);
		commandStateList.Add(finalDeletedCommandState);

		// The edited states and the deleted state go into one wrapper, so the whole drag becomes a
		// single undo entry labelled Markers Edited.
		StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commandStateList, "Markers Edited"));
	}
}
