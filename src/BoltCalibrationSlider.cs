/*
 * Spring-back slider that turns how far the handle is held from centre into a stream of integer
 * signal steps. While the handle is held, Update adds a curve-shaped speed each frame and passes
 * whole steps to the callback, keeping the fractional remainder. Releasing tweens the handle back
 * to centre and fades both side images.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class BoltCalibrationSlider : MonoBehaviour
{
	[SerializeField]
	private Slider slider;

	[SerializeField]
	private AnimationCurve curve;
	[SerializeField]
	private Color offColor;
	[SerializeField]
	private Color onColor;

	[SerializeField]
	private Image leftImage;
	[SerializeField]
	private Image rightImage;

	private bool sliding = false;

	/// <summary>
	/// Fractional step accumulator, cleared on each press so leftover motion does not carry over.
	/// </summary>
	private float incrementalSignal = 0;

	private Action<int> onSignalChanged;
	
	private int maxSpeed;

	public void Configure(Action<int> onSignalChanged, int maxSpeed)
	{
		sliding = false;
		slider.SetValueWithoutNotify(.5f);
		this.onSignalChanged = onSignalChanged;
		this.maxSpeed = maxSpeed;
	}

	public void HandleDown()
	{
		sliding = true;
		incrementalSignal = 0;
	}

	public void HandleUp()
	{
		sliding = false;
		leftImage.DOColor(offColor, .25f);
		rightImage.DOColor(offColor, .25f);
		DOTween.To(() => slider.value, (v) => slider.value = v, .5f, .25f);
	}

	public void Update()
	{
		if(!sliding)
		{
			return;
		}

		float value = slider.value;

		bool reverseDirection = false;

		float appliedValue = 0;

		// Right of centre maps to 0..1 and counts as positive: 0.75 gives 0.5. Left of centre
		// mirrors it: 0.25 also gives 0.5, but the emitted step is negated.
		if(value > .5f)
		{
			appliedValue = Mathf.InverseLerp(.5f,1,value);
			reverseDirection = true;
		}
		else if(value < .5f)
		{
			appliedValue = Mathf.InverseLerp(.5f, 0, value);
		}

		// Dead zone: within 5% of centre no motion accumulates.
		if(appliedValue > .05f)
		{
			// Example: if the curve gives 0.5, maxSpeed is 100 and a frame lasts 0.02 s, the frame
			// adds 1.0 step.
			incrementalSignal += curve.Evaluate(appliedValue) * Time.deltaTime * maxSpeed;

			// Only whole steps are emitted: 2.3 emits 2 (or -2 on the left) and keeps 0.3.
			int roundedSignal = Mathf.FloorToInt(incrementalSignal);

			if(roundedSignal != 0)
			{
				if(!reverseDirection)
				{
					roundedSignal *= -1;
				}

				if(onSignalChanged != null)
				{
					onSignalChanged(roundedSignal);
				}

				incrementalSignal = incrementalSignal % 1;

				// The side images update only on frames that emit a step.
				if(reverseDirection)
				{
					rightImage.color = Color.Lerp(offColor, onColor, appliedValue);
					leftImage.color = offColor;
				}
				else
				{
					leftImage.color = Color.Lerp(offColor, onColor, appliedValue);
					rightImage.color = offColor;
				}
			}
		}
	}
}
