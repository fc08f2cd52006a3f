/*
 * Draws an audio keyframe's waveform into a texture on a RawImage, building only the slice visible
 * on the timeline. SetData does the first build for audio effectors that have waveform data, and
 * hides the object otherwise. After that, LateUpdate fits the image to the visible part of the
 * keyframe each frame. It rebuilds the texture when the screen time range, visible share, keyframe
 * frame or following keyframe changes. Texture width scales with the visible share, while its
 * height stays pixelSize.y.
 */
using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

public class WaveformImageView : MonoBehaviour
{
	[SerializeField]
	private RawImage targetImage;
	[SerializeField]
	private TimeStampView timeStampView;
	[SerializeField]
	private RectTransform viewPortRect;
	[SerializeField]
	private Vector2Int pixelSize = new Vector2Int(2048, 256);
	/// <summary>
	/// When set, the full sample range is built once at full width, and LateUpdate never moves or
	/// rebuilds it.
	/// </summary>
	[SerializeField]
	private bool forceBuildAll;
	/// <summary>
	/// Screen time range in ms behind the last build; MinimizeAndBuildTexture reads it to choose
	/// the sample window.
	/// </summary>
	private (long start, long end) lastOnScreenPosition;
	private int lastFrame = -1;
	private int nextFrame = -1;
	private float lastPrecentOfViewport;
	private MediaKeyframe associatedKeyframe;
	private BotAudioEffector associatedAudioEffector;
	private Texture2D texture;
	/// <summary>
	/// Off-screen keyframes are hidden by a fully transparent colour rather than by deactivation,
	/// so LateUpdate keeps running.
	/// </summary>
	private Color offColor;
	private Color onColor;
	private bool initialDataSet;
	public void SetData(BotMediaEffector mediaEffector, MediaKeyframe associatedKeyframe)
	{
		this.associatedKeyframe = associatedKeyframe;
		if (!(mediaEffector is BotAudioEffector))
		{
			base.gameObject.SetActive(false);
			return;
		}
		// Later calls only swap the keyframe and leave rebuilding to LateUpdate's change checks.
		if (initialDataSet)
		{
			return;
		}
		associatedAudioEffector = mediaEffector as BotAudioEffector;
		if (!associatedAudioEffector.hasWaveformData)
		{
			base.gameObject.SetActive(false);
			return;
		}
		onColor = targetImage.color;
		offColor = new Color(0f, 0f, 0f, 0f);
		if (!forceBuildAll)
		{
			lastOnScreenPosition = timeStampView.GetExactOnScreenTimeRange();
		}
		MinimizeAndBuildTexture(pixelSize.x);
		initialDataSet = true;
		base.gameObject.SetActive(true);
	}
	public void OnDestroy()
	{
		if (texture != null)
		{
			UnityEngine.Object.Destroy(texture);
		}
	}
	private void MinimizeAndBuildTexture(int totalSamples)
	{
		if (totalSamples <= 0)
		{
			return;
		}
		float[] leftSamples = new float[totalSamples];
		float[] rightSamples = new float[totalSamples];
		if (forceBuildAll)
		{
			associatedAudioEffector.MinimizeChannels(leftSamples, rightSamples, totalSamples, 0, totalSamples);
		}
		else
		{
			long keyframeStartMs = AnimationTimeUtils.FrameToMS(associatedKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
			long keyframeEndMs = keyframeStartMs + associatedKeyframe.length;
			// A screen range that misses the keyframe skips the build and leaves the previous
			// texture.
			if (lastOnScreenPosition.end < keyframeStartMs || lastOnScreenPosition.start > keyframeEndMs)
			{
				return;
			}
			int offsetSampleCount = 0;
			// Cached samples are spread linearly over the keyframe's length. E.g. for a keyframe
			// at 1000..5000 ms, a screen from 2000 ms and 40000 samples, share 0.25 gives first
			// sample 10000.
			if (keyframeStartMs < lastOnScreenPosition.start)
			{
				float visibleStartShare = Mathf.InverseLerp(keyframeStartMs, keyframeEndMs, lastOnScreenPosition.start);
				offsetSampleCount = Mathf.FloorToInt((float)associatedAudioEffector.cachedWaveformChannelSampleCount * visibleStartShare);
			}
			// The window ends at the earliest of the keyframe end, the next keyframe and the
			// screen end. Past the clip's end, it stops at the clip duration when the screen
			// reaches that far. In the example, a screen end of 4000 gives share 0.75, so 30000.
			long visibleEndMs = keyframeEndMs;
			BotKeyframe keyframeAfterKeyframe = associatedKeyframe.animationTrack.GetKeyframeAfterKeyframe(associatedKeyframe);
			if (keyframeAfterKeyframe != null && AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS) < visibleEndMs)
			{
				visibleEndMs = AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
			}
			if (visibleEndMs > associatedKeyframe.animationTrack.parentClip.DurationInMS && lastOnScreenPosition.end >= associatedKeyframe.animationTrack.parentClip.DurationInMS)
			{
				visibleEndMs = associatedKeyframe.animationTrack.parentClip.DurationInMS;
			}
			else if (visibleEndMs > lastOnScreenPosition.end)
			{
				visibleEndMs = lastOnScreenPosition.end;
			}
			float visibleEndShare = Mathf.InverseLerp(keyframeStartMs, keyframeEndMs, visibleEndMs);
			int maxOffset = Mathf.FloorToInt((float)associatedAudioEffector.cachedWaveformChannelSampleCount * visibleEndShare);
			associatedAudioEffector.MinimizeChannels(leftSamples, rightSamples, totalSamples, offsetSampleCount, maxOffset);
		}
		if (texture == null || texture.width != totalSamples)
		{
			if (texture != null)
			{
				UnityEngine.Object.Destroy(texture);
			}
			texture = new Texture2D(totalSamples, pixelSize.y, TextureFormat.RGBA32, false)
			{
				filterMode = FilterMode.Point
			};
			targetImage.texture = texture;
		}
		if (texture.width != totalSamples)
		{
			texture.Reinitialize(totalSamples, pixelSize.y);
		}
		Color white = Color.white;
		Color transparent = new Color(1f, 1f, 1f, 0f);
		Color[] pixels = new Color[totalSamples * pixelSize.y];
		// Unity's SetPixels fills from the bottom row up. The loop walks from one edge to the
		// centre with the right channel when stereo, then out with the left. A pixel lights when
		// its distance from the centre over half the height is at most the sample; e.g. at height
		// 256, sample 0.5 lights rows up to 64 from the centre.
		int rowFromCentre = Mathf.RoundToInt((float)pixelSize.y / 2f);
		int column = 0;
		bool inUpperHalf = true;
		float[] channelSamples = (associatedAudioEffector.cachedWaveformIsStereo ? rightSamples : leftSamples);
		for (int i = 0; i < totalSamples * pixelSize.y; i++)
		{
			pixels[i] = (((float)rowFromCentre / ((float)pixelSize.y / 2f) <= channelSamples[column]) ? white : transparent);
			column++;
			if (column >= totalSamples)
			{
				column = 0;
				if (inUpperHalf)
				{
					rowFromCentre--;
				}
				else
				{
					rowFromCentre++;
				}
				if (rowFromCentre == 0)
				{
					channelSamples = leftSamples;
					inUpperHalf = false;
				}
			}
		}
		texture.SetPixels(pixels);
		texture.Apply();
	}
	private void LateUpdate()
	{
		if (forceBuildAll)
		{
			return;
		}
		if (associatedKeyframe == null)
		{
			return;
		}
		(long, long) exactOnScreenTimeRange = timeStampView.GetExactOnScreenTimeRange();
		long keyframeStartMs = AnimationTimeUtils.FrameToMS(associatedKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
		long keyframeEndMs = keyframeStartMs + associatedKeyframe.length;
		if (keyframeEndMs > associatedKeyframe.animationTrack.parentClip.DurationInMS)
		{
			keyframeEndMs = associatedKeyframe.animationTrack.parentClip.DurationInMS;
		}
		// The next keyframe's frame is tracked because it cuts the drawn span, so moving, adding
		// or removing it forces a rebuild.
		BotKeyframe keyframeAfterKeyframe = associatedKeyframe.animationTrack.GetKeyframeAfterKeyframe(associatedKeyframe);
		bool nextKeyframeChanged = false;
		if (keyframeAfterKeyframe != null)
		{
			if (keyframeAfterKeyframe.Frame != nextFrame)
			{
				nextKeyframeChanged = true;
				nextFrame = keyframeAfterKeyframe.Frame;
			}
			if (AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS) < keyframeEndMs)
			{
				keyframeEndMs = AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
			}
		}
		else
		{
			if (nextFrame > -1)
			{
				nextKeyframeChanged = true;
			}
			nextFrame = -1;
		}
		// A keyframe that only touches a screen edge counts as off-screen.
		if (keyframeStartMs >= exactOnScreenTimeRange.Item2 || keyframeEndMs <= exactOnScreenTimeRange.Item1)
		{
			targetImage.color = offColor;
			return;
		}
		targetImage.color = onColor;
		(transform as RectTransform).offsetMin = Vector2.zero;
		(transform as RectTransform).offsetMax = Vector2.zero;
		// A fully visible keyframe keeps its laid-out size, and one cut on the left is pinned to
		// the viewport's left edge. One cut on the right stays at anchored zero with a shorter
		// width, and one cut on both sides fills the viewport. viewportShare is image width over
		// viewport width.
		Vector2 size = viewPortRect.rect.size;
		float viewportShare = 0f;
		if (keyframeStartMs >= exactOnScreenTimeRange.Item1 && keyframeEndMs <= exactOnScreenTimeRange.Item2)
		{
			(transform as RectTransform).anchoredPosition = Vector2.zero;
			viewportShare = (transform as RectTransform).rect.size.x / size.x;
		}
		else if (keyframeStartMs < exactOnScreenTimeRange.Item1 && keyframeEndMs <= exactOnScreenTimeRange.Item2)
		{
			Vector2 viewportPos = viewPortRect.GetPosition(CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).SetPositionX(viewportPos.x, CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, 0f);
			// E.g. screen 2000..4000 ms and a keyframe ending at 3000: share 0.5, half the
			// viewport.
			float visibleSpanMs = exactOnScreenTimeRange.Item2 - exactOnScreenTimeRange.Item1;
			float visibleShare = (float)(keyframeEndMs - exactOnScreenTimeRange.Item1) / visibleSpanMs;
			float width = size.x * visibleShare;
			(transform as RectTransform).SetWidth(width, CoordinateSystem.ScreenSpacePixels, false);
			viewportShare = width / size.x;
		}
		else if (keyframeStartMs >= exactOnScreenTimeRange.Item1 && keyframeEndMs > exactOnScreenTimeRange.Item2)
		{
			(transform as RectTransform).anchoredPosition = Vector2.zero;
			float visibleSpanMs = exactOnScreenTimeRange.Item2 - exactOnScreenTimeRange.Item1;
			float startOffsetMs = keyframeStartMs - exactOnScreenTimeRange.Item1;
			// E.g. screen 2000..4000 ms and a keyframe starting at 3000: 1 - 1000 / 2000 = 0.5.
			float visibleShare = 1f - startOffsetMs / visibleSpanMs;
			float width = size.x * visibleShare;
			(transform as RectTransform).SetWidth(width, CoordinateSystem.ScreenSpacePixels, false);
			viewportShare = width / size.x;
		}
		else
		{
			Vector2 viewportPos = viewPortRect.GetPosition(CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).SetPositionX(viewportPos.x, CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).SetWidth(size.x, CoordinateSystem.ScreenSpacePixels, false);
			viewportShare = 1f;
		}
		viewportShare = Mathf.Clamp01(viewportShare);
		// Rebuilding only on change avoids redrawing every frame; a 0.25 share at pixelSize.x 2048
		// gives 512 columns.
		if ((!Mathf.Approximately(lastPrecentOfViewport, viewportShare) || exactOnScreenTimeRange.Item1 != lastOnScreenPosition.start || exactOnScreenTimeRange.Item2 != lastOnScreenPosition.end || associatedKeyframe.Frame != lastFrame) || nextKeyframeChanged)
		{
			lastOnScreenPosition = exactOnScreenTimeRange;
			lastFrame = associatedKeyframe.Frame;
			lastPrecentOfViewport = viewportShare;
			MinimizeAndBuildTexture(Mathf.RoundToInt((float)pixelSize.x * viewportShare));
		}
	}
}
