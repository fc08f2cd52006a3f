/*
 * Orbit camera for the build view: yaw m_x, pitch m_y and Distance describe a point on a sphere
 * around Target, and Zoom turns those three numbers into the transform every active LateUpdate.
 * Mouse drag changes the angles, the scroll wheel or arrow keys change the distance, and GoTo
 * eases all three plus yOffset with DOTween, during which drag and scroll input is ignored. Step
 * start events snap the pose back to the starting or step-defined pose and restore the background
 * colour, and an optional tutorial callback fires once on the first drag or zoom.
 */
using System;
using DG.Tweening;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using UnityEngine;
using JalveVio.Ixdevia.UI;

namespace Ixdevia.Builder
{
    public class CameraControl : MonoBehaviour
    {
        private static CameraControl _instance;
        /// <summary>
        /// Found with the first lookup and cached; OnDestroy clears it so the next lookup searches
        /// again.
        /// </summary>
        public static CameraControl Instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<CameraControl>();
                return _instance;
            }
        }

        public bool active = true;
        public Camera gridCamera;
        private Camera m_camera;
        public Transform Target;
        public Transform yOffsetTransform;
        public float yOffset = 0;
        public float Distance = 5.0f;

        public float rotXSpeed = 5.0f;
        public float rotYSpeed = 5.0f;
        public float panXSpeed = 1.0f;
        public float panYSpeed = 1.0f;
        public float m_x = 0f;
        public float m_y = 0f;

        public float YMinLimit = -360f;
        public float YMaxLimit = 360f;
        public float DistanceMin = .5f;
        public float DistanceMax = 5000f;
        public float arrowZoomSpeed = 0.2f;

        private Plane m_dragPlane;
        private Vector3 m_lastMousePosition;
        private bool dragStartedInInvalidLocation = false;

        bool locked = false;
        bool offCenter = false;

        Tweener axisRotationTweenerX;
        Tweener axisRotationTweenerY;
        
        public GameObject groundPlane;

        /// <summary>
        /// Set by MonitorDragForTutorial and cleared after it fires once or on abort;
        /// tutorialIsDrag picks whether orbiting or zooming triggers it.
        /// </summary>
        System.Action onTutorialSuccess;
        bool tutorialIsDrag;

        public void MonitorDragForTutorial(bool drag,System.Action onSuccess)
        {
            this.onTutorialSuccess = onSuccess;
            this.tutorialIsDrag = drag;
        }
        public void AbortMonitorDragForTutorial()
        {
            this.onTutorialSuccess = null;
        }


        void Awake()
        {
            m_camera = GetComponent<Camera>();
            Event_StepStarted.onEvent_StepStarted += OnStepStarted;
            Event_EndChapter.onEventFired += OnChapterEnd;
            // Captured from the inspector values before Start overwrites m_x and m_y from the
            // transform, so OnStepStarted returns to this serialized pose.
            startingPosition = new Vector3(m_x, m_y, Distance);
        }
        void OnDestroy()
        {
            Event_StepStarted.onEvent_StepStarted -= OnStepStarted;

            Event_EndChapter.onEventFired -= OnChapterEnd;
            _instance = null;
        }

        private void OnStepStarted(Event_StepStartedArguments args)
        {
            // Running tweens are stopped first; otherwise their setters would keep writing over
            // the pose assigned below.
            if (setPositionTweener != null)
            {
                setPositionTweener.Kill();
                setPositionTweener = null;
            }

            if (setYPositionTweener != null)
            {
                setYPositionTweener.Kill();
                setYPositionTweener = null;
            }

            if(gridCamera.backgroundColor != normalColor)
            {
                SetColor(normalColor, 0.5f);
            }
                
            

            Vector3 anglesSet = startingPosition;

            // yOffset changes only with a step override; otherwise it keeps whatever the last GoTo
            // or override left.
            if (args.step.hasCameraStartOverride)
            {
                anglesSet = args.step.cameraStartOverride;
                yOffset = args.step.cameraYStartOverride;
            }
         
            m_x = anglesSet.x;
            m_y = anglesSet.y;
            Distance = anglesSet.z;
        }

        public void GoTo(Vector3 target, float y, float durration)
        {
            if (setPositionTweener != null)
            {
                setPositionTweener.Kill();
                setPositionTweener = null;
            }

            if (setYPositionTweener != null)
            {
                setYPositionTweener.Kill();
                setYPositionTweener = null;
            }

            // Both tweens share ease and duration so angles, distance and height arrive together;
            // each clears its own field on completion, which lets orbit and scroll input back in.
            if (durration > 0)
            {
                setPositionTweener = DOTween.To(() => { return new Vector3(m_x, m_y, Distance); }, x => { m_x = x.x; m_y = x.y; Distance = x.z; }, target, durration).SetEase(Ease.InOutCubic).OnComplete(() => { setPositionTweener = null; });
                setYPositionTweener = DOTween.To(() => { return yOffset; }, x => { yOffset = x; }, y, durration).SetEase(Ease.InOutCubic).OnComplete(() => { setYPositionTweener = null; });

            }
            else
            {
                m_x = target.x;
                m_y = target.y;
                Distance = target.z;
                yOffset = y;
            }
        }

        void Start() { SyncAngles(); }

        public void SyncAngles()
        {
            Vector3 angles = transform.eulerAngles;
            m_x = angles.y;
            m_y = angles.x;
        }

        private void Update()
        {
            // The ground plane is shown only while the camera is above it.
            groundPlane.gameObject.SetActive(transform.position.y > groundPlane.transform.transform.position.y);
        }

        void LateUpdate()
        {
            if (locked)
                return;

            // A press that began over blocked UI suppresses input until the button is released;
            // while flagged, the frame only goes on if a GoTo tween is running, so the tweened
            // pose still gets applied.
            if (dragStartedInInvalidLocation)
            {
                if (Input.GetMouseButtonUp(0))
                    dragStartedInInvalidLocation = false;
                if (setPositionTweener == null)
                    return;
            }

            // Flags a press that starts while the broker forbids scrolling or dragging.
            if (!UIInteractionPermissionBroker.Instance.OKToScroll() || !UIInteractionPermissionBroker.Instance.OKToStartDrag())
            {
                if (Input.GetMouseButtonDown(0))
                    dragStartedInInvalidLocation = true;
            }

            if (active)
            {
                if (ShouldOrbit() && setPositionTweener == null)
                {
                    float x = Input.GetAxis("Mouse X");
                    float y = Input.GetAxis("Mouse Y");

                    // Fires as soon as an orbit frame runs, whether or not the mouse actually
                    // moved.
                    if (onTutorialSuccess != null && tutorialIsDrag)
                    {
                        onTutorialSuccess();
                        onTutorialSuccess = null;
                    }


                    x *= rotXSpeed;
                    y *= rotYSpeed;
                    
                    m_x += x;
                    m_y -= y;

                    // Only pitch is limited; yaw is left to grow without bound.
                    m_y = ClampAngle(m_y, YMinLimit, YMaxLimit);
                }

                Zoom();
            }
            

        }

        public bool ShouldOrbit()
        {
            return (UIInteractionPermissionBroker.Instance.OKToStartDrag() && Input.GetMouseButton(0)) && !dragStartedInInvalidLocation;
        }

        /// <summary>
        /// Runs on each active frame even without input: it applies the current rotation and
        /// distance to the transform, which is how values tweened by GoTo become visible.
        /// </summary>
        public void Zoom()
        {

            Quaternion rotation = Quaternion.Euler(m_y, m_x, 0);
            transform.rotation = rotation;
            float axis = 0;

            if (UIInteractionPermissionBroker.Instance.OKToScroll() && setPositionTweener == null)
            {
                axis = Input.GetAxis("Mouse ScrollWheel");
                // Arrow keys are consulted only when the wheel is idle; Down wins if both are
                // held.
                if (Mathf.Approximately(axis, 0))
                {
                    if (Input.GetKey(KeyCode.UpArrow))
                        axis = arrowZoomSpeed;
                    if (Input.GetKey(KeyCode.DownArrow))
                        axis = arrowZoomSpeed * -1;
                }

                if (m_camera.orthographic)
                {
                    // Orthographic size scales by the same factor, e.g. size 4 with axis 0.2 gives
                    // 3.2, with a floor of 0.01.
                    m_camera.orthographicSize -= axis * m_camera.orthographicSize;
                    if (m_camera.orthographicSize < 0.01f)
                    {
                        m_camera.orthographicSize = 0.01f;
                    }
                }
            }


            if (onTutorialSuccess != null && !tutorialIsDrag && !Mathf.Approximately(axis, 0))
            {
                onTutorialSuccess();
                onTutorialSuccess = null;
            }


            // Steps are proportional above a distance of 1: Distance 10 with axis 0.2 gives 10 -
            // 0.2 * 10 = 8, while Distance 0.5 gives 0.5 - 0.2 = 0.3, clamped up to DistanceMin
            // 0.5.
            Distance = Mathf.Clamp(Distance - axis * Mathf.Max(1, Distance), DistanceMin, DistanceMax);
            Vector3 negDistance = new Vector3(0, 0, -Distance);
            // The camera sits Distance units behind Target along the rotated forward axis.
            Vector3 position = rotation * negDistance + Target.position;

            transform.localPosition = position;
            yOffsetTransform.position = new Vector3(0, yOffset, 0);
        }

        /// <summary>
        /// Wraps the angle once by 360 and then clamps: 370 with limits -360..360 gives 10, but 800
        /// becomes 440 and is clamped to 360.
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

        Tweener colorTweener;

        /// <summary>
        /// A new colour replaces any running colour tween; a duration of 0 or less sets it at once.
        /// </summary>
        public void SetColor(Color color, float duration)
        {
            if (colorTweener != null)
            {
                colorTweener.Kill();
                colorTweener = null;
            }
            if (duration <= 0)
            {
                gridCamera.backgroundColor = color;
            }
            else
            {
                colorTweener = gridCamera.DOColor(color, duration).SetEase(Ease.OutCubic);
            }
        }
      
        private void OnChapterEnd(Event_EndChapterArguments obj)
        {
            gridCamera.backgroundColor = normalColor;
        }

        public Vector3 startingPosition;
        Tweener setPositionTweener = null;
        Tweener setYPositionTweener = null;

        public Color normalColor = Color.white;
        public Color completeColor = Color.white;
    }
}
