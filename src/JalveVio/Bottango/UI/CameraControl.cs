/*
 * Drives an orbit, pan and zoom editor camera around a Target transform, and keeps a
 * scene-orientation gizmo in place. LateUpdate reads mouse and keyboard input each frame and
 * adjusts yaw (m_x), pitch (m_y), Distance or the Target position. Zoom then rebuilds the camera
 * rotation and position from those values, so it must run after them. HandleEvent reacts to
 * application events: it resets the view, locks input, slides or resizes the gizmo, and shows or
 * hides the simulation camera. Focus requests come from the F key or from SetZoom, and they tween
 * the Target toward the selected parts.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using DG.Tweening;
using RTG;
using UnityEngine;
using JalveVio.Ixdevia.UI;

namespace JalveVio.Bottango.UI
{
    public class CameraControl : MonoBehaviour, IEventResponder
    {
        public float Distance = 5f;
        public float rotXSpeed = 5.0f;
        public float rotYSpeed = 5.0f;
        public float panXSpeed = 1.0f;
        public float panYSpeed = 1.0f;
        public float YMinLimit = -360f;
        public float YMaxLimit = 360f;
        public float DistanceMin = .5f;
        public float DistanceMax = 5000;
        public float DistanceZoom = 3f;
        public float sceneGizmoSize = 125;

        public Vector2 sceneGizmoOffset = new(0, -45);
        public Vector2 sceneGizmoOffsetForward = new(-325, -45);
        public Vector2 sceneGizmoOffsetOffscreen = new(125, -45);


        /// <summary>
        /// Cached singleton. The first access searches the scene with FindObjectOfType, and later
        /// accesses reuse the result.
        /// </summary>
        private static CameraControl _instance;

        public static CameraControl Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<CameraControl>();
                }
                return _instance;
            }
        }

        public bool active = false;
        private Camera m_camera;
        public Transform Target;
        public Camera simCamera;

        public float offCenterOffset = 1f;
        /// <summary>
        /// Yaw in degrees. It is applied as the y Euler angle in Zoom.
        /// </summary>
        public float m_x = 0.0f;
        /// <summary>
        /// Pitch in degrees. It is applied as the x Euler angle in Zoom and clamped to
        /// YMinLimit..YMaxLimit while orbiting.
        /// </summary>
        public float m_y = 0.0f;

        public JalveVio.Ixdevia.UI.CanvasScaleAdjuster canvasScaleAdjuster;

        Plane m_dragPlane;
        Vector3 m_lastMousePosition;
        bool dragStarted = false;

        Tween focusTween = null;

        /// <summary>
        /// Set when a mouse press happens while the permission broker forbids scrolling or
        /// dragging. Until a left or right button is released, LateUpdate does nothing, so that
        /// gesture never orbits, pans or zooms.
        /// </summary>
        bool dragStartedInInvalidLocation = false;
        bool forceZoom = false;

        bool locked = false;
        bool offCenter = false;

        bool supressKeyboard = false;

        bool sceneGizmoIsOffset = false;

        Tweener sceneGizmoTweener;

        Tweener axisRotationTweenerX;
        Tweener axisRotationTweenerY;

        private RTG.SceneGizmo _sceneGizmo;
        bool clickActionRegistered = false;

        private RTG.SceneGizmo SceneGizmo
        {
            get
            {
                // If right component isn't set yet, do it now
                if (_sceneGizmo == null)
                {
                    // Looked up from the gizmo engine by this component's own camera and cached
                    // after the first lookup.
                    _sceneGizmo = RTG.MonoSingleton<RTG.RTGizmosEngine>.Get.GetSceneGizmoByCamera(GetCamera()) as RTG.SceneGizmo;
                }

                return _sceneGizmo;
            }
        }

        // Use this for initialization
        void Awake()
        {
            m_camera = GetComponent<Camera>();

            EventsManager.Instance.RegisterResponder(this);

            // The simulation camera stays hidden until a simulation-complete or divergence-view
            // event shows it.
            simCamera.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                // Passing false unregisters this responder. The null check covers the events
                // manager being destroyed first.
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        // Use this for initialization
        void Start()
        {
            SyncAngles();
        }

        public void SyncAngles()
        {
            var angles = transform.eulerAngles;
            m_x = angles.y;
            m_y = angles.x;
        }

        public void SetLock(bool locked)
        {
            this.locked = locked;
        }

        void LateUpdate()
        {
            if (locked)
            {
                // A modal stack or SetLock(true) freezes all camera input, including zoom and the
                // rotation reapplied in Zoom.
                return;
            }

            bool anyTextFieldSelected = InputFieldSelectionHelper.AnyInputFieldSelected();

            if (dragStartedInInvalidLocation)
            {
                if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
                {
                    dragStartedInInvalidLocation = false;
                }

                return;
            }

            if (!UIInteractionPermissionBroker.Instance.OKToScroll() ||
                !UIInteractionPermissionBroker.Instance.OKToStartDrag())
            {
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    dragStartedInInvalidLocation = true;
                }
            }

            // A SetZoom request forces a focus even without the F key. forceZoom is cleared only
            // when something is selected, so a request with an empty selection waits until a
            // selection exists.
            if ((!anyTextFieldSelected && !supressKeyboard && Input.GetKeyDown(KeyCode.F)) || forceZoom)
            {
                if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 0)
                {
                    var center = GetCommonCenter();

                    if (offCenter)
                    {
                        // Raises the focus point by offCenterOffset, which with the default of 1
                        // lifts it one unit.
                        center.y += offCenterOffset;
                    }

                    focusTween = Target.transform.DOMove(center, 0.35f).SetEase(Ease.OutQuad);

                    //adjust the distance if smaller than optimal
                    if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection[0] is Part)
                    {
                        var single = (Part)StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection[0];

                        // Only pulls the camera closer. For example, a zoom scale of 2 times
                        // DistanceZoom 3 gives 6, so a Distance of 10 tweens down to 6, while a
                        // Distance of 4 is left alone.
                        if (single.partView.GetZoomScale() * DistanceZoom < Distance)
                        {
                            DOTween.To(() => Distance, x => Distance = x, single.partView.GetZoomScale() * DistanceZoom, 0.35f).SetEase(Ease.OutQuad);
                        }
                    }

                    forceZoom = false;
                }
            }

            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
            {
                dragStarted = false;
            }

            if (active)
            {
                // Panning is checked inside the orbit branch, so Ctrl or Command alone does
                // nothing. It needs an orbit button, and the middle button both orbits and pans,
                // which means it always pans.
                if (ShouldOrbit())
                {
                    float x = Input.GetAxis("Mouse X");
                    float y = Input.GetAxis("Mouse Y");

                    if (ShouldPan())
                    {
                        if (!dragStarted)
                        {
                            // On the first pan frame, records the current mouse position so the
                            // first delta is zero rather than a jump.
                            m_lastMousePosition = Input.mousePosition;
                            dragStarted = true;
                        }

                        Pan();
                    }
                    else
                    {
                        x *= rotXSpeed;
                        y *= rotYSpeed;
                        m_x += x;
                        // Mouse Y is subtracted, so moving the mouse up lowers the pitch. For
                        // example, an axis value of 0.2 times rotYSpeed 5 reduces m_y by 1 degree.
                        m_y -= y;
                        m_y = ClampAngle(m_y, YMinLimit, YMaxLimit);

                        dragStarted = false;
                    }
                }

                // Runs every active frame, even with no scroll, because it is where the new yaw
                // and pitch and the Target position are actually applied to the camera.
                Zoom();
            }
        }

        public bool ShouldOrbit()
        {
            // && binds tighter than ||, so this means Alt with the left button, or the right
            // button, or the middle button.
            if (((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) && Input.GetMouseButton(0) ||
                Input.GetMouseButton(1) ||
                Input.GetMouseButton(2)))
            {
                return true;
            }
            return false;
        }

        public bool ShouldPan()
        {
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) ||
                Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetMouseButton(2))
            {
                return true;
            }
            return false;
        }

        public void Zoom()
        {
            Quaternion rotation = Quaternion.Euler(m_y, m_x, 0);
            transform.rotation = rotation;

            float ScrollWheelValue = 0;

            // The scroll wheel counts only when the broker allows scrolling and the mode is
            // neither Hardware nor Media. Otherwise ScrollWheelValue stays 0.
            if (UIInteractionPermissionBroker.Instance.OKToScroll() &&
                EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Hardware &&
                EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Media)
            {
                ScrollWheelValue = Input.GetAxis("Mouse ScrollWheel");

                if (m_camera.orthographic)
                {
                    // The orthographic size shrinks in proportion to its own value: a scroll of
                    // 0.1 removes 10%. The size is floored at 0.01.
                    m_camera.orthographicSize -= ScrollWheelValue * m_camera.orthographicSize;

                    if (m_camera.orthographicSize < 0.01f)
                    {
                        m_camera.orthographicSize = 0.01f;
                    }
                }
            }

            // The step scales with the distance but is at least 1 unit. For example, at Distance
            // 10 a scroll of 0.1 gives 9. At 0.5, Max gives 1, so the result is 0.4, which is
            // clamped back to 0.5. The clamp also bounds values set by the focus tween.
            Distance = Mathf.Clamp(Distance - ScrollWheelValue * Mathf.Max(1, Distance), DistanceMin, DistanceMax);

            Vector3 negDistance = new Vector3(0.0f, 0.0f, -Distance);

            // Places the camera Distance units behind the Target along its viewing direction.
            Vector3 position = rotation * negDistance + Target.position;

            transform.position = position;
        }

        /// <summary>
        /// Wraps at most one turn, then clamps. For example, 370 becomes 10, and -370 becomes -10,
        /// before clamping to min..max.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360F)
            {
                angle += 360F;
            }
            if (angle > 360F)
            {
                angle -= 360F;
            }
            return Mathf.Clamp(angle, min, max);
        }

        void Pan()
        {
            // A plane through the Target facing the camera, so the drag moves within the view
            // plane at the Target's depth.
            m_dragPlane = new Plane(
                 m_camera.transform.forward,
                 Target.position);

            if (GetPointOnDragPlane(Input.mousePosition, out Vector3 currentPoint) &&
                GetPointOnDragPlane(m_lastMousePosition, out Vector3 previousPoint))
            {
                var delta = currentPoint - previousPoint;
                m_lastMousePosition = Input.mousePosition;
                // Moves the camera and the Target by the same opposite delta, which keeps the
                // grabbed point under the cursor. Zoom repositions the camera from Target each
                // frame, so the Target move is what lasts.
                m_camera.transform.position -= delta;
                Target.position -= delta;
            }
        }

        private bool GetPointOnDragPlane(Vector3 mouse, out Vector3 point)
        {
            Ray ray = m_camera.ScreenPointToRay(mouse);
            // Raycast fails when the ray is parallel to the plane or points away from it. Pan then
            // skips the frame.
            if (m_dragPlane.Raycast(ray, out float distance))
            {
                point = ray.GetPoint(distance);
                return true;
            }
            point = Vector3.zero;
            return false;
        }

        /// <summary>
        /// A single Part yields its view position. Several selections yield the summed positions of
        /// the parts from SelectablesToParts, divided by the selection count. A single non-Part
        /// selection yields the origin.
        /// </summary>
        private Vector3 GetCommonCenter()
        {
            if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count == 1 &&
                StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection[0] is Part singlePart)
            {
                return singlePart.partView.transform.position;
            }
            else if (StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count > 1)
            {
                Vector3 common = Vector3.zero;

                foreach (var item in SelectionUtil.SelectablesToParts(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection))
                {
                    common += item.partView.transform.position;
                }

                common /= StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count;

                return common;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public void SetZoom()
        {
            // Consumed by the next unlocked LateUpdate, which focuses on the selection as if F
            // were pressed.
            forceZoom = true;
        }

        public Camera GetCamera()
        {
            return m_camera;
        }

        public Transform GetTarget()
        {
            return Target;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_ClearForFileOpening)
            {
                Target.position = Vector3.zero;
                m_x = 0;
                // Resets the view for a newly opened file: Target at the origin, yaw 0, pitch 25
                // degrees.
                m_y = 25;
            }
            else if (baseEvent is UIEvent_FileBrowswerOpened)
            {
                // While the file browser is open, the F key no longer triggers a focus.
                supressKeyboard = true;
            }
            else if (baseEvent is UIEvent_FileBrowswerClosed)
            {
                supressKeyboard = false;
            }
            else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
            {
                // The gizmo size and offset are in screen pixels, so they are multiplied by the
                // canvas scale factor to match the UI.
                SceneGizmo.SharedLookAndFeel.ScreenSize = sceneGizmoSize * canvasScaleAdjuster.canvasScaler.scaleFactor;
                SceneGizmo.SharedLookAndFeel.ScreenOffset = sceneGizmoOffset * canvasScaleAdjuster.canvasScaler.scaleFactor;

                // The flag keeps repeated project loads from adding the click handler more than
                // once.
                if (!clickActionRegistered)
                {
                    SceneGizmo.onAxisCapClicked += OnAxisCapClicked;
                    clickActionRegistered = true;
                }
            }
            else if (baseEvent is UIEvent_ShowTabInspector ||
                     baseEvent is UIEvent_SetModeAnimate ||
                     baseEvent is UIEvent_SetModeModelSolo)
            {
                // Kills any running slide first so two tweens don't fight over the offset. The
                // gizmo then slides to the forward offset over 0.5 seconds.
                sceneGizmoTweener?.Kill();
                sceneGizmoTweener = DOTween.To(() => SceneGizmo.SharedLookAndFeel.ScreenOffset,
                   vector => SceneGizmo.SharedLookAndFeel.ScreenOffset = vector,
                   sceneGizmoOffsetForward * canvasScaleAdjuster.canvasScaler.scaleFactor, 0.5f).SetEase(Ease.OutQuad);

                sceneGizmoIsOffset = true;
            }
            else if (baseEvent is UIEvent_EndTabInspector ||
                     baseEvent is UIEvent_SetModeConfigure)
            {
                // In ModelSolo mode, or when exactly one item is selected, the gizmo keeps its
                // forward offset.
                if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.ModelSolo ||
                    StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != null)
                {
                    return;
                }

                sceneGizmoTweener?.Kill();
                sceneGizmoTweener = DOTween.To(() => SceneGizmo.SharedLookAndFeel.ScreenOffset,
                                   vector => SceneGizmo.SharedLookAndFeel.ScreenOffset = vector,
                   sceneGizmoOffset * canvasScaleAdjuster.canvasScaler.scaleFactor, 0.5f).SetEase(Ease.OutQuad);

                sceneGizmoIsOffset = false;
            }
            else if (baseEvent is UIEvent_ScreenDPIChanged)
            {
                // On a DPI change, the gizmo is rescaled instantly. sceneGizmoIsOffset picks which
                // offset is current, since the killed tween won't finish.
                sceneGizmoTweener?.Kill();

                if (SceneGizmo == null)
                {
                    return;
                }

                SceneGizmo.SharedLookAndFeel.ScreenSize = sceneGizmoSize * canvasScaleAdjuster.canvasScaler.scaleFactor;
                SceneGizmo.SharedLookAndFeel.ScreenOffset = (sceneGizmoIsOffset ? sceneGizmoOffsetForward : sceneGizmoOffset) * canvasScaleAdjuster.canvasScaler.scaleFactor;
            }
            else if (baseEvent is UIEvent_SimulationComplete)
            {
                simCamera.gameObject.SetActive(true);
            }
            else if (baseEvent is UIEvent_SimulationCleared)
            {
                simCamera.gameObject.SetActive(false);
                // Clearing the simulation also re-enables the main camera.
                m_camera.enabled = true;
            }
            //simulation camera
            else if (baseEvent is UIEvent_SimulationViewChanged_Divergence)
            {
                simCamera.gameObject.SetActive(true);
            }
            else if (baseEvent is UIEvent_SimulationViewChanged_SimOnly)
            {
                simCamera.gameObject.SetActive(false);
            }
            //input locked
            else if (baseEvent is UIEvent_ModalStackStarted)
            {
                // The same flag as SetLock, so closing a modal stack unlocks input even if
                // SetLock(true) was called.
                locked = true;
            }
            else if (baseEvent is UIEvent_ModalStackEnded)
            {
                locked = false;
            }
            else if (baseEvent is UIEvent_TakeoverVideoShowBegan)
            {
                // Hides the gizmo's own camera while a takeover video is showing.
                SceneGizmo.SceneGizmoCamera.gameObject.SetActive(false);
            }
            else if (baseEvent is UIEvent_TakeoverVideoShowEnded)
            {
                SceneGizmo.SceneGizmoCamera.gameObject.SetActive(true);
            }
        }

        public void SetOffCenter(bool offCenter)
        {
            this.offCenter = offCenter;
        }

        public void OnAxisCapClicked(Quaternion rotation)
        {
            // Kills earlier axis tweens so a second click takes over. Pitch and yaw then tween
            // over 1 second to the clicked rotation's Euler x and y. Zoom applies them each frame,
            // and Distance and Target are left unchanged.
            axisRotationTweenerX?.Kill();
            axisRotationTweenerY?.Kill();

            var euler = rotation.eulerAngles;

            axisRotationTweenerX = DOTween.To(() => m_y, f => m_y = f, euler.x, 1).SetEase(Ease.InOutQuad);
            axisRotationTweenerY = DOTween.To(() => m_x, f => m_x = f, euler.y, 1).SetEase(Ease.InOutQuad);
        }
    }
}
