/*
 * Points an arrow at a scene object named by the current tutorial step's arrowRefId, fading
 * between hidden, shown and moved states. Targets are looked up by ID among the
 * TutorialArrowTransformTarget objects and cached. The cache is rebuilt from the scene whenever
 * the wanted ID is missing or its target has been destroyed. While the arrow is shown, it turns
 * transparent during firmware upload type selection and becomes visible again afterward.
 */
using System.Collections.Generic;
using DG.Tweening;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class TutorialArrow : MonoBehaviour, IEventResponder
{
    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    RectTransform arrowSprite;
    
    Dictionary<string, TutorialArrowTransformTarget> cachedTargets = new Dictionary<string, TutorialArrowTransformTarget>();
    bool shown = false;
    /// <summary>
    /// The one fade in flight. It is killed at the start of each SetStep so that an earlier
    /// fade-out cannot deactivate the arrow after a newer step shows it.
    /// </summary>
    DG.Tweening.Tweener activeTween;

    /// <summary>
    /// Registered only while enabled. Hiding deactivates the object, so a hidden arrow receives no
    /// events.
    /// </summary>
    public void OnEnable()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, true);
        }
    }

    public void OnDisable()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_BeginSelectArduinoUploadType)
        {
            if (shown)
            {
                canvasGroup.alpha = 0;
            }
        }
        else if (baseEvent is UIEvent_SelectedDriverFirmwareUploadType || baseEvent is UIEvent_CancelSelectArduinoUploadType)
        {
            if (shown)
            {
                canvasGroup.alpha = 1;
            }
        }
    }

    public void SetStep(TutorialSequenceStep step)
    {
        if (activeTween != null)
        {
            activeTween.Kill();
            activeTween = null;
        }
        
        TutorialArrowTransformTarget activeTarget = null;
       
        if (step != null && step.arrowRefId != string.Empty)
        {
            // Unity's null checks treat a destroyed target as missing, which forces a rescan.
            if (cachedTargets.ContainsKey(step.arrowRefId) && cachedTargets[step.arrowRefId] != null && cachedTargets[step.arrowRefId].gameObject != null)
            {
                activeTarget = cachedTargets[step.arrowRefId];
            }
            else
            {
                //look for a new one
                TutorialArrowTransformTarget[] allTargets = FindObjectsOfType<TutorialArrowTransformTarget>();

                // The cache is replaced as a whole. When IDs repeat, the first object found keeps
                // the ID and the others are logged and skipped.
                cachedTargets = new Dictionary<string, TutorialArrowTransformTarget>();

                for (int i = 0; i < allTargets.Length; i++)
                {
                    if (cachedTargets.ContainsKey(allTargets[i].ID))
                    {
                        Debug.LogWarning("duplicate tutorial arrow target id: " + allTargets[i].ID);
                        continue;
                    }

                    cachedTargets.Add(allTargets[i].ID, allTargets[i]);
                }


                if (cachedTargets.ContainsKey(step.arrowRefId) && cachedTargets[step.arrowRefId] != null && cachedTargets[step.arrowRefId].gameObject != null)
                {
                    activeTarget = cachedTargets[step.arrowRefId];
                }
            }
        }


        // Hide: fade out over 0.25 seconds, then deactivate. With no target and nothing shown,
        // nothing changes.
        if (activeTarget == null && shown)
        {
            shown = false;
            activeTween = canvasGroup.DOFade(0f, 0.25f).OnComplete(() => 
            {
                gameObject.SetActive(false);
            });
        }
        else if (activeTarget != null && !shown)
        {
            shown = true;
            SetPosition(activeTarget);
            gameObject.SetActive(true);
            activeTween = canvasGroup.DOFade(1f, 0.25f);
        }
        else if (activeTarget != null && shown)
        {
            // Move: fade out, reposition while invisible, then fade back in. The second fade
            // replaces activeTween so that a later SetStep can kill it.
            gameObject.SetActive(true);
            activeTween = canvasGroup.DOFade(0f, 0.25f).OnComplete(() => 
            {
                gameObject.SetActive(true);
                SetPosition(activeTarget);
                activeTween = canvasGroup.DOFade(1f, 0.25f);
            });
        }
    }

    void SetPosition (TutorialArrowTransformTarget target)
    {
        transform.position = target.transform.position;
        // The target's rotation is a z angle in degrees. The offset moves the sprite along the
        // arrow's rotated local y axis.
        transform.rotation = Quaternion.Euler(0,0,target.rotation);
        arrowSprite.anchoredPosition = new Vector2(0, target.offset);
    }
}
