/*
 * Turns effector curves, on/off and trigger events, device configuration, time sync, batched sync
 * commands and torque changes into outgoing commands. Each intent overrides
 * GetNextExecutableCommand. The caller passes the link type, a command configuration and the
 * current time in milliseconds, and gets back one executable command or null. The inherited
 * txComplete and rxComplete flags tell the caller when the intent has nothing more to send or no
 * response to wait for. Serial, networked-socket and relay links cast the configuration to
 * CommandConfiguration_CalveVanAPI and build ExecutableCommand_CalveVanAPI token lists. The
 * Dynamixel link builds ExecutableCommand_Dynamixel register writes. Scheduled start times can be
 * made relative to the last time sync, which CommandIntent_SyncTime reports to its controller.
 */
using System;
using System.Collections.Generic;
using CalveVan;
using UnityEngine;

namespace CalveVan
{
    // A single-motor-motion CommandIntent; this can be seen as the core ability to actually get things to move in Bottango
    public class CommandIntent_SetBezierCurve : AbstractBaseCommandIntent, ICurveCommandIntent
    {
        /// <summary>
        /// Command code for a timed curve command. UniqueCommandID reports it whenever the most
        /// recent Precached evaluation did not choose the instant form.
        /// </summary>
        private const string SET_CURVE = "sC";
        
        /// <summary>
        /// Command code for an instant set. Every JIT send and every instant Precached send uses
        /// it, whatever the signal precision.
        /// </summary>
        private static string SET_INSTANTCURVE = "sCI";
        
        /// <summary>
        /// Display names handed to the executable commands: NAME_BEZ labels a full timed curve,
        /// NAME_INSTANT a single instant value, and NAME_DYNAMIXEL a goal-position register write.
        /// </summary>
        public const string NAME_BEZ = "Set Effector Curve";

        public const string NAME_INSTANT = "Set Instant Effector Curve";

        public const string NAME_DYNAMIXEL = "Set DYNAMIXEL Goal Position";
        public const string NAME_DYNAMIXEL_PROFILE_VELOCTIY = "Set DYNAMIXEL Profile Velocity";

        /// <summary>
        /// Its concrete type picks the signal range in Signal precision and supplies the identifier
        /// token. On the Dynamixel link it is cast to DynamixelHardwareConfiguration, so any other
        /// type throws InvalidCastException there.
        /// </summary>
        private ISerialHardwareConfiguration hardwareConfiguration;

        /// <summary>
        /// X coordinates of the curve points are times in milliseconds, and Y values are positions
        /// that Lerp maps between min and max.
        /// </summary>
        private BezierCurve curve;

        /// <summary>
        /// isInstant is only recomputed on the Precached path, so this ID follows the last
        /// Precached evaluation and stays the timed code on the JIT and Dynamixel paths.
        /// </summary>
        public override string UniqueCommandID
        {
            get
            {
                return isInstant ? SET_INSTANTCURVE : SET_CURVE;
            }
        }

        /// <summary>
        /// Set by SetForceSend. It makes the next JIT or Dynamixel call skip both the rate limit
        /// and the unchanged-value check, and it is cleared once a command is returned.
        /// </summary>
        private bool forceSend;
        /// <summary>
        /// The -1 start lies outside the clamped 0..1 range, so the first in-window JIT evaluation
        /// always counts as a change.
        /// </summary>
        private float lastSentEvaluated = -1;
        /// <summary>
        /// Last goal position written on the Dynamixel link. It starts at -1, so the first goal
        /// counts as a change unless the goal range itself produces -1.
        /// </summary>
        private int? lastSentSignal = -1;
        /// <summary>
        /// Time of the last command returned on the JIT or Dynamixel path. Both rate limits measure
        /// from it, and it starts at 0, so the first call at a time of 1000 ms or more passes a 1
        /// Hz limit.
        /// </summary>
        private long lastSignalExpressedTime = 0;
        
        /// <summary>
        /// Set after a Precached send while a sync wrapper is attached. From then on, every serial,
        /// socket or relay call returns null at the top of the method.
        /// </summary>
        private bool syncConsumed = false;

        private bool isInstant = false;
        
        /// <summary>
        /// Shared sync state supplied through SetSyncTimeWrappers. While it is null, the Precached
        /// path never sets syncConsumed and the Dynamixel path uses its own rate limit.
        /// </summary>
        private SerialController.SyncTimeWrapper syncTimeWrapper;

        public CommandIntent_SetBezierCurve(BezierCurve curve, ISerialHardwareConfiguration hardwareConfiguration)
        {
            this.curve = curve;
            this.hardwareConfiguration = hardwareConfiguration;
        }

