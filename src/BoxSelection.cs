/*
 * Implements drag-box selection of parts. A left-button press that starts away from UI, gizmos and
 * camera orbiting arms a possible drag. Once the pointer moves far enough, a box image is shown
 * and resized every frame. On release, each part's collider bounds are projected to the screen and
 * tested against the box, the hits are filtered for animate mode, and they are then added to or
 * replace the current selection. The selection before and after the drag is recorded as one undo
 * command, and all positions are kept in canvas units.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class BoxSelection : MonoBehaviour
{
    /// <summary>
    /// UI rectangle drawn as the box; Start hides it, and it is only shown while a drag is in
    /// progress.
    /// </summary>
    public RectTransform boxImage;
    public Canvas canvas;
    public LayerMask layermask;

    /// <summary>
    /// Minimum pointer travel, in canvas units from the press point, before a press becomes a box
    /// drag; e.g. a press at (100,100) moved to (112,116) is exactly 20 away and starts the box.
    /// </summary>
    public float dragLength = 20f;

    /// <summary>
    /// True from the moment the drag passes dragLength until the button is released.
    /// </summary>
    public bool selectionInProgress;

    /// <summary>
    /// Set on an accepted press and cleared either when the drag threshold is crossed or on
    /// release, so a plain click never shows a box or records an undo command.
    /// </summary>
    bool potentialSelectionInProgress;
    /// <summary>
    /// Press position in canvas units; it is the fixed corner of the box.
    /// </summary>
    Vector2 startPos;

    Camera castingCamera; //may need this eventually to use to cast if we have an orthographic option

    /// <summary>
    /// Undo record created when a drag starts with the selection at that moment, then completed and
    /// registered on release.
    /// </summary>
    PartSelectionCommandState commandState;



    public void Start()
    {
        boxImage.gameObject.SetActive(false);
        // Camera used to project collider corners onto the screen in SelectionIntersectsPart.
        castingCamera = CameraControl.Instance.GetCamera();

    }

    public void Update()
    {
        // Despite its name, this holds the current pointer position in canvas units; it is only
        // read while a press or drag is live and otherwise stays at zero.
        Vector2 mouseDownPosition = Vector2.zero;

        if (potentialSelectionInProgress || selectionInProgress || Input.GetMouseButtonDown(0))
        {
            mouseDownPosition = Input.mousePosition;
            // Dividing by the canvas scale factor turns screen pixels into canvas units, so the
            // box image and the projected part rectangles share one space.
            mouseDownPosition /= canvas.scaleFactor;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // A press over UI, over a gizmo, or one the camera takes for orbiting is ignored
            // entirely, so neither flag is set.
            if (RTG.MonoSingleton<RTG.RTScene>.Get.IsAnyUIElementHovered(true))
                return;
            if (RTG.MonoSingleton<RTG.RTGizmosEngine>.Get.IsAnyGizmoHovered)
                return;
            if (CameraControl.Instance.ShouldOrbit())
                return;
            startPos = mouseDownPosition;
            potentialSelectionInProgress = true;
        }
        if (potentialSelectionInProgress && Vector2.Distance(startPos, mouseDownPosition) >= dragLength)
        {
            potentialSelectionInProgress = false;
            selectionInProgress = true;

            boxImage.gameObject.SetActive(true);
            boxImage.anchoredPosition = mouseDownPosition;
            // The starting selection is captured here, before anything changes it; the ending list
            // is filled in on release.
            commandState = new PartSelectionCommandState(SelectionUtil.CurrentSelectionToParts(), new List<Part>());
        }
        if (selectionInProgress)
        {
            // The box is placed at the smaller x and y of the two corners and sized by the
            // absolute difference; e.g. start (100,200) and pointer (60,250) give size (-40,50),
            // position (60,200), width 40 and height 50.
            Vector2 boxSize = mouseDownPosition - startPos;
            if (boxSize.x < 0f)
                boxImage.anchoredPosition = new Vector2(mouseDownPosition.x, boxImage.anchoredPosition.y);
            else
                boxImage.anchoredPosition = new Vector2(startPos.x, boxImage.anchoredPosition.y);

            if (boxSize.y < 0f)
                boxImage.anchoredPosition = new Vector2(boxImage.anchoredPosition.x, mouseDownPosition.y);
            else
                boxImage.anchoredPosition = new Vector2(boxImage.anchoredPosition.x, startPos.y);

            boxImage.SetWidth(Mathf.Abs(boxSize.x));
            boxImage.SetHeight(Mathf.Abs(boxSize.y));
        }


        if (Input.GetMouseButtonUp(0))
        {
            if (selectionInProgress)
            {
                selectionInProgress = false;
                boxImage.gameObject.SetActive(false);

                //Create the bounds:
                Vector3 center = Vector3.Lerp(startPos, mouseDownPosition, 0.5f);
                // Both corners have a z of zero, so the bounds are flat and only x and y decide
                // overlap with the flat projected part rectangles.
                Vector3 size = (startPos - mouseDownPosition);
                size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                Bounds selectionBounds = new Bounds(center, size);

                List<ISelectable> selectedParts = new List<ISelectable>();

                // Every part in the depot is tested, not only top-level ones.
                foreach (Part part in PartDepot.Instance.GetAllParts())
                {
                    if (SelectionIntersectsPart(part, selectionBounds))
                    {
                        selectedParts.Add(part);
                    }
                }

                // In animate mode only parts whose view allows selection while animating are kept;
                // other modes keep every hit.
                if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                {
                    List<ISelectable> animateSelectable = new List<ISelectable>();
                    foreach (ISelectable s in selectedParts)
                    {
                        if (s is Part && (s as Part).partView.CanBeSelectedWhileAnimating())
                        {
                            animateSelectable.Add(s);
                        }
                    }

                    selectedParts = animateSelectable;
                }

                // With either Shift key held the hits are added to the selection; otherwise the
                // possibly empty list is passed to SetSelection.
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    StudioSelectionManager.Instance.PartSelectionSet.AddToSelection(selectedParts);
                }
                else
                {
                    StudioSelectionManager.Instance.PartSelectionSet.SetSelection(selectedParts);
                }
                // Read back from the selection manager after the change, so the undo record stores
                // the resulting selection, including parts that were already selected in the Shift
                // case.
                commandState.endingSelectedParts = SelectionUtil.CurrentSelectionToParts();
                StudioUndo.Instance.RegisterCommandState(commandState);
                commandState = null;
            }
            else if (potentialSelectionInProgress)
            {
                // A release before the drag threshold was reached only disarms the press; no
                // selection change or undo record is made.
                potentialSelectionInProgress = false;
            }
        }
    }

    /// <summary>
    /// Returns true when any of the part's colliders, projected onto the screen, overlaps the
    /// selection rectangle; parts without colliders or not meant to be visible never match.
    /// </summary>
    bool SelectionIntersectsPart(Part part, Bounds selectionBounds)
    {
        if (part.partView.partColliders == null)
        {//particularly in animation mode where parts can be up for selection but do not have their mesh shown to open up their colliders
            return false;
        }

        if (!part.partView.ShouldBeVisible())//in configure the parent may be hidden, but the child can still be selected without the parent being selected, prevent this.
        {
            return false;
        }

        //if at least one collider is selectable the part can be selected
        foreach (var partCollider in part.partView.partColliders)
        {
            // The eight corners of the collider's world-space axis-aligned box are projected, and
            // the screen rectangle enclosing them stands in for the collider.
            var colliderBounds = partCollider.bounds;

            Vector3 cubeCorner0 = colliderBounds.center + new Vector3(-colliderBounds.extents.x, -colliderBounds.extents.y, -colliderBounds.extents.z);
            Vector3 cubeCorner1 = colliderBounds.center + new Vector3(-colliderBounds.extents.x, -colliderBounds.extents.y, colliderBounds.extents.z);
            Vector3 cubeCorner2 = colliderBounds.center + new Vector3(-colliderBounds.extents.x, colliderBounds.extents.y, -colliderBounds.extents.z);
            Vector3 cubeCorner3 = colliderBounds.center + new Vector3(-colliderBounds.extents.x, colliderBounds.extents.y, colliderBounds.extents.z);
            Vector3 cubeCorner4 = colliderBounds.center + new Vector3(colliderBounds.extents.x, -colliderBounds.extents.y, -colliderBounds.extents.z);
            Vector3 cubeCorner5 = colliderBounds.center + new Vector3(colliderBounds.extents.x, -colliderBounds.extents.y, colliderBounds.extents.z);
            Vector3 cubeCorner6 = colliderBounds.center + new Vector3(colliderBounds.extents.x, colliderBounds.extents.y, -colliderBounds.extents.z);
            Vector3 cubeCorner7 = colliderBounds.center + new Vector3(colliderBounds.extents.x, colliderBounds.extents.y, colliderBounds.extents.z);


            // Each corner is projected with the camera, then divided by the canvas scale factor to
            // match the canvas units of selectionBounds.
            cubeCorner0 = castingCamera.WorldToScreenPoint(cubeCorner0);
            cubeCorner0 /= canvas.scaleFactor;

            cubeCorner1 = castingCamera.WorldToScreenPoint(cubeCorner1);
            cubeCorner1 /= canvas.scaleFactor;

            cubeCorner2 = castingCamera.WorldToScreenPoint(cubeCorner2);
            cubeCorner2 /= canvas.scaleFactor;

            cubeCorner3 = castingCamera.WorldToScreenPoint(cubeCorner3);
            cubeCorner3 /= canvas.scaleFactor;

            cubeCorner4 = castingCamera.WorldToScreenPoint(cubeCorner4);
            cubeCorner4 /= canvas.scaleFactor;

            cubeCorner5 = castingCamera.WorldToScreenPoint(cubeCorner5);
            cubeCorner5 /= canvas.scaleFactor;

            cubeCorner6 = castingCamera.WorldToScreenPoint(cubeCorner6);
            cubeCorner6 /= canvas.scaleFactor;

            cubeCorner7 = castingCamera.WorldToScreenPoint(cubeCorner7);
            cubeCorner7 /= canvas.scaleFactor;

            // Taking min and max over all eight projected corners gives the smallest screen
            // rectangle that contains the whole box.
            float minX = Mathf.Min(cubeCorner0.x, cubeCorner1.x, cubeCorner2.x, cubeCorner3.x,
                                    cubeCorner4.x, cubeCorner5.x, cubeCorner6.x, cubeCorner7.x);
            float maxX = Mathf.Max(cubeCorner0.x, cubeCorner1.x, cubeCorner2.x, cubeCorner3.x,
                                    cubeCorner4.x, cubeCorner5.x, cubeCorner6.x, cubeCorner7.x);

            float minY = Mathf.Min(cubeCorner0.y, cubeCorner1.y, cubeCorner2.y, cubeCorner3.y,
                                    cubeCorner4.y, cubeCorner5.y, cubeCorner6.y, cubeCorner7.y);
            float maxY = Mathf.Max(cubeCorner0.y, cubeCorner1.y, cubeCorner2.y, cubeCorner3.y,
                                    cubeCorner4.y, cubeCorner5.y, cubeCorner6.y, cubeCorner7.y);

            Vector3 screenMin = new Vector2(minX, minY);
            Vector3 screenMax = new Vector2(maxX, maxY);

            // Center is the midpoint and size the full extent; e.g. x from 40 to 90 gives center
            // 65 and size 50.
            Bounds screenBounds = new Bounds((screenMin + screenMax) / 2.0f, screenMax - screenMin);

            // The first overlapping collider is enough, so the remaining colliders are not
            // checked.
            if (selectionBounds.Intersects(screenBounds))
            {
                return true;
            }
        }

        return false;

    }
}
