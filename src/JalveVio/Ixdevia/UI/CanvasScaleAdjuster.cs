/*
 * Sets the CanvasScaler's scale factor from the screen density times a master adjustment supplied
 * by CanvasScaleManager. Screens at 200 dpi or more get twice the master value, and others get the
 * master value itself. Screen.dpi is sampled at most once per second. A new factor is written, and
 * a DPI-changed event sent, only when it differs from the last one written. A master change
 * arrives through OnScaleAdjusted and forces a fresh dpi sample on the next frame; the component
 * also runs in edit mode.
 */
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.UI;

namespace JalveVio.Ixdevia.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(CanvasScaler))]
    public class CanvasScaleAdjuster : MonoBehaviour
    {
        /// <summary>
        /// Starts equal to the interval so the first Update samples the dpi at once.
        /// </summary>
        private float timeSinceLastDpiCheck = 1.0f;
        private float timeBetweenDpiCheck = 1.0f;
        public float screenDpi;
        public CanvasScaler canvasScaler;
        private float masterScaleAdjustment = 1.0f;
        /// <summary>
        /// Last factor written; starting at 0 makes the first Update write a factor for any nonzero
        /// master value.
        /// </summary>
        float lastExpressed = 0;

        public void OnEnable()
        {
            if (CanvasScaleManager.Instance == null)
            {
                return;
            }
            CanvasScaleManager.Instance.OnScaleAdjusted += OnMasterScaleAdjusted;
            // Without a manager the subscription is skipped and the master value stays at 1.
            masterScaleAdjustment = CanvasScaleManager.Instance.GetUIScaleAdjustmentFloat();
        }

        public void OnDisable()
        {
            if (CanvasScaleManager.Instance != null)
            {
                CanvasScaleManager.Instance.OnScaleAdjusted -= OnMasterScaleAdjusted;
            }
        }



        private void OnMasterScaleAdjusted(float scale)
        {
            masterScaleAdjustment = scale;
            timeSinceLastDpiCheck = timeBetweenDpiCheck;
        }

        // Update is called once per frame
        void Update()
        {
            timeSinceLastDpiCheck += Time.deltaTime;
            if (timeSinceLastDpiCheck >= timeBetweenDpiCheck)
            {
                screenDpi = Screen.dpi;
                timeSinceLastDpiCheck = 0;
            }

            if (canvasScaler == null)
            {
                canvasScaler = GetComponent<CanvasScaler>();
            }

            // Example: a master of 1.25 on a 220 dpi screen gives a factor of 2.5, and a later
            // reading of 96 dpi gives 1.25. Comparing against lastExpressed stops the event from
            // being resent every frame. A reading of 0, which Screen.dpi returns when density is
            // unknown, lands in the low-density branch.
            if (screenDpi >= 200 && !Mathf.Approximately(lastExpressed, 2 * masterScaleAdjustment))
            {
                canvasScaler.scaleFactor = 2 * masterScaleAdjustment;
                lastExpressed = canvasScaler.scaleFactor;

                if (EventsManager.Instance != null)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ScreenDPIChanged(canvasScaler.scaleFactor));
                }
            }
            else if (screenDpi < 200 && !Mathf.Approximately(lastExpressed, 1 * masterScaleAdjustment))
            {
                canvasScaler.scaleFactor = 1 * masterScaleAdjustment;
                lastExpressed = canvasScaler.scaleFactor;

                if (EventsManager.Instance != null)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ScreenDPIChanged(canvasScaler.scaleFactor));
                }
            }
        }
    }
}