        /// <summary>
        /// Called repeatedly by the sender. JITInstant samples the curve at timeInMS and may return
        /// null for many calls until the rate limit passes and the value changes. Precached returns
        /// the whole curve in one command and marks transmission done. Dynamixel samples like JIT
        /// but writes raw goal positions.
        /// </summary>
        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            switch (communicationType)
            {
                case SerialCommunicationType.Serial:
                case SerialCommunicationType.NetworkedSockets:
                case SerialCommunicationType.Relay:

                                        
                    // A configuration of any other type throws InvalidCastException here, so this
                    // link type requires the CalveVanAPI configuration.
                    CommandConfiguration_CalveVanAPI config = (CommandConfiguration_CalveVanAPI)commandConfiguration;
                    
                    // Once a synced Precached command has gone out, the intent never emits again
                    // on these links, even if SetForceSend is called.
                    if (syncConsumed)
                    {
                        return null;
                    }

                    // min and max stay -1 unless Signal precision is chosen and the hardware type
                    // is one listed below. foundMinMax records whether a range was found, so later
                    // branches can fall back to the multiplied integer form.
                    int min = -1;
                    int max = -1;
                    bool foundMinMax = false;
                    if (config.curveSignalPrecision == DriverSignalPrecision.Signal)
                    {
                        switch (hardwareConfiguration)
                        {
                            case PinServoHardwareConfiguration c:
                                min = c.MinPwm;
                                max = c.MaxPwm;
                                foundMinMax = true;
                                break;
                            case I2CServoHardwareConfiguration c:
                                min = c.MinPwm;
                                max = c.MaxPwm;
                                foundMinMax = true;
                                break;
                            // Steppers map position 0 to MaxCounterSteps and position 1 to
                            // MaxClockSteps, so a 0.5 position lands at their midpoint.
                            case StepDirStepperHardwareConfiguration c:
                                min = c.MaxCounterSteps;
                                max = c.MaxClockSteps;
                                foundMinMax = true;
                                break;
                            case PinStepperHardwareConfiguration c:
                                min = c.MaxCounterSteps;
                                max = c.MaxClockSteps;
                                foundMinMax = true;
                                break;
                            // Custom motors use their own minimum and maximum signal as the range
                            // ends.
                            case CustomMotorHardwareConfiguration c:
                                min = c.MinSignal;
                                max = c.MaxSignal;
                                foundMinMax = true;
                                break;
                        }
                    }

                    // JIT mode sends single instant values at a limited rate instead of the curve
                    // itself.
                    if (config.DriverCurveStrategy == DriverCurveStrategy.JITInstant)
                    {
                        // The default of 1 Hz gives a 1000 ms interval. With InstantOnlyTargetHz
                        // 50 the integer division gives 20 ms, and above 1000 Hz it gives 0 ms, so
                        // every call passes the time check.
                        int targetHz = 1;
                        if (commandConfiguration.InstantOnlyTargetHz > 0)
                        {
                            targetHz = commandConfiguration.InstantOnlyTargetHz;
                        }

                        if (forceSend || timeInMS - lastSignalExpressedTime >= 1000 / targetHz)
                        {
                            float evaluated;
                            int multiplied;
                            int signal;
                            // Inside the curve window the curve is sampled and clamped to 0..1, so
                            // overshooting control points cannot push the signal past min or max.
                            if (timeInMS <= curve.EndTime && timeInMS >= curve.StartTime)
                            {
                                evaluated = curve.Evaluate(timeInMS);
                                evaluated = Mathf.Clamp01(evaluated);

                                // Example: evaluated 0.5 with multiplier 1000 gives 500, and with
                                // min 1000 and max 2000 the signal is Lerp(1000, 2000, 0.5) =
                                // 1500.
                                multiplied = Mathf.RoundToInt(evaluated * config.CurveMovementMultiplier);
                                signal = Mathf.RoundToInt(Mathf.Lerp(min, max, evaluated));
                            }
                            else
                            {
                                // This branch also covers times before StartTime. The end position
                                // is sent then too, but txComplete is only set once the time is
                                // past EndTime.
                                if (timeInMS > curve.EndTime)
                                {
                                    txComplete = true;
                                }

                                // Unlike the in-window branch, End.Y is used without clamping.
                                multiplied = Mathf.RoundToInt(curve.End.Y * config.CurveMovementMultiplier);
                                evaluated = curve.End.Y;
                                signal = Mathf.RoundToInt(Mathf.Lerp(min, max, evaluated));
                            }

                            // An unchanged sample returns nothing and falls through to the final
                            // null, so a resting effector produces no traffic until forceSend is
                            // set.
                            if (!Mathf.Approximately(evaluated, lastSentEvaluated) || forceSend)
                            {
                                lastSentEvaluated = evaluated;
                                
                                IExecutableCommand executableCommand = null;
                                // Default precision, and Signal precision when the hardware gave no
                                // range, both send the multiplied integer; Float_32 sends the 0..1
                                // float; any other precision sends the raw signal.
                                if (config.curveSignalPrecision == DriverSignalPrecision.Default ||
                                    (config.curveSignalPrecision == DriverSignalPrecision.Signal && !foundMinMax))
                                {
                                    // With timestamps on, timeInMS is inserted as a token before
                                    // the identifier. The same pattern repeats for the float and
                                    // signal forms below.
                                    if (config.IncludeJITTimeStamps)
                                    {
                                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                            config.curveSignalPrecision, SET_INSTANTCURVE, timeInMS,
                                            hardwareConfiguration.GetIdentifier(), multiplied);    
                                    }
                                    else
                                    {
                                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                            config.curveSignalPrecision, SET_INSTANTCURVE,
                                            hardwareConfiguration.GetIdentifier(), multiplied);
                                    }

                                }
                                else if (config.curveSignalPrecision == DriverSignalPrecision.Float_32)
                                {
                                    if (config.IncludeJITTimeStamps)
                                    {
                                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                            config.curveSignalPrecision, SET_INSTANTCURVE, timeInMS,
                                            hardwareConfiguration.GetIdentifier(), evaluated);
                                    }
                                    else
                                    {
                                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                            config.curveSignalPrecision, SET_INSTANTCURVE,
                                            hardwareConfiguration.GetIdentifier(), evaluated);
                                    }
                                }
                                else
                                {
                                    if (config.IncludeJITTimeStamps)
                                    {
                                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                            config.curveSignalPrecision, SET_INSTANTCURVE, timeInMS,
                                            hardwareConfiguration.GetIdentifier(), signal);
                                    }
                                    else
                                    {
                                        executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                            config.curveSignalPrecision, SET_INSTANTCURVE,
                                            hardwareConfiguration.GetIdentifier(), signal);
                                    }
                                }
                                
                                // The rate timer only restarts when something is actually
                                // returned, so after an unchanged sample the next call is checked
                                // again at once.
                                lastSignalExpressedTime = timeInMS;
                                forceSend = false;
                                return executableCommand;
                            }

                        }
                    }
                    else if (config.DriverCurveStrategy == DriverCurveStrategy.Precached)
                    {
                        // The end values are computed first because both the instant and the timed
                        // form send them.
                        int endMultiplied = Mathf.RoundToInt(curve.End.Y * config.CurveMovementMultiplier);
                        float endEvaluated = curve.End.Y;
                        int endSignal = Mathf.RoundToInt(Mathf.Lerp(min, max, endEvaluated));

                        // Instant requires the config flag, a start within NowWiggleRoom ms of
                        // SerialTime.Now, and zero duration. Example: with 10 ms wiggle room, a
                        // curve starting 5 ms from now with equal start and end X is instant,
                        // while a 1 ms long curve is sent as a timed curve.
                        isInstant = config.allowInstantCurves && (Mathf.Abs((float)(curve.Start.X - SerialTime.Now)) <=
                                                                  config.NowWiggleRoom) && Mathf.Approximately((float)(curve.End.X - curve.Start.X), 0);
                        IExecutableCommand executableCommand = null;
                        if (isInstant)
                        {
                            if (config.curveSignalPrecision == DriverSignalPrecision.Default ||
                                (config.curveSignalPrecision == DriverSignalPrecision.Signal && !foundMinMax))
                            {
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                    config.curveSignalPrecision, SET_INSTANTCURVE,
                                    hardwareConfiguration.GetIdentifier(), endMultiplied);
                            }
                            else if (config.curveSignalPrecision == DriverSignalPrecision.Float_32)
                            {
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                    config.curveSignalPrecision, SET_INSTANTCURVE,
                                    hardwareConfiguration.GetIdentifier(), endEvaluated);
                            }
                            else
                            {
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                    config.curveSignalPrecision, SET_INSTANTCURVE,
                                    hardwareConfiguration.GetIdentifier(), endSignal);
                            }
                        }
                        else
                        {
                            // The start time, made relative to the last sync when
                            // offsetCurvesFromLastSync is set. Example: start 12500 with last sync
                            // 12000 gives 500; with the flag off, 12500 is sent as is.
                            int timeRemaining = Mathf.RoundToInt((float)(curve.Start.X - (config.offsetCurvesFromLastSync ? config.GetLastSyncTime() : 0)));
     
                            int startMultiplied = Mathf.RoundToInt(curve.Start.Y * config.CurveMovementMultiplier);
                            float startEvaluated = curve.Start.Y;
                            int startSignal = Mathf.RoundToInt(Mathf.Lerp(min, max, startEvaluated));
                            // Control point X values are rounded but not shifted by the sync
                            // offset, unlike timeRemaining.
                            int startControlX = Mathf.RoundToInt(curve.StartControl.X);
                            int startControlMultiplied = Mathf.RoundToInt(curve.StartControl.Y * config.CurveMovementMultiplier);
                            float startControlEvaluated = curve.StartControl.Y;
                            int startControlSignal = Mathf.RoundToInt(Mathf.Lerp(min, max, startControlEvaluated));

                            // Duration of the curve in milliseconds, taken from the end and start
                            // X values.
                            int deltaTime = Mathf.RoundToInt((float)(curve.End.X - curve.Start.X));
                            int endControlX = Mathf.RoundToInt(curve.EndControl.X);
                            int endControlMultiplied = Mathf.RoundToInt(curve.EndControl.Y * config.CurveMovementMultiplier);
                            float endControlEvaluated = curve.EndControl.Y;
                            int endControlSignal = Mathf.RoundToInt(Mathf.Lerp(min, max, endControlEvaluated));


                            // The token order is the same for all three precisions: identifier,
                            // timeRemaining, deltaTime, start Y, start control X, start control Y,
                            // end Y, end control X, end control Y. Only the Y encoding differs.
                            if (config.curveSignalPrecision == DriverSignalPrecision.Default ||
                                (config.curveSignalPrecision == DriverSignalPrecision.Signal && !foundMinMax))
                            {
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_BEZ, this,
                                    config.curveSignalPrecision, SET_CURVE,
                                    hardwareConfiguration.GetIdentifier(), timeRemaining, deltaTime,
                                    startMultiplied, startControlX, startControlMultiplied, endMultiplied, endControlX, endControlMultiplied);
                            }
                            else if (config.curveSignalPrecision == DriverSignalPrecision.Float_32)
                            {
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_BEZ, this,
                                    config.curveSignalPrecision, SET_CURVE,
                                    hardwareConfiguration.GetIdentifier(), timeRemaining, deltaTime,
                                    startEvaluated, startControlX, startControlEvaluated, endEvaluated,
                                    endControlX, endControlEvaluated);
                            }
                            else
                            {
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_BEZ, this,
                                    config.curveSignalPrecision, SET_CURVE,
                                    hardwareConfiguration.GetIdentifier(), timeRemaining, deltaTime,
                                    startSignal, startControlX, startControlSignal, endSignal,
                                    endControlX, endControlSignal);
                            }
                        }

                        // A Precached curve is a single transmission, whether it went out in the
                        // instant or the timed form.
                        txComplete = true;
                        // With a sync wrapper attached, the send time is recorded on it and
                        // syncConsumed stops all later output on these links.
                        if (syncTimeWrapper != null)
                        {
                            syncTimeWrapper.MarkCurveTime(timeInMS);
                            syncConsumed = true;
                        }

                        return executableCommand;
                    }

                    // Reached when the JIT path has nothing to send or the strategy is neither
                    // JITInstant nor Precached, and leads to the null at the end.
                    break;
                case SerialCommunicationType.Dynamixel:
                    // Dynamixel writes need no response from this intent, so rxComplete is set
                    // before anything is sent.
                    rxComplete = true;

                    CommandConfiguration_Dynamixel dynamixelConfig = (CommandConfiguration_Dynamixel)commandConfiguration;
                    DynamixelHardwareConfiguration dynamixelHW = (DynamixelHardwareConfiguration)hardwareConfiguration;

                    // Goal positions are always mapped into this range on this link, whatever the
                    // signal precision.
                    int min2 = dynamixelHW.MinGoal;
                    int max2 = dynamixelHW.MaxGoal;

                    // Same 1000 / Hz interval rule as the JIT path, used only when no sync wrapper
                    // is attached.
                    int targetHz2 = 1;
                    if (dynamixelConfig.InstantOnlyTargetHz > 0)
                    {
                        targetHz2 = dynamixelConfig.InstantOnlyTargetHz;
                    }

                    bool readyForSignal = false;
                    if (forceSend)
                    {
                        readyForSignal = true;
                    }
                    else if (syncTimeWrapper != null)
                    {
                        // With a sync wrapper, the wrapper decides the pacing, and it is only
                        // asked once time has moved past the last send, so two calls in the same
                        // millisecond cannot both send.
                        if (timeInMS > lastSignalExpressedTime)
                        {
                            readyForSignal = syncTimeWrapper.ReadyForNext(targetHz2, timeInMS);
                        }
                    }
                    else
                    {
                        if (timeInMS - lastSignalExpressedTime >= 1000 / targetHz2)
                        {
                            readyForSignal = true;
                        }
                    }

                    if (readyForSignal)
                    {
                        float evaluated;
                        int signal;

                        // Instant detection here uses a fixed 10 ms window and has no
                        // allowInstantCurves flag. An instant curve skips sampling, sends its end
                        // position and completes at once.
                        bool instant = Mathf.Abs((float)(curve.Start.X - SerialTime.Now)) <= 10 && Mathf.Approximately((float)(curve.End.X - curve.Start.X), 0);
                        if (!instant && timeInMS <= curve.EndTime && timeInMS >= curve.StartTime)
                        {
                            evaluated = curve.Evaluate(timeInMS);
                            signal = Mathf.RoundToInt(Mathf.Lerp(min2, max2, evaluated));
                        }
                        else
                        {
                            // Before StartTime, a non-instant curve also sends its end position
                            // but stays incomplete until its time has passed.
                            if (timeInMS > curve.EndTime || instant)
                            {
                                txComplete = true;
                            }

                            evaluated = curve.End.Y;
                            signal = Mathf.RoundToInt(Mathf.Lerp(min2, max2, evaluated));
                        }

                        // Changes are detected on the integer goal position, so sub-step changes
                        // in the curve value produce no write.
                        if (!lastSentSignal.HasValue || lastSentSignal != signal)
                        {
                            lastSentSignal = signal;

                            // Writes the goal position into the control-table address with that
                            // table's data length, and also passes the status-return-level
                            // address.
                            ExecutableCommand_Dynamixel command = new ExecutableCommand_Dynamixel(NAME_DYNAMIXEL,
                                this,
                                ((DynamixelHardwareConfiguration)hardwareConfiguration).Id,
                                ((DynamixelHardwareConfiguration)hardwareConfiguration).Protocol,
                                ((DynamixelHardwareConfiguration)hardwareConfiguration).ControlTable.goalPosition,
                                ((DynamixelHardwareConfiguration)hardwareConfiguration).ControlTable
                                    .goalPositionDataLength,
                                (uint)signal) { statusReturnLevelAddress = dynamixelHW.ControlTable.statusReturnLevel };
                            lastSignalExpressedTime = timeInMS;

                            if (syncTimeWrapper != null)
                            {
                                // Each Dynamixel write records its time on the shared wrapper so
                                // the wrapper can pace the next one. syncConsumed is not set on
                                // this link.
                                syncTimeWrapper.MarkCurveTime(timeInMS);
                            }

                            forceSend = false;

                            return command;
                        }
                    }



                    break;


            }
            
            // Null means nothing to send on this call; it does not by itself mean the intent is
            // finished.
            return null;
        }

        /// <summary>
        /// The first non-null wrapper is kept and later calls are ignored. A null argument leaves
        /// the field unset, so a later call can still attach one.
        /// </summary>
        internal void SetSyncTimeWrappers(SerialController.SyncTimeWrapper syncTimeWrapper)
        {
            if (this.syncTimeWrapper == null)
            {
                this.syncTimeWrapper = syncTimeWrapper;
            }
        }

        /// <summary>
        /// Affects only the JIT and Dynamixel paths. It cannot revive output after syncConsumed has
        /// been set.
        /// </summary>
        public void SetForceSend()
        {
            forceSend = true;
        }

        public string GetEffectorIdentifier()
        {
            return hardwareConfiguration.GetIdentifier();
        }

    }

    /// <summary>
    /// Sends color transitions either as JIT RGB samples or as one start/end color command.
    /// </summary>
    public class CommandIntent_SetColorCurve : AbstractBaseCommandIntent
    {
        /// <summary>
        /// Command code for a timed color fade.
        /// </summary>
        private const string SET_CURVE_COLOR = "sCC";

        /// <summary>
        /// Command code for an instant color set.
        /// </summary>
        private static string SET_INSTANTCURVE_COLOR = "sCCI";

        public const string NAME_COLOR = "Set Effector Color";

        public const string NAME_INSTANT = "Set Instant Effector Color";

        private string identifier;

        private ColorCurve curve;

        public override string UniqueCommandID
        {
            get
            {
                // isInstant becomes true after any JIT send and is recomputed on every non-JIT
                // call.
                return isInstant ? SET_INSTANTCURVE_COLOR : SET_CURVE_COLOR;
            }
        }

        /// <summary>
        /// -1 lies outside the 0..255 values that a 0..1 channel rounds to, so the first JIT sample
        /// always counts as a change.
        /// </summary>
        private int lastSentR = -1;
        private int lastSentG = -1;
        private int lastSentB = -1;


        private bool isInstant = false;
        private bool forceSend = false;
        /// <summary>
        /// Time of the last JIT color send, used by the rate limit.
        /// </summary>
        private long lastInstantOnlySendTime = 0;

        public CommandIntent_SetColorCurve(string identifier, ColorCurve curve)
        {
            this.identifier = identifier;
            this.curve = curve;
        }

        /// <summary>
        /// Unlike the Bezier intent, this returns null as soon as txComplete is set, so even
        /// forceSend cannot resend a finished curve.
        /// </summary>
        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            if (txComplete)
            {
                return null;
            }

            IExecutableCommand executableCommand = null;
            switch (communicationType)
            {
                case SerialCommunicationType.Serial:
                case SerialCommunicationType.NetworkedSockets:
                case SerialCommunicationType.Relay:


                    CommandConfiguration_CalveVanAPI config = (CommandConfiguration_CalveVanAPI)commandConfiguration;
                    
                    // Same rate and change rules as the motion JIT path, but applied to three
                    // color channels.
                    if (config.DriverCurveStrategy == DriverCurveStrategy.JITInstant)
                    {
                        int targetHz = 1;
                        if (commandConfiguration.InstantOnlyTargetHz > 0)
                        {
                            targetHz = commandConfiguration.InstantOnlyTargetHz;
                        }

                        if (forceSend || timeInMS - lastInstantOnlySendTime >= 1000 / targetHz)
                        {
                            int currentR;
                            int currentG;
                            int currentB;

                            if (timeInMS <= curve.EndTime && timeInMS >= curve.StartTime)
                            {
                                // Colors fade linearly across the time window. Example: window
                                // 1000..2000 at time 1250 gives 0.25, and red going from 0 to 1
                                // becomes round(63.75) = 64.
                                float evaluated = Mathf.InverseLerp(curve.StartTime, curve.EndTime, (float)timeInMS);
                                currentR = Mathf.RoundToInt(255 * Mathf.Lerp(curve.startColor.r, curve.endColor.r, evaluated));
                                currentG = Mathf.RoundToInt(255 * Mathf.Lerp(curve.startColor.g, curve.endColor.g, evaluated));
                                currentB = Mathf.RoundToInt(255 * Mathf.Lerp(curve.startColor.b, curve.endColor.b, evaluated));
                            }
                            else
                            {
                                // Before StartTime the end color is sent without completing. Past
                                // EndTime this send is the last one.
                                if (timeInMS > curve.EndTime)
                                {
                                    txComplete = true;
                                }

                                currentR = Mathf.RoundToInt(255 * curve.endColor.r);
                                currentG = Mathf.RoundToInt(255 * curve.endColor.g);
                                currentB = Mathf.RoundToInt(255 * curve.endColor.b);
                            }

                            // A change in any single channel triggers a send of all three.
                            if (currentR != lastSentR || currentG != lastSentG || currentB != lastSentB || forceSend)
                            {
                                lastSentR = currentR;
                                lastSentG = currentG;
                                lastSentB = currentB;
                                isInstant = true;

                                // Tokens: the identifier, then red, green and blue as 0..255
                                // integers.
                                executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                               SET_INSTANTCURVE_COLOR, identifier, currentR, currentG, currentB);
                                lastInstantOnlySendTime = timeInMS;
                                forceSend = false;
                            }
                        }
                        
                    }
                    else
                    {
                        // Every strategy other than JITInstant takes this one-shot path, not only
                        // Precached. The instant test matches the motion curve's: config flag,
                        // start within NowWiggleRoom ms of now, and zero duration.
                        isInstant = config.allowInstantCurves && (Mathf.Abs((float)(curve.StartTime - SerialTime.Now)) <=
                            config.NowWiggleRoom) && Mathf.Approximately((float)(curve.EndTime - curve.StartTime), 0);

                        int endRed = Mathf.RoundToInt(curve.endColor.r * 255);
                        int endGreen = Mathf.RoundToInt(curve.endColor.g * 255);
                        int endBlue = Mathf.RoundToInt(curve.endColor.b * 255);

                        if (isInstant)
                        {
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME_INSTANT, this,
                                SET_INSTANTCURVE_COLOR, identifier, endRed, endGreen, endBlue);
                        }
                        else
                        {

                            // The duration is cast to int, truncating rather than rounding.
                            int deltaTime = (int)(curve.EndTime - curve.StartTime);

                            int startRed = Mathf.RoundToInt(curve.startColor.r * 255);
                            int startGreen = Mathf.RoundToInt(curve.startColor.g * 255);
                            int startBlue = Mathf.RoundToInt(curve.startColor.b * 255);

                            // Start time made relative to the last sync when
                            // offsetCurvesFromLastSync is set, as for motion curves.
                            int timeRemaining = Mathf.RoundToInt((float)(curve.StartTime - (config.offsetCurvesFromLastSync ? config.GetLastSyncTime() : 0)));

                            // Tokens: identifier, timeRemaining, deltaTime, the start RGB, then
                            // the end RGB.
                            executableCommand = new ExecutableCommand_CalveVanAPI(NAME_COLOR, this,
                                SET_CURVE_COLOR, identifier, timeRemaining, deltaTime,
                                startRed, startGreen, startBlue, endRed, endGreen, endBlue);
                        }

                        // The one-shot color command completes transmission immediately.
                        txComplete = true;
                    }
                    
                    break;
                // On the Dynamixel link nothing is sent and neither completion flag is touched
                // here.
                case SerialCommunicationType.Dynamixel:
                    break;
                default:
                    break;
            }


            return executableCommand;
        }

        public void SetForceSend()
        {
            forceSend = true;
        }
    }

    /// <summary>
    /// A fixed-text command: the two overrides supply its command code and display name.
    /// </summary>
    public class CommandIntent_Stop : AbstractMessageOnlyCommandIntent
    {
        protected override string GetCommandCode()
        {
            return "STOP";
        }

        protected override string GetName()
        {
            return "Stop";
        }
    }

    public class CommandIntent_SetConfiguration : AbstractBaseCommandIntent
    {
        /// <summary>
        /// Selects which setting is sent and which token setter must be used beforehand.
        /// </summary>
        public enum ConfigurationType
        {
            CommandSource,
            Relay,
            StopButton
        }


        /// <summary>
        /// Every configuration command sends this code first, followed by one of the three subtype
        /// codes below.
        /// </summary>
        private const string SERIAL_API_SET_CONFIG = "sCfg";
        private const string SERIAL_API_SET_CONFIG_COMMAND_SOURCE = "CMD";
        private const string SERIAL_API_SET_CONFIG_RELAY_CONFIG = "RLY";
        private const string SERIAL_API_SET_CONFIG_STOP_BUTTON_CONFIG = "STP_BTN";

        /// <summary>
        /// Filled by one of the Set...Tokens methods. Element 0 is read on send, so the setter
        /// matching configurationType must be called before GetNextExecutableCommand.
        /// </summary>
        private object[] additionalTokens;

        private ConfigurationType configurationType;
        private SerialController controller;

        /// <summary>
        /// Both overrides return true, letting configuration commands go out while those blocks are
        /// in effect.
        /// </summary>
        public override bool AllowTransmissionDuringRestrictedOutgoingBlock
        {
            get
            {
                return true;
            }
        }

        public override bool AllowTransmissionDuringInvalidDriverVersionBlock
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// All three configuration types share one ID.
        /// </summary>
        public override string UniqueCommandID
        {
            get
            {
                return SERIAL_API_SET_CONFIG;
            }
        }

        public CommandIntent_SetConfiguration(ConfigurationType configurationType, SerialController controller)
        {
            this.configurationType = configurationType;
            this.controller = controller;
        }

        /// <summary>
        /// Stores the command source value as the single token.
        /// </summary>
        public void SetAnimCommandSourceTokens(int CommandSource)
        {
            additionalTokens = new object[] { CommandSource };
        }

        /// <summary>
        /// Without a MAC the relay state is the only token. With one, the raw bytes are stored and
        /// formatted when the command is built.
        /// </summary>
        public void SetRelayStateTokens(int relayState, byte[] bridgeMac = null)
        {
            if (bridgeMac == null)
            {
                additionalTokens = new object[] { relayState };
            }
            else
            {
                additionalTokens = new object[] { relayState, bridgeMac };
            }
        }

        /// <summary>
        /// Stores the stop button behavior as the single token.
        /// </summary>
        public void SetStopButtonBehaviorTokens(int stopButtonBehavior)
        {
            additionalTokens = new object[] { stopButtonBehavior };
        }

        /// <summary>
        /// Emits at most one command and always sets txComplete, so a configuration intent is
        /// one-shot on every link.
        /// </summary>
        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            IExecutableCommand executableCommand = null;
            switch (communicationType)
            {
                case SerialCommunicationType.Serial:
                case SerialCommunicationType.NetworkedSockets:
                case SerialCommunicationType.Relay:
                    if (configurationType == ConfigurationType.CommandSource)
                    {
                        executableCommand = new ExecutableCommand_CalveVanAPI(GetName(), this,
                            SERIAL_API_SET_CONFIG, SERIAL_API_SET_CONFIG_COMMAND_SOURCE, additionalTokens[0]);
                    }
                    else if (configurationType == ConfigurationType.StopButton)
                    {
                        executableCommand = new ExecutableCommand_CalveVanAPI(GetName(), this,
                            SERIAL_API_SET_CONFIG, SERIAL_API_SET_CONFIG_STOP_BUTTON_CONFIG, additionalTokens[0]);
                    }
                    else if (configurationType == ConfigurationType.Relay)
                    {
                        // A relay state of 2 together with a stored MAC appends the MAC as a hex
                        // token. Any other state, or no MAC, sends the state alone.
                        if ((int)additionalTokens[0] == 2 && additionalTokens.Length > 1)
                        {
                            // A token that is not a six-byte array is logged as an error, and
                            // building the command continues afterwards.
                            if (!(additionalTokens[1] is byte[]) || (additionalTokens[1] as byte[]).Length != 6)
                            {
                                Utils.Log("Invalid bridge mac address", LogLevel.Error);
                            }

                            // BitConverter gives dash-separated uppercase hex pairs, and removing
                            // the dashes leaves twelve digits. For example, bytes 0x0A,0xFF become
                            // "0AFF".
                            string bridgeMac = BitConverter.ToString(additionalTokens[1] as byte[]).Replace("-", "");

                            executableCommand = new ExecutableCommand_CalveVanAPI(GetName(), this,
                            SERIAL_API_SET_CONFIG, SERIAL_API_SET_CONFIG_RELAY_CONFIG, additionalTokens[0], bridgeMac);
                        }
                        else
                        {
                            executableCommand = new ExecutableCommand_CalveVanAPI(GetName(), this,
                            SERIAL_API_SET_CONFIG, SERIAL_API_SET_CONFIG_RELAY_CONFIG, additionalTokens[0]);
                        }
                    }
                    break;
                case SerialCommunicationType.Dynamixel:
                    
                    // No configuration is sent on this link, and rxComplete is set so no response
                    // is awaited.
                    rxComplete = true;
                    break;
                default:
                    break;
            }

            txComplete = true;

            return executableCommand;
        }

        /// <summary>
        /// Only relay changes report back. OnConfigurationChangeComplete is called only when the
        /// base handler accepted the response.
        /// </summary>
        public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
        {
            var result = base.HandleResponse(response, callbacks);
            
            if( result && configurationType == ConfigurationType.Relay)
            {
                callbacks.OnConfigurationChangeComplete(controller);
            }

            return result;
        }

        /// <summary>
        /// Display name built from the configuration type; an unlisted type keeps only the prefix.
        /// </summary>
        private string GetName()
        {
            string output = "Set Confiuration: ";
            switch (configurationType)
            {
                case ConfigurationType.CommandSource:
                    output += "Command Source";
                    break;
                case ConfigurationType.Relay:
                    output += "Relay Type";
                    break;
                case ConfigurationType.StopButton:
                    output += "Stop Behavior";
                    break;
                default:
                    break;
            }

            return output;
        }
        
    }

    /// <summary>
    /// Sends a single scheduled on/off switch for one effector.
    /// </summary>
    public class CommandIntent_SetOnOffCurve : AbstractBaseCommandIntent
    {
        private const string SET_ONOFF = "sCO";
        public const string NAME = "Set Effector On Off";

        /// <summary>
        /// Absolute start time of the switch. It is made relative to the last sync when sent, if
        /// the configuration asks for it.
        /// </summary>
        private long curveTime;

        private string identifier;

        private bool on;

        public override string UniqueCommandID
        {
            get
            {
                return SET_ONOFF;
            }
        }

        public CommandIntent_SetOnOffCurve(string identifier, long startTime, bool on)
        {
            this.identifier = identifier;
            this.curveTime = startTime;
            this.on = on;
        }

        /// <summary>
        /// One-shot: the first call returns the command and later calls return null. On other links
        /// nothing is sent, but txComplete is still set.
        /// </summary>
        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            if (txComplete)
            {
                return null;
            }

            IExecutableCommand executableCommand = null;

            switch (communicationType)
            {
                
                case SerialCommunicationType.Serial:
                case SerialCommunicationType.NetworkedSockets:
                case SerialCommunicationType.Relay:
                    CommandConfiguration_CalveVanAPI config = (CommandConfiguration_CalveVanAPI)commandConfiguration;
                    // Example: curveTime 8000 with last sync 7500 gives 500. The long result is
                    // cast to int.
                    int timeRemaining = (int)(curveTime - (config.offsetCurvesFromLastSync ? config.GetLastSyncTime() : 0));
                    // Tokens: identifier, timeRemaining, and the on flag.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this,
                           SET_ONOFF, identifier, timeRemaining, on);
                    break;
                default:
                    break;
            }

            txComplete = true;
            return executableCommand;
        }
    }

    /// <summary>
    /// Sends a single scheduled trigger for one effector, with an optional audio offset.
    /// </summary>
    public class CommandIntent_SetTriggerCurve : AbstractBaseCommandIntent
    {
        private const string SET_TRIGGER = "sCT";
        public const string NAME = "Set Effector Trigger";

        private long curveTime;

        private string identifier;
        /// <summary>
        /// Stays 0 unless SetI2SAudioOffset is called before the command is built.
        /// </summary>
        private long audioOffset;

        public override string UniqueCommandID
        {
            get
            {
                return SET_TRIGGER;
            }
        }

        public CommandIntent_SetTriggerCurve(string identifier, long startTime)
        {
            this.identifier = identifier;
            this.curveTime = startTime;
        }

        public void SetI2SAudioOffset(long offset)
        {
            this.audioOffset = offset;
        }

        /// <summary>
        /// One-shot like the on/off intent. Dynamixel and other links finish without sending
        /// anything.
        /// </summary>
        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            if (txComplete)
            {
                return null;
            }

            IExecutableCommand executableCommand = null;

            switch (communicationType)
            {
                case SerialCommunicationType.Serial:
                case SerialCommunicationType.NetworkedSockets:
                case SerialCommunicationType.Relay:


                    CommandConfiguration_CalveVanAPI config = (CommandConfiguration_CalveVanAPI)commandConfiguration;
                    int timeRemaining = (int)(curveTime - (config.offsetCurvesFromLastSync ? config.GetLastSyncTime() : 0));
                    // Tokens: identifier, timeRemaining, and audioOffset.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this,
                           SET_TRIGGER, identifier, timeRemaining, audioOffset);
                    break;
                case SerialCommunicationType.Dynamixel:
                    break;
                default:
                    break;
            }

            txComplete = true;
            return executableCommand;
        }
    }

    /// <summary>
    /// Core Command Intent that allows us to bundle many smaller commands into one large command
    /// The smaller commands need not all be consumated on the same frame to be sent
    /// </summary>
    public class CommandIntent_SyncronizedCurveCommandWrapper : AbstractBaseCommandIntent
    {
        /// <summary>
        /// Must be set before the first call; it is split lazily on that call, or returned whole on
        /// the Dynamixel link.
        /// </summary>
        public ISyncronizableExecutableCommandBase syncWrapperCommand;

        /// <summary>
        /// Pieces not yet sent, in send order. Each piece is removed as it is handed out.
        /// </summary>
        private List<ISyncronizableExecutableCommandBase> dividedSyncWrapperCommands = null;

        /// <summary>
        /// Pieces sent but not yet answered, oldest first. A response always clears the first
        /// entry.
        /// </summary>
        private List<IExecutableCommand> txSubCommandsWaitingForRX = new List<IExecutableCommand>();

        private bool split = false;

        /// <summary>
        /// An empty ID, unlike the other intents, which each report a command code.
        /// </summary>
        public override string UniqueCommandID => string.Empty;

        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            // Dynamixel takes the whole wrapper in one command and expects no response, so both
            // flags are set.
            if( communicationType == SerialCommunicationType.Dynamixel)
            {
                rxComplete = true;
                txComplete = true;

                return syncWrapperCommand;
            }

            if (!split)
            {
                // Split happens only once, using the link's maximum command length, so every piece
                // fits in one transmission.
                dividedSyncWrapperCommands = syncWrapperCommand.Split(commandConfiguration.MaxCommandLength());
                split = true;
            }

            // Each call hands out one piece and marks it sent but unanswered. Clearing rxComplete
            // lets HandleResponse accept the reply for it.
            if (dividedSyncWrapperCommands.Count > 0)
            {
                var command = dividedSyncWrapperCommands[0];
                txSubCommandsWaitingForRX.Add(command);
                dividedSyncWrapperCommands.RemoveAt(0);
                txComplete = true;
                rxComplete = false;
                return command;
            }

            // Null once every piece has been handed out.
            return null;
        }

        /// <summary>
        /// A piece counts as answered once its entry has left the waiting list.
        /// </summary>
        public override bool ExecutableCommandIsRXComplete(IExecutableCommand command)
        {
            return !txSubCommandsWaitingForRX.Contains(command);
        }

        /// <summary>
        /// Ignores responses while nothing is awaited, and ignores any response that is not a
        /// non-empty string.
        /// </summary>
        public override bool HandleResponse(object response, ISerialControllerCallbacks callbacks)
        {
            if (rxComplete)
            {
                return false;
            }

            if (!(response is string))
            {
                return false;
            }
            if ((string)response == string.Empty)
            {
                return false;
            }

            // success reports whether the text is a positive acknowledgement. Anything else leaves
            // every list and flag unchanged.
            CalveVanCommandIntentBasicResponseHandler.ResponseIsReady(response, out var success);

            if (success && txSubCommandsWaitingForRX.Count > 0)
            {
                rxComplete = true;
                // Pieces are assumed to be answered in the order they were sent, so the oldest
                // waiting piece is cleared.
                txSubCommandsWaitingForRX.RemoveAt(0);
                // Example: split into three pieces; after the first reply two are still unsent,
                // txComplete goes back to false, and the next call sends the second piece.
                txComplete = dividedSyncWrapperCommands.Count == 0;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Sends the current serial time to the device and records the same value on the controller.
    /// </summary>
    public class CommandIntent_SyncTime : AbstractBaseCommandIntent
    {
        private const string TIME_SYNC = "tSYN";

        private const string NAME = "Time Sync";

        public override string UniqueCommandID
        {
            get
            {
                return TIME_SYNC;
            }
        }
        public CommandIntent_SyncTime(SerialController controllerToNotifyOnTimeSync)
        {
            this.controllerToNotifyOnTimeSync = controllerToNotifyOnTimeSync;
        }

        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            IExecutableCommand executableCommand = null;
            switch (communicationType)
            {
                case SerialCommunicationType.Serial:
                case SerialCommunicationType.NetworkedSockets:
                case SerialCommunicationType.Relay:
                    // The time is read once, so the value sent and the value recorded on the
                    // controller are identical.
                    long time = SerialTime.Now;
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, TIME_SYNC, time);
                    controllerToNotifyOnTimeSync.SetLastTimeSyncMS(time);
                    break;
                case SerialCommunicationType.Dynamixel:
                    // No time sync is sent on this link, and nothing is awaited.
                    rxComplete = true;
                    break;
                default:
                    break;
            }

            // One-shot on every link.
            txComplete = true;
            return executableCommand;
        }
        
        /// <summary>
        /// Receives SetLastTimeSyncMS with each sync time sent.
        /// </summary>
        private SerialController controllerToNotifyOnTimeSync;
    }

    /// <summary>
    /// Dynamixel-only command that writes the torque-enable register.
    /// </summary>
    public class CommandIntent_ToggleTorque : AbstractBaseDynamixelOnlyCommandIntent
    {
        public const string NAME = "Change Torque State";
        private ISerialHardwareConfiguration hardwareConfiguration;
        private bool on;

        public CommandIntent_ToggleTorque(ISerialHardwareConfiguration hardwareConfiguration, bool on)
        {
            this.hardwareConfiguration = hardwareConfiguration;
            this.on = on;
        }

        override public IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
        {
            // Marked done before the link check, so on any other link the intent finishes without
            // sending.
            txComplete = true;
            if (communicationType == SerialCommunicationType.Dynamixel)
            {
                DynamixelHardwareConfiguration hw = (DynamixelHardwareConfiguration)hardwareConfiguration;
                // Writes 1 for on and 0 for off into the torque address with its data length, and
                // passes the status-return-level address.
                ExecutableCommand_Dynamixel command = new ExecutableCommand_Dynamixel(NAME,
                    this,
                    hw.Id,
                    hw.Protocol,
                    hw.ControlTable.torque,
                    hw.ControlTable.torqueDataLength,
                        (uint)(on ? 1 : 0)) { statusReturnLevelAddress = hw.ControlTable.statusReturnLevel };
                return command;
            }
            return null;
        }
    }
}
