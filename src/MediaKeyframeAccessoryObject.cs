/*
 * Draws a media keyframe in a consolidated track view as a bar from its start to where its media
 * ends, cut short at the next keyframe or the clip end, with a waveform image inside. Pointer and
 * drag input on the bar is forwarded to the shared click handler. The object listens for
 * waveform-generated events to refresh its image once data for its effector is ready, and a
 * destruction request made mid-drag waits until the drag ends.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;

public class MediaKeyframeAccessoryObject : MonoBehaviour, IConsolidatedTrackKeyframesImageBuilderAccessoryObject, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IEventResponder
{
    [SerializeField] private WaveformImageView waveformImageView = null;
    [SerializeField] private TimeStampView timeStampView = null;
    [SerializeField] private TrackKeyframesClickHandler clickHandler = null;

    [SerializeField] private float startSizeY;
    [SerializeField] private float expandedSizeY;

    private RectTransform rt;
    private IFrameContainer kf;

    private bool isDragHandler = false;
    private bool destroyOnDragEnd = false;
    /// <summary>
    /// While this object is handling a drag, destruction waits for OnEndDrag so the drag can
    /// finish; otherwise the game object is destroyed at once.
    /// </summary>
    public void Destroy()
    {
        if (isDragHandler)
        {
            destroyOnDragEnd = true;
            return;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Registered for the whole lifetime, from Awake to OnDestroy, not only while enabled.
    /// </summary>
    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null) { EventsManager.Instance.RegisterResponder(this, false); }
    }

    /// <summary>
    /// A null kf hides the object and keeps the previously stored keyframe. Otherwise kf must be a
    /// MediaKeyframe on a track whose animatable is a BotMediaEffector.
    /// </summary>
    public void SetView(IFrameContainer kf, IFrameContainer nextFrame, float xPos,
        float distanceInContainerBetweenFrames, IConsolodatedTrackKeyframesViewDataProvider dataProvider)
    {
        if (rt == null) { rt = (transform as RectTransform); }

        if (kf is null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            this.kf = kf;
            MediaKeyframe keyframe = kf as MediaKeyframe;
            int frameRate = keyframe.animationTrack.parentClip.FPS;
            long lenghtAdjusted = keyframe.length;
            // A media effector in error gets a zero-length end offset and no waveform.
            if ((keyframe.animationTrack.GetAnimatableDriver().GetAnimatable() as BotMediaEffector).hasError)
            {
                lenghtAdjusted = 0;
            }

            long kgMsTime = AnimationTimeUtils.FrameToMS(keyframe.Frame, frameRate) + lenghtAdjusted;
            float rightX = 0;

            float endOffset = timeStampView.GetRectTransformPositionFromPlaytime(kgMsTime, true);
            // Without a next keyframe the bar ends at whichever comes first, media end or clip
            // end.
            if (nextFrame == null)
            {
                float clipEndPos = timeStampView.GetRectTransformPositionFromFrame(keyframe.animationTrack.parentClip.durationInFrames);
                if (clipEndPos < endOffset)
                {
                    rightX = clipEndPos;
                }
                else
                {
                    rightX = endOffset;
                }
            }
            else
            {
                long clipEndms = AnimationTimeUtils.FrameToMS(nextFrame.Frame, frameRate);
                // Example: media ending at 3000 ms with the next keyframe at 2500 ms gives an
                // extra of -500, so the bar stops at the next keyframe.
                long extra = clipEndms - kgMsTime;

                if (extra < 0)
                {
                    rightX = timeStampView.GetRectTransformPositionFromFrame(nextFrame.Frame);
                }
                else
                {
                    rightX = endOffset;
                }
            }

            rt.anchoredPosition = new Vector2(xPos, rt.anchoredPosition.y);
            // Width runs from the given xPos to the chosen right edge.
            rt.sizeDelta = new Vector2(rightX - xPos, rt.sizeDelta.y);

            if (!((keyframe.animationTrack.animatable as BotMediaEffector).hasError))
            {
                waveformImageView.SetData(keyframe.animationTrack.animatable as BotMediaEffector, keyframe);
            }
        }
    }

    public void SetExpanded(bool isExpanded)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        clickHandler.HandlePointerDownOnFrame(kf, eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragHandler = true;
        clickHandler.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        clickHandler.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragHandler = false;
        clickHandler.OnEndDrag(eventData);
        if (destroyOnDragEnd)
        {
            Destroy(gameObject);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AudioEffectorWaveformGenerated)
        {
            UIEvent_AudioEffectorWaveformGenerated waveformEvent = baseEvent as UIEvent_AudioEffectorWaveformGenerated;
            MediaKeyframe keyframe = kf as MediaKeyframe;
            // Only events for this keyframe's own effector that carry waveform data and no error
            // redraw the image.
            if (keyframe != null && keyframe.animationTrack.animatable == waveformEvent.effector)
            {
                if (waveformEvent.effector.hasWaveformData && !(waveformEvent.effector.hasError))
                {
                    waveformImageView.SetData(keyframe.animationTrack.animatable as BotMediaEffector, keyframe);
                }
            }
        }
    }
}
