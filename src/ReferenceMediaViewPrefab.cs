/*
 * Shows a video effector's render texture on a canvas image and fades the image and the whole
 * canvas group as videos are swapped, paused or played. UpdateVideo chooses between clearing,
 * swapping and setting. A swap first fades out and clears the old video, and the new one is set in
 * the fade's completion callback through FinishSetVideo. Sizes flow from the effector into the
 * canvas and back to the owning ReferenceMediaView's collider. The inAnimate flag decides whether
 * the canvas group stays visible when there is no video.
 */
using UnityEngine;
using DG.Tweening;
using JalveVio.Core.Transitionable;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Core;
using UnityEngine.UI;

public class ReferenceMediaViewPrefab : MonoBehaviour
{
    [SerializeField] private Canvas canvas;
    [SerializeField] private RawImage image;
    [SerializeField] private TransitionableObject selection;
    [SerializeField] private JalveVio.Ixdevia.UI.StudioBillboard billboard;
    [SerializeField] private CanvasGroup overallCanvasGroup;

    private ReferenceMedia referenceMedia;
    public BotVideoEffector targetVideoEffector;
    /// <summary>
    /// True only once a video without error is fully set. It lets UpdateVideo skip repeat calls for
    /// the same effector, and forces a retry after an error.
    /// </summary>
    private bool vidSet = false;
    private bool inAnimate = false;

    public void Configure(ReferenceMedia referenceMedia)
    {
        this.referenceMedia = referenceMedia;
        UpdateVideo(referenceMedia.targetMediaEffector as BotVideoEffector);
        // The image starts transparent; FinishSetVideo fades it in.
        image.color = new Color(1, 1, 1, 0);
        (canvas.transform as RectTransform).sizeDelta = new Vector2(1080, 720);
        (referenceMedia.partView as ReferenceMediaView).UpdateColliderSize((canvas.transform as RectTransform).sizeDelta);

        billboard.enabled = referenceMedia.displayType == ReferenceMedia.DisplayType.BillboardInScene;
    }

    public void HandlePlayBegan()
    {
        // With fullscreen video enabled, the in-scene display fades out while playing and fades
        // back in when play ends.
        if (!AnimationManager.Instance.enableFullscreenVideo)
        {
            return;
        }

        overallCanvasGroup.DOFade(0, .25f);
    }

    public void HandlePlayEnded()
    {
        if (!AnimationManager.Instance.enableFullscreenVideo)
        {
            return;
        }

        overallCanvasGroup.DOFade(1, .25f);
    }

    public void UpdateVideo(BotVideoEffector videoEffector)
    {
        // The same effector is skipped only when it was set without error.
        if (targetVideoEffector == videoEffector && vidSet)
        {
            return;
        }

        if (videoEffector == null)
        {
            // With no video, the canvas and collider go back to the default 1080 by 720.
            ClearVideo(null);
            (canvas.transform as RectTransform).DOSizeDelta(new Vector2(1080, 720), .25f);
            (referenceMedia.partView as ReferenceMediaView).UpdateColliderSize(new Vector2(1080, 720));
        }
        else
        {
            // Swapping from an existing video defers the new one until the old image has faded
            // out.
            if(targetVideoEffector != null)
            {
                ClearVideo(videoEffector);
            }
            else
            {
                FinishSetVideo(videoEffector);
            }

        }
    }

    private void ClearVideo(BotVideoEffector newVideoToSetOnClearComplete)
    {
        vidSet = false;
        if (targetVideoEffector == null)
        {
            return;
        }

        // The old image fades out over 0.25 s, and the completion callback then sets the pending
        // video, if any.
        image.DOFade(0, .25f).OnComplete(() =>
            {
                if (targetVideoEffector != null)
                {
                    targetVideoEffector.ClearRenderTexture();
                }

                if (newVideoToSetOnClearComplete != null)
                {
                    FinishSetVideo(newVideoToSetOnClearComplete);
                }
            });

        // With no replacement in animate mode, the whole group fades out, matching SetInAnimate's
        // rule.
        if (inAnimate && newVideoToSetOnClearComplete == null)
        {
            overallCanvasGroup.DOFade(0, .25f);
        }
        targetVideoEffector = null;
    }

    public void SetInAnimate(bool inAnimate)
    {
        this.inAnimate = inAnimate;
        // In animate mode the group is hidden without a video and faded back in only if it is
        // fully transparent. Outside animate mode it is always shown.
        if (this.inAnimate)
        {
            if (targetVideoEffector == null)
            {
                overallCanvasGroup.DOFade(0, .25f);
            }
            else if(Mathf.Approximately(overallCanvasGroup.alpha, 0))
            {
                overallCanvasGroup.DOFade(1, .25f);
            }
        }
        else
        {
            overallCanvasGroup.DOFade(1, .25f);
        }
    }

    private void FinishSetVideo(BotVideoEffector newTarget)
    {
        targetVideoEffector = newTarget;
        // UpdateVideoSize is passed as a callback and also called right away with the returned
        // size.
        Vector2Int vidSize = newTarget.GetVideoSize(UpdateVideoSize);
        UpdateVideoSize(vidSize);

        image.DOFade(1, .25f);

        // On error vidSet stays false, so a later UpdateVideo with the same effector tries again.
        if (newTarget.hasError)
        {
            vidSet = false;
        }
        else
        {
            vidSet = true;
        }

        if (Mathf.Approximately(overallCanvasGroup.alpha, 0))
        {
            overallCanvasGroup.DOFade(1, .25f);
        }
    }

    public void UpdateVideoSize(Vector2Int vidSize)
    {
        // this != null uses Unity's overloaded equality, so a size callback that arrives after
        // this object is destroyed does nothing.
        if (targetVideoEffector != null && this != null)
        {
            (canvas.transform as RectTransform).DOSizeDelta(vidSize, .25f);
            (referenceMedia.partView as ReferenceMediaView).UpdateColliderSize(vidSize);

            RenderTexture vidTexture = targetVideoEffector.GetExistingTexture();
            // The texture is assigned only when its dimensions match the reported size, for
            // example a 1920x1080 texture for a 1920x1080 video.
            if (vidTexture != null && vidTexture.width == vidSize.x && vidTexture.height == vidSize.y)
            {
                image.texture = vidTexture;
            }
        }
    }

    public void SetSelected()
    {
        selection.Show();
    }

    public void SetUnselected()
    {
        selection.IgnoreNextSetInactive();
        selection.Hide();
    }

    public void PauseView()
    {
        image.DOFade(0, .25f);
    }

    public void ResumeView()
    {
        image.DOFade(1, .25f);
    }

    public void UpdateViewType()
    {
        billboard.enabled = referenceMedia.displayType == ReferenceMedia.DisplayType.BillboardInScene;

        // Once billboarding is off, the rotation it left behind is reset to identity.
        if (!billboard.enabled)
        {
            transform.localRotation = Quaternion.identity;
        }
    }

}
