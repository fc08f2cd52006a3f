/*
 * Full-screen overlay that shows the animate-mode video while an animation plays, provided
 * fullscreen video is enabled. HandleEvent looks up the target video again on clip changes, track
 * changes and entering animate mode. It shows the overlay when playback begins with a target, and
 * hides it when playback stops or another mode is entered. Showing and hiding each send a matching
 * event, and the shown flag keeps either from running twice in a row.
 */
using DG.Tweening;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class TakeoverVideoView : MonoBehaviour, IEventResponder
{
    [SerializeField] GameObject viewParent;
    [SerializeField] private RawImage image;
    [SerializeField] private AspectRatioFitter aspect;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private GameObject closeButtonParent;


    private BotVideoEffector targetVideoEffector;
    private bool shown = false;

    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);
        // The overlay starts hidden until playback begins.
        viewParent.SetActive(false);
        shown = false;
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_SetModeConfigure:
            case UIEvent_SetModeHardware:
            case UIEvent_SetModeMedia:
            case UIEvent_SetModeModelSolo:
                {
                    HideView();
                    break;
                }
            case UIEvent_BotAnimationClipSelected anim:
            case UIEvent_AnimationTrackCreated anim2:
            case UIEvent_AnimationTracksRemoved anim3:
            case UIEvent_SetModeAnimate anim4:
                {
                    UpdateTargetVideoEffector();
                    break;
                }

            case UIEvent_AnimationStoppedPlaying anim5:
                {
                    HideView();
                    break;
                }

            case UIEvent_AnimationBeganPlaying playAnim:
                {
                    if(targetVideoEffector != null)
                    {
                        ShowView();
                    }
                    break;
                }
        }
    }

    private void ShowView()
    {
        if (!AnimationManager.Instance.enableFullscreenVideo)
        {
            return;
        }

        if (!shown && targetVideoEffector != null)
        {
            shown = true;
            viewParent.SetActive(true);
            // Any running fade, such as a hide still in progress, is killed so its completion
            // cannot deactivate the newly shown view.
            canvasGroup.DOKill();
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, .25f);

            Vector2Int vidSize = targetVideoEffector.GetVideoSize(null);
            image.texture = targetVideoEffector.GetExistingTexture();
            // Aspect comes from the video's pixel size; for example, 1920x1080 gives about 1.78.
            aspect.aspectRatio = (float)vidSize.x / (float)vidSize.y;
            closeButtonParent.SetActive(true);

            EventsManager.Instance.SendEvent(new UIEvent_TakeoverVideoShowBegan());
        }
    }

    private void HideView()
    {
        if (shown)
        {
            shown = false;

            // The parent is deactivated only after the fade-out finishes, while the ended event is
            // sent at once.
            canvasGroup.DOFade(0, .25f).OnComplete(() =>
            {
                viewParent.SetActive(false);
            });

            EventsManager.Instance.SendEvent(new UIEvent_TakeoverVideoShowEnded());
        }
    }

    private void UpdateTargetVideoEffector()
    {
        // Cleared first so that outside animate mode, or with no video track, no target remains.
        targetVideoEffector = null;

        if(EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
        {
            return;
        }

        // Every matching video track overwrites the target, so the last one in order wins.
        foreach (var track in AnimationManager.Instance.selectedAnimationClip.GetValidTracks())
        {
            if (track is MediaAnimationTrack && track.animatable != null &&
                (track.animatable as BotMediaEffector).mediaPath.GetMediaType() == MediaPath.MediaType.Video)
            {
                targetVideoEffector = track.animatable as BotVideoEffector;
            }
        }
    }

    public void HandleClose()
    {
        // Close requests a pause instead of hiding the overlay directly.
        AnimationManager.Instance.animationPlayer.RequestPause();
    }
}
