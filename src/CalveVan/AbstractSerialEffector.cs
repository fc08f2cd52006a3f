/*
 * Base class for effectors that turn timed curves into serial commands for one piece of hardware.
 * AddCurve shifts a caller's curve onto the SerialTime clock, logs it and queues it in a CurveSet.
 * GetCurveCommandIntent, called with the current time, takes the head curve and uses the driver
 * strategy to decide whether to send it now. Start must be called before any curve is released,
 * and Stop clears the curves both locally and on the device. The two in-progress fields carry one
 * JITInstant curve across calls until it ends, and Start, Stop, ClearAllCurves and Invalidate all
 * reset them.
 */
using UnityEngine;

namespace CalveVan {
    public abstract class AbstractSerialEffector: ISerialEffector, ISerialEffectorInternal {
        /// <summary>
        /// Set to null by Invalidate, after which the assertion in AddCurve fails.
        /// </summary>
        protected SerialController _controller;
        /// <summary>
        /// Until Start sets this, GetCurveCommandIntent returns null, but AddCurve still queues
        /// curves.
        /// </summary>
        protected bool _isStarted = false;

        protected readonly CurveSet _curveSet = new();

        /// <summary>
        /// The curve being played under JITInstant. It stays at the head of the CurveSet because it
        /// is not marked transmitted until its end time has passed.
        /// </summary>
        protected ISerialCurve inProgressMultiCommandCurve = null;
        /// <summary>
        /// The intent built for that curve, returned again on each call while the curve plays.
        /// </summary>
        protected ICommandIntent inProgressMultiCommandCurveCommandIntent = null;

        public abstract ISerialHardwareConfiguration HardwareConfiguration { get; }

        public abstract string GetDescription();

        public abstract void UpdateHardwareConfiguration(ISerialHardwareConfiguration configuration);

        public AbstractSerialEffector(SerialController controller) { 
			Utils.AssertThat(controller != null, "Handlers should always be tied to a controller");
			_controller = controller;
		}

        /// <summary>
        /// Curves arrive with relative times, and the clone is offset by SerialTime.Now. For
        /// example, a curve from 0 to 500 added when Now is 10000 is stored offset by 10000.
        /// </summary>
        public void AddCurve(ISerialCurve relativeCurve) {
            long nowMS = SerialTime.Now;
            ISerialCurve adjustedCurve = relativeCurve.CloneAndOffsetByTime(nowMS);

            // A start and end within 0.001 of each other count as equal, so only curves with a
            // real span are checked for running forward.
            if (System.Math.Abs(adjustedCurve.StartTime - adjustedCurve.EndTime) > 0.001) {
                // the time is expected to never be negative
                Utils.AssertThat(adjustedCurve.StartTime <= adjustedCurve.EndTime, "_IT_ADDCURVE_NEGATIVETIME");
            }

            Utils.AssertThat(_controller != null, "Cannot manipulate detached Servo");

            string logPrefix = string.Empty;

            // The log text depends on the curve type; a curve of any other type keeps an empty
            // prefix but is still queued.
            if (adjustedCurve is BezierCurve) {
                BezierCurve curve = adjustedCurve as BezierCurve;
                logPrefix = string.Format("Adding Curve to {0}: start Time = {1} start rel to last sync: {2} start movement = {3} end time = {4} duration = {5} end movement = {6} ",
                   GetDescription(), curve.Start.X, (curve.Start.X - _controller.GetLastTimeSyncMS()), curve.Start.Y, curve.End.X, curve.End.X - curve.Start.X, curve.End.Y);
            } else if (adjustedCurve is ColorCurve) {
                ColorCurve curve = adjustedCurve as ColorCurve;
                // Colour channels are shown scaled to 0 to 255, so r 0.2 is logged as 51.
                string startColor = "(" + Mathf.RoundToInt(curve.startColor.r * 255) + "," + Mathf.RoundToInt(curve.startColor.g * 255) + "," + Mathf.RoundToInt(curve.startColor.b * 255) + ")";
                string endColor = "(" + Mathf.RoundToInt(curve.endColor.r * 255) + "," + Mathf.RoundToInt(curve.endColor.g * 255) + "," + Mathf.RoundToInt(curve.endColor.b * 255) + ")";
                logPrefix = string.Format("Adding Color Curve to {0}: start Time = {1} start rel to last sync: {2} start color = {3} end time = {4} duration = {5} end color = {6}",
                    GetDescription(), curve.StartTime, curve.StartTime - _controller.GetLastTimeSyncMS(), startColor, curve.EndTime, curve.EndTime - curve.StartTime, endColor);
            } else if (adjustedCurve is ImpulseCurve) {
                ImpulseCurve curve = adjustedCurve as ImpulseCurve;
                // A null on is logged as a plain trigger; a set on is logged as an on/off switch
                // together with its value.
                if (curve.on == null) {
                    logPrefix = string.Format("Adding Trigger to {0}: start Time = {1} start rel to last sync: {2}", GetDescription(),
                        curve.StartTime, curve.StartTime - _controller.GetLastTimeSyncMS());
                } else {
                    logPrefix = string.Format("Adding OnOff to {0}: start Time = {1} start rel to last sync: {2} with value {3}", GetDescription(),
                        curve.StartTime, curve.StartTime - _controller.GetLastTimeSyncMS(), curve.on ?? false);
                }
            }
            // A stopped effector or an offline controller does not block the add; the curve is
            // still queued and the log only notes the state.
            if (!_isStarted || !_controller.IsLive) {
                logPrefix += "  [";
                if (!_isStarted) {
                    logPrefix += "effector stopped,";
                }
                if (!_controller.IsLive) {
                    logPrefix += "Controller stopped";
                }
                logPrefix += "]";
            }
            Utils.Log(logPrefix, _controller, LogLevel.Info);

            // The curve is only queued here; the CurveSet takes it in on its next
            // GetHighestPriorityUntransmittedCurve call.
            _curveSet.AddCurve(adjustedCurve);
        }

