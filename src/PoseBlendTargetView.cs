/*
 * Shows one weight point of a pose blend in a pose blend view. It positions the point between the
 * view's corner markers, tints it with its pose's colour, and fills it by weight. It also takes
 * part in blend target selection under its pose. Configure sets all of this up in one pass and can
 * optionally register the point with the selection manager. The registered flag keeps
 * registration, deregistration and click selection consistent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static PoseBlend;

/// <summary>
/// One weight point on a pose blend view: placed at the point's position between the view's
/// corner markers, tinted with its pose's colour, filled by the pose's current weight, and
/// selectable as its pose in the blend target selection.
/// </summary>
public class PoseBlendTargetView : MonoBehaviour, ISelectableView, IPointerClickHandler
{
    public Image colorImage;
    public Image weightImage;
    public GameObject selectedHighlight;

    private PoseBlend poseBlend;
    private PoseBlendWeightPoint weightPoint;
    private PoseBlendViewPrefab blendView;
    private bool registered = false;

    public void Configure(PoseBlend poseBlend, PoseBlendWeightPoint weightPoint, PoseBlendViewPrefab blendView, float targetWeight, bool registerSelectableView)
    {
        this.poseBlend = poseBlend;
        this.weightPoint = weightPoint;
        this.blendView = blendView;
        // The highlight is cleared first, so a reused view never starts out selected.
        SetViewUnselected();
        UpdatePosition();
        UpdateColor();
        UpdateImageWeight(targetWeight);
        // When registration is skipped, clicks do nothing until RegisterSelectableView is called.
        if (registerSelectableView)
        {
            RegisterSelectableView();
        }
    }

    /// <summary>
    /// One dimension: along the line between pos1D0 and pos1D1 by y. Two dimensions: inside the
    /// box between pos2D0 and pos2D1.
    /// </summary>
    public void UpdatePosition()
    {
        Vector3 position;
        if (poseBlend.blendDimensions == BlendDimensions.OneDimension)
        {
            // Only the point's y is used in one dimension. For example, y 0.25 places the view a
            // quarter of the way from pos1D0 to pos1D1.
            position = Vector3.Lerp(blendView.pos1D0.position, blendView.pos1D1.position, weightPoint.position.y);
        }
        else
        {
            Vector3 min = blendView.pos2D0.position;
            Vector3 max = blendView.pos2D1.position;
            // Depth follows the x weight, the same way as the horizontal position.
            position = new Vector3(Mathf.Lerp(min.x, max.x, weightPoint.position.x), Mathf.Lerp(min.y, max.y, weightPoint.position.y), Mathf.Lerp(min.z, max.z, weightPoint.position.x));
        }
        transform.position = position;
    }

    public void UpdateColor()
    {
        if (colorImage != null && weightPoint.targetPose != null)
        {
            colorImage.color = weightPoint.targetPose.Color;
        }
    }

    public void UpdateImageWeight(float weight)
    {
        if (weightImage != null)
        {
            // Weights outside 0..1 are clamped, so the fill stays within range.
            weightImage.fillAmount = Mathf.Clamp01(weight);
        }
    }

    public void RegisterSelectableView()
    {
        // The flag stops a second registration under the same pose.
        if (!registered)
        {
            registered = true;
            StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(weightPoint.targetPose, this);
        }
    }

    public void DeregisterSelectableView()
    {
        if (registered)
        {
            registered = false;
            // The manager may already be gone, in which case only the local state is cleared.
            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(weightPoint.targetPose, this);
            }
            SetViewUnselected();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks on an unregistered view are ignored. A registered view selects its pose, not
        // itself.
        if (registered)
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.SetSelection(weightPoint.targetPose);
        }
    }

    public void SetViewSelected()
    {
        if (selectedHighlight != null)
        {
            selectedHighlight.SetActive(true);
        }
    }

    public void SetViewUnselected()
    {
        if (selectedHighlight != null)
        {
            selectedHighlight.SetActive(false);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ISelectable GetSelectable()
    {
        // The selection is keyed by the pose, so this view stands for its target pose.
        return weightPoint.targetPose;
    }
}
