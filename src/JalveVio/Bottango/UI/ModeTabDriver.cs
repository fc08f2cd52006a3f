/*
 * Extends a mode tab with red, yellow, green and purple status badges that summarize the state of
 * connected hardware. On Start it registers as an event responder, computes the counts once and
 * gives each indicator its fixed color. After that, only the controller, effector, part,
 * synchronization and media-on-hardware events listed in HandleEvent trigger a recount.
 * UpdateIndicators sorts every serial controller by its status color, and every effector part plus
 * each media effector set to play on hardware by its effector status color. It then shows either
 * one badge without a number or several badges with counts, pings each badge whose count changed,
 * and rewrites the tooltip text as a per-category breakdown.
 */
using DG.Tweening;
using ModeTabs = JalveVio.Bottango.UI.ModeTabs;
using CalveVan;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class ModeTabDriver : ModeTab, IEventResponder
    {
        /// <summary>
        /// Each color has three pieces: a parent object that shows or hides the whole badge, a
        /// StatusIndicator that holds the color and plays the ping, and a count text. The count
        /// text is shown only when two or more badges are visible.
        /// </summary>
        [SerializeField]
        private GameObject greenStatusIndicatorParent;
        [SerializeField] StatusIndicator greenStatusIndicator;
        [SerializeField] TextMeshProUGUI greenCountText;


        [SerializeField]
        private GameObject purpleStatusIndicatorParent;
        [SerializeField] StatusIndicator purpleStatusIndicator;
        [SerializeField] TextMeshProUGUI purpleCountText;


        [SerializeField]
        private GameObject yellowStatusIndicatorParent;
        [SerializeField] StatusIndicator yellowStatusIndicator;
        [SerializeField] TextMeshProUGUI yellowCountText;


        [SerializeField]
        private GameObject redStatusIndicatorParent;
        [SerializeField] StatusIndicator redStatusIndicator;
        [SerializeField] TextMeshProUGUI redCountText;

        [SerializeField]
        private TooltipSerializedData tooltipData;

        /// <summary>
        /// Totals from the previous UpdateIndicators call, compared with the new totals to decide
        /// which badges ping. The purple one tracks controllers only.
        /// </summary>
        private int previousRedCount = 0;
        private int previousYellowCount = 0;
        private int previousGreenCount = 0;
        private int previousPurpleCount = 0;

        /// <summary>
        /// Set at the end of Start, so the first UpdateIndicators call, which runs before it, never
        /// pings even though every count moves away from its initial zero.
        /// </summary>
        private bool initialized = false;

        private void Start()
        {
            // Registering before the first update means events sent from this point on refresh the
            // badges. OnDestroy undoes it by passing false.
            EventsManager.Instance.RegisterResponder(this, true);

            UpdateIndicators();
            // Each indicator gets its fixed color once here. Later updates only toggle the
            // parents, set the count texts and ping.
            greenStatusIndicator.UpdateStatus(StatusIndicatiorColor.Green, false);
            yellowStatusIndicator.UpdateStatus(StatusIndicatiorColor.Yellow, false);
            redStatusIndicator.UpdateStatus(StatusIndicatiorColor.Red, false);
            purpleStatusIndicator.UpdateStatus(StatusIndicatiorColor.Purple, false);

            initialized = true;
        }

        private void OnDestroy()
        {
            // Unregistering is skipped when no manager instance exists at destroy time.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            // Only these event types cause a recount; every other event is ignored. A new event
            // that changes controller or effector status has to be added to this list before the
            // badges will follow it.
            if (baseEvent is UIEvent_ControllerCreated
                ||baseEvent is UIEvent_ControllerDestroyed
                || baseEvent is UIEvent_ControllerStatusChanged
                || baseEvent is UIEvent_EffectorLiveChanged
                || baseEvent is UIEvent_PartCreated
                || baseEvent is UIEvent_PartsDestroyed
                || baseEvent is UIEVent_MotorSynchronizationChanged
                || baseEvent is UIEvent_MediaPlayOnHardwareChanged)
            {
                UpdateIndicators();
            }
        }

        private void UpdateIndicators()
        {
            // Each controller's metadata status is mapped to one of the four colors. A color
            // outside those four adds to no count.
            List<SerialController> allControllers = SerialCommsManager.Instance.GetAllControllers();

            int controllerErrorCount = 0;
            int controllerLiveCount = 0;
            int controllerSynchronizeCount = 0;
            int controllerNeedsConnectCount = 0;

            int effectorErrorCount = 0;
            int effectorSynchronizeCount = 0;
            int effectorLiveCount = 0;

            foreach (SerialController controller in allControllers)
            {
                SerialControllerStatus status = SerialCommsManager.Instance.GetMetaDataForController(controller).Status;
                StatusIndicatiorColor color = ContollerStatusIndicatorColor.GetColorForStatus(status);

                if (color == StatusIndicatiorColor.Red)
                {
                    controllerErrorCount++;
                }
                else if (color == StatusIndicatiorColor.Yellow)
                {
                    controllerNeedsConnectCount++;
                }
                else if (color == StatusIndicatiorColor.Green)
                {
                    controllerLiveCount++;
                }
                else if (color == StatusIndicatiorColor.Purple)
                {
                    controllerSynchronizeCount++;
                }
            }

            // The effector list is every EffectorPart plus each media effector whose
            // playOnHardware is set. Media effectors not played on hardware never affect the
            // badges or the tooltip.
            List<IHardwareEffector> allEffectors = new List<IHardwareEffector>();

            allEffectors.AddRange(PartDepot.Instance.GetParts<EffectorPart>());

            foreach (BotMediaEffector mediaEffector in MediaManager.Instance.GetAllMediaEffectors())
            {
                if (!mediaEffector.playOnHardware)
                    continue;

                allEffectors.Add(mediaEffector);
            }

            // Unlike controllers, an effector whose color is neither red nor yellow always counts
            // as live. Every effector therefore lands in exactly one count.
            foreach (IHardwareEffector effector in allEffectors)
            {
                EffectorStatus status = effector.GetEffectorStatus();
                StatusIndicatiorColor color = EffectorStatusColors.GetColorForStatus(status);

                if (color == StatusIndicatiorColor.Red)
                {
                    effectorErrorCount++;
                }
                else if (color == StatusIndicatiorColor.Yellow)
                {
                    effectorSynchronizeCount++;
                }
                else
                {
                    effectorLiveCount++;
                }
            }

            // Red, yellow and green each add controller and effector counts together. Purple comes
            // only from controllers, because effectors have no purple bucket.
            int statusRedCount = controllerErrorCount + effectorErrorCount;
            int statusYellowCount = controllerNeedsConnectCount + effectorSynchronizeCount;
            int statusGreenCount = controllerLiveCount + effectorLiveCount;

            // When exactly one of the four totals is above zero, only that badge is shown and its
            // number is hidden. For example, red 2 with every other total 0 shows a lone red badge
            // with no count.
            if (statusRedCount > 0 && statusYellowCount == 0 && statusGreenCount == 0 && controllerSynchronizeCount == 0)
            {
                redStatusIndicatorParent.SetActive(true);
                greenStatusIndicatorParent.SetActive(false);
                yellowStatusIndicatorParent.SetActive(false);
                purpleStatusIndicatorParent.SetActive(false);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
                purpleCountText.gameObject.SetActive(false);
            }
            else if (statusYellowCount > 0 && statusRedCount == 0 && statusGreenCount == 0 && controllerSynchronizeCount == 0)
            {
                redStatusIndicatorParent.SetActive(false);
                greenStatusIndicatorParent.SetActive(false);
                yellowStatusIndicatorParent.SetActive(true);
                purpleStatusIndicatorParent.SetActive(false);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
                purpleCountText.gameObject.SetActive(false);
            }
            else if (statusGreenCount > 0 && statusRedCount == 0 && statusYellowCount == 0 && controllerSynchronizeCount == 0)
            {
                redStatusIndicatorParent.SetActive(false);
                greenStatusIndicatorParent.SetActive(true);
                yellowStatusIndicatorParent.SetActive(false);
                purpleStatusIndicatorParent.SetActive(false);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
                purpleCountText.gameObject.SetActive(false);
            }
            else if (controllerSynchronizeCount > 0 && statusRedCount == 0 && statusYellowCount == 0 && statusGreenCount == 0)
            {
                redStatusIndicatorParent.SetActive(false);
                greenStatusIndicatorParent.SetActive(false);
                yellowStatusIndicatorParent.SetActive(false);
                purpleStatusIndicatorParent.SetActive(true);

                redCountText.gameObject.SetActive(false);
                yellowCountText.gameObject.SetActive(false);
                greenCountText.gameObject.SetActive(false);
                purpleCountText.gameObject.SetActive(false);
            }
            else
            {
                // This branch covers mixed totals and also all totals at zero. Each badge and its
                // count are shown only when its total is above zero. For example, red 1 and green
                // 3 show red "1" and green "3", and all zeros hide every badge.
                redStatusIndicatorParent.SetActive(statusRedCount > 0);
                redCountText.gameObject.SetActive(statusRedCount > 0);
                redCountText.text = statusRedCount.ToString();

                yellowStatusIndicatorParent.SetActive(statusYellowCount > 0);
                yellowCountText.gameObject.SetActive(statusYellowCount > 0);
                yellowCountText.text = statusYellowCount.ToString();

                greenStatusIndicatorParent.SetActive(statusGreenCount > 0);
                greenCountText.gameObject.SetActive(statusGreenCount > 0);
                greenCountText.text = statusGreenCount.ToString();

                purpleStatusIndicatorParent.SetActive(controllerSynchronizeCount > 0);
                purpleCountText.gameObject.SetActive(controllerSynchronizeCount > 0);
                purpleCountText.text = controllerSynchronizeCount.ToString();
            }

            // A ping fires on any change, up or down, including a badge whose total drops to zero
            // and is hidden. It fires only after Start has finished.
            if (initialized)
            {
                if (previousRedCount != statusRedCount)
                {
                    redStatusIndicator.ShowPing(StatusIndicatiorColor.Red);
                }

                if (previousYellowCount != statusYellowCount)
                {
                    yellowStatusIndicator.ShowPing(StatusIndicatiorColor.Yellow);
                }

                if (previousGreenCount != statusGreenCount)
                {
                    greenStatusIndicator.ShowPing(StatusIndicatiorColor.Green);
                }

                if (previousPurpleCount != controllerSynchronizeCount)
                {
                    purpleStatusIndicator.ShowPing(StatusIndicatiorColor.Purple);
                }
            }

            // The totals are stored on every call, including the first one in Start, so the first
            // event after startup compares against the startup counts.
            previousRedCount = statusRedCount;
            previousYellowCount = statusYellowCount;
            previousGreenCount = statusGreenCount;
            previousPurpleCount= controllerSynchronizeCount;


            // Each nonzero category is written on its own line ending in CRLF, with an "s" added
            // when the count exceeds one. For example, 2 live controllers and 1 red effector
            // produce "2 Live Drivers." followed by "1 Not Live Effector.". When every count is
            // zero, nothing is appended.
            string desc = string.Empty;

            if (controllerLiveCount > 0)
            {
                desc += controllerLiveCount + " Live Driver";

                if (controllerLiveCount > 1)
                {
                    desc += "s";
                }

                desc += ".\r\n";
            }

            if (effectorLiveCount > 0)
            {
                desc += effectorLiveCount + " Live Effector";

                if (effectorLiveCount> 1)
                {
                    desc += "s";
                }

                desc += ".\r\n";
            }

            // Yellow controllers are described as unable to connect and yellow effectors as
            // unsynchronized motors. Red controllers are described as missing and red effectors as
            // not live.
            if (controllerNeedsConnectCount > 0)
            {
                desc += controllerNeedsConnectCount + " Unable to Connect Driver";

                if (controllerNeedsConnectCount > 1)
                {
                    desc += "s";
                }

                desc += ".\r\n";
            }

            if (effectorSynchronizeCount > 0)
            {
                desc += effectorSynchronizeCount + " Not Snychronized Motor";

                if (effectorSynchronizeCount > 1)
                {
                    desc += "s";
                }

                desc += ".\r\n";
            }

            if (controllerErrorCount > 0)
            {
                desc += controllerErrorCount + " Missing Driver";

                if (controllerErrorCount > 1)
                {
                    desc += "s";
                }

                desc += ".\r\n";
            }

            if (effectorErrorCount > 0)
            {
                desc += effectorErrorCount + " Not Live Effector";

                if (effectorErrorCount > 1)
                {
                    desc += "s";
                }

                desc += ".\r\n";
            }

            // The text is replaced on every update, so it always matches the latest counts.
            tooltipData.descriptionText = desc;
        }
    }
}