        /// <summary>
        /// Local curves and in-progress state are cleared at once. The device gets its own clear as
        /// a priority command unless alsoClearOnDevice is false.
        /// </summary>
        public void ClearAllCurves(bool alsoClearOnDevice = true) {
            Utils.Log("ClearAllCurves() for " + GetDescription(), _controller, LogLevel.Info);
            _curveSet.ClearAllCurves();
            inProgressMultiCommandCurve = null;
            inProgressMultiCommandCurveCommandIntent = null;

            if(alsoClearOnDevice) {
                _controller.AddPriorityCommand(new CommandIntent_ClearEffectorCurves(HardwareConfiguration.GetIdentifier()));
            }
        }

        /// <summary>
        /// Returns at most one intent per call. It returns null when the effector is stopped, when
        /// there is no curve, when the device buffer is full, or when the head curve is not yet
        /// due.
        /// </summary>
        public ICommandIntent GetCurveCommandIntent(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS) {
            if (!_isStarted) return null;

            int bufferSizeToUse = commandConfiguration.CurvesBufferSize();
            // A zero or negative size from the configuration is raised to 1, so one curve can
            // still be on the device.
            if (bufferSizeToUse <= 0) {
                bufferSizeToUse = 1;
            }
            // this clears the device curves if the time has gone backward...
            // also it clears any curves in the past (not the on-device ones!)
            ISerialCurve curve = _curveSet.GetHighestPriorityUntransmittedCurve(bufferSizeToUse);
            
            // With nothing to send, any JITInstant curve in progress is dropped as well.
            if (curve == null) {
                inProgressMultiCommandCurve = null;
                inProgressMultiCommandCurveCommandIntent = null;
                return null;
            }



            // Dynamixel links with Dynamixel hardware always use JITInstant; other links take the
            // strategy from a CalveVan API configuration and otherwise use Precached.
            DriverCurveStrategy driverCurveStrategy = DriverCurveStrategy.Precached;
            if (communicationType == SerialCommunicationType.Dynamixel && HardwareConfiguration is DynamixelHardwareConfiguration) {
                driverCurveStrategy = DriverCurveStrategy.JITInstant;
            } else if (commandConfiguration is CommandConfiguration_CalveVanAPI) {
                driverCurveStrategy = (commandConfiguration as CommandConfiguration_CalveVanAPI).DriverCurveStrategy;
            }


            // A JITInstant curve whose end has passed (for example EndTime 2000 at time 2001) is
            // now marked transmitted, which frees the head of the set. Its intent is returned once
            // more with force send set.
            if(driverCurveStrategy == DriverCurveStrategy.JITInstant && inProgressMultiCommandCurve != null && inProgressMultiCommandCurveCommandIntent != null) {
                if (curve == inProgressMultiCommandCurve && curve.EndTime < timeInMS) {
                    ICommandIntent res = inProgressMultiCommandCurveCommandIntent;
                    _curveSet.MarkTransmitted(inProgressMultiCommandCurve);
                    inProgressMultiCommandCurve = null;
                    inProgressMultiCommandCurveCommandIntent = null;
                    (res as ICurveCommandIntent).SetForceSend();
                    return res;
                }
            }


            // A negative lead is treated as zero, so a Precached curve is then sent only once its
            // start time is reached.
            int curveLead = commandConfiguration.MaxCurveLeadTimeMS;
            if (curveLead < 0) curveLead = 0;



            if(driverCurveStrategy == DriverCurveStrategy.JITInstant) {
                // If the same curve is still playing, the stored intent is returned on every call
                // until the curve ends.
                if (inProgressMultiCommandCurve != null && inProgressMultiCommandCurveCommandIntent != null && curve == inProgressMultiCommandCurve) {
                    return inProgressMultiCommandCurveCommandIntent; // waiting for the current curve to finish
                }
                // JITInstant builds the intent only once the start time is reached and does not
                // mark the curve transmitted, so the curve stays first in the set. Before the
                // start time the method falls through to null.
                if (timeInMS >= curve.StartTime) {
                    inProgressMultiCommandCurve = curve;
                    inProgressMultiCommandCurveCommandIntent = curve.GetSetCurveCommandIntent(HardwareConfiguration);
                    return inProgressMultiCommandCurveCommandIntent;
                }
            } else {
                // For example, with StartTime 1000, now 900 and lead 150, the delta of 100 is
                // within the lead, so the curve is sent early; with a lead of 50 it waits.
                long deltaTimeToCurveStart = curve.StartTime - timeInMS;
                // if the next curve should be in progress and we have room, send it.
                if (deltaTimeToCurveStart <= curveLead) {
                    ICommandIntent commandIntent = curve.GetSetCurveCommandIntent(HardwareConfiguration);
                    // The curve is marked transmitted even if no intent comes back, so it still
                    // leaves the queue and counts as on the device.
                    _curveSet.MarkTransmitted(curve);
                    if (commandIntent != null) {
                        return commandIntent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Detaches the effector from its controller, so later AddCurve calls fail the controller
        /// assertion.
        /// </summary>
        public void Invalidate() {
            _controller = null;
            inProgressMultiCommandCurve = null;
            inProgressMultiCommandCurveCommandIntent = null;
        }

        /// <summary>
        /// Resets the in-progress state so that a curve held from before a Stop is not resumed.
        /// </summary>
        public void Start() {
            _isStarted = true;
            inProgressMultiCommandCurve = null;
            inProgressMultiCommandCurveCommandIntent = null;
            Utils.Log("Starting " + GetDescription(), _controller, LogLevel.Info);
        }

        public void Stop() {
            Utils.Log("Stopping " + GetDescription(), _controller, LogLevel.Info);
            _isStarted = false;
            inProgressMultiCommandCurve = null;
            inProgressMultiCommandCurveCommandIntent = null;
            // Uses the default argument, so the curves on the device are cleared as well.
            ClearAllCurves();
        }

        /// <summary>
        /// Can be overridden; the base version queues a priority resync command keyed by the
        /// hardware identifier.
        /// </summary>
        public virtual void ManualResync(CommandIntent_ManualResyncMotor.SyncType syncType, int syncValue) {
            _controller.AddPriorityCommand(new CommandIntent_ManualResyncMotor(HardwareConfiguration.GetIdentifier(), syncType, syncValue));
        }

    }
}
