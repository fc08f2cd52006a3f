using System;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Renders the audio waveform of one media keyframe into a texture covering only the visible part
/// of the clip, rebuilding when the visible range or layout changes.
/// </summary>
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
	[SerializeField]
	private bool forceBuildAll;
	private (long start, long end) lastOnScreenPosition;
	private int lastFrame = -1;
	private int nextFrame = -1;
	private float lastPrecentOfViewport;
	private MediaKeyframe associatedKeyframe;
	private BotAudioEffector associatedAudioEffector;
	private Texture2D texture;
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
		// Built once; later calls only update the keyframe reference.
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
	/// <summary>
	/// totalSamples is the texture width in pixels; zero or less leaves the existing texture
	/// untouched.
	/// </summary>
	private void MinimizeAndBuildTexture(int totalSamples)
	{
		if (totalSamples <= 0)
		{
			return;
		}
		float[] array = new float[totalSamples];
		float[] array2 = new float[totalSamples];
		if (forceBuildAll)
		{
			associatedAudioEffector.MinimizeChannels(array, array2, totalSamples, 0, totalSamples);
		}
		else
		{
			long num = AnimationTimeUtils.FrameToMS(associatedKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
			long num2 = num + associatedKeyframe.length;
			// Nothing of the keyframe is on screen, so no samples are gathered or drawn.
			if (lastOnScreenPosition.end < num || (long)lastOnScreenPosition.start > num2)
			{
				return;
			}
			int offsetSampleCount = 0;
			if (num < (long)lastOnScreenPosition.start)
			{
				// Skips the samples before the visible start; a clip from 1000 to 3000 ms viewed
				// from 2000 ms starts halfway through the cached samples.
				float num3 = Mathf.InverseLerp(num, num2, lastOnScreenPosition.start);
				offsetSampleCount = Mathf.FloorToInt((float)associatedAudioEffector.cachedWaveformChannelSampleCount * num3);
			}
			long num4 = num2;
			BotKeyframe keyframeAfterKeyframe = associatedKeyframe.animationTrack.GetKeyframeAfterKeyframe(associatedKeyframe);
			// Audio is cut off where the next keyframe begins.
			if (keyframeAfterKeyframe != null && AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS) < num4)
			{
				num4 = AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
			}
			// Past the clip end the waveform stops at the clip duration only when the view also
			// reaches it; otherwise at the view end.
			if (num4 > associatedKeyframe.animationTrack.parentClip.DurationInMS && lastOnScreenPosition.end >= associatedKeyframe.animationTrack.parentClip.DurationInMS)
			{
				num4 = associatedKeyframe.animationTrack.parentClip.DurationInMS;
			}
			else if (num4 > lastOnScreenPosition.end)
			{
				num4 = lastOnScreenPosition.end;
			}
			float num5 = Mathf.InverseLerp(num, num2, num4);
			int maxOffset = Mathf.FloorToInt((float)associatedAudioEffector.cachedWaveformChannelSampleCount * num5);
			associatedAudioEffector.MinimizeChannels(array, array2, totalSamples, offsetSampleCount, maxOffset);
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
		Color[] array3 = new Color[totalSamples * pixelSize.y];
		// Rows are filled from the top: the upper half mirrors one channel downward from the
		// centre, and after reaching the middle the lower half uses the first channel growing back
		// out.
		int num6 = Mathf.RoundToInt((float)pixelSize.y / 2f);
		int num7 = 0;
		bool flag = true;
		float[] array4 = (associatedAudioEffector.cachedWaveformIsStereo ? array2 : array);
		for (int i = 0; i < totalSamples * pixelSize.y; i++)
		{
			// A pixel is lit when the amplitude reaches that row's distance from centre as a
			// fraction of half height.
			Color color = (((float)num6 / ((float)pixelSize.y / 2f) <= array4[num7]) ? white : transparent);
			array3[i] = color;
			num7++;
			if (num7 >= totalSamples)
			{
				num7 = 0;
				if (flag)
				{
					num6--;
				}
				else
				{
					num6++;
				}
				if (num6 == 0)
				{
					array4 = array;
					flag = false;
				}
			}
		}
		texture.SetPixels(array3);
		texture.Apply();
	}
	/// <summary>
	/// Resizes and positions the image to the visible slice of the keyframe each frame, and
	/// rebuilds the texture only when something affecting it changed.
	/// </summary>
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
		long num = AnimationTimeUtils.FrameToMS(associatedKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
		long num2 = num + associatedKeyframe.length;
		if (num2 > associatedKeyframe.animationTrack.parentClip.DurationInMS)
		{
			num2 = associatedKeyframe.animationTrack.parentClip.DurationInMS;
		}
		BotKeyframe keyframeAfterKeyframe = associatedKeyframe.animationTrack.GetKeyframeAfterKeyframe(associatedKeyframe);
		bool flag = false;
		if (keyframeAfterKeyframe != null)
		{
			if (keyframeAfterKeyframe.Frame != nextFrame)
			{
				flag = true;
				nextFrame = keyframeAfterKeyframe.Frame;
			}
			if (AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS) < num2)
			{
				num2 = AnimationTimeUtils.FrameToMS(keyframeAfterKeyframe.Frame, associatedKeyframe.animationTrack.parentClip.FPS);
			}
		}
		else
		{
			// The following keyframe disappeared, which changes the cut-off and forces a rebuild.
			if (nextFrame > -1)
			{
				flag = true;
			}
			nextFrame = -1;
		}
		if (num >= exactOnScreenTimeRange.Item2 || num2 <= exactOnScreenTimeRange.Item1)
		{
			targetImage.color = offColor;
			return;
		}
		targetImage.color = onColor;
		(transform as RectTransform).offsetMin = Vector2.zero;
		(transform as RectTransform).offsetMax = Vector2.zero;
		Vector2 size = viewPortRect.rect.size;
		float num3 = 0f;
		if (num >= exactOnScreenTimeRange.Item1 && num2 <= exactOnScreenTimeRange.Item2)
		{
			(transform as RectTransform).anchoredPosition = Vector2.zero;
			num3 = (transform as RectTransform).rect.size.x / size.x;
		}
		else if (num < exactOnScreenTimeRange.Item1 && num2 <= exactOnScreenTimeRange.Item2)
		{
			(transform as RectTransform).GetPosition(CoordinateSystem.ScreenSpacePixels, false);
			Vector2 position = viewPortRect.GetPosition(CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).SetPositionX(position.x, CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).anchoredPosition = new Vector2((transform as RectTransform).anchoredPosition.x, 0f);
			float num4 = exactOnScreenTimeRange.Item2 - exactOnScreenTimeRange.Item1;
			// Fraction of the viewport the clip occupies when its start is off screen left; a view
			// of 0-1000 ms with clip end at 400 gives 0.4.
			float num5 = (float)(num2 - exactOnScreenTimeRange.Item1) / num4;
			float num6 = size.x * num5;
			(transform as RectTransform).SetWidth(num6, CoordinateSystem.ScreenSpacePixels, false);
			num3 = num6 / size.x;
		}
		else if (num >= exactOnScreenTimeRange.Item1 && num2 > exactOnScreenTimeRange.Item2)
		{
			(transform as RectTransform).anchoredPosition = Vector2.zero;
			float num7 = exactOnScreenTimeRange.Item2 - exactOnScreenTimeRange.Item1;
			float num8 = num - exactOnScreenTimeRange.Item1;
			// Clip runs off the right edge: visible share is what remains after its start; start
			// at 250 of a 1000 ms view gives 0.75.
			float num9 = 1f - num8 / num7;
			float num10 = size.x * num9;
			(transform as RectTransform).SetWidth(num10, CoordinateSystem.ScreenSpacePixels, false);
			num3 = num10 / size.x;
		}
		else
		{
			Vector2 position2 = viewPortRect.GetPosition(CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).SetPositionX(position2.x, CoordinateSystem.ScreenSpacePixels, false);
			(transform as RectTransform).SetWidth(size.x, CoordinateSystem.ScreenSpacePixels, false);
			num3 = 1f;
		}
		num3 = Mathf.Clamp01(num3);
		if ((!Mathf.Approximately(lastPrecentOfViewport, num3) || exactOnScreenTimeRange.Item1 != lastOnScreenPosition.start || exactOnScreenTimeRange.Item2 != lastOnScreenPosition.end || associatedKeyframe.Frame != lastFrame) || flag)
		{
			lastOnScreenPosition = exactOnScreenTimeRange;
			lastFrame = associatedKeyframe.Frame;
			lastPrecentOfViewport = num3;
			// Texture width scales with on-screen share so pixel density stays constant; 0.5 of
			// 2048 gives 1024.
			MinimizeAndBuildTexture(Mathf.RoundToInt((float)pixelSize.x * num3));
		}
	}
}
