/*
 * Edits a stepper's wiring and auto-sync settings. The connection dropdown swaps the stepper's
 * serialized hardware configuration between a step/dir layout with two pins and a clockwise level,
 * and a four-pin layout. The matching input group is shown and bound to the new object. Each pin
 * field holds typed values in a local clamped to 255, and commits at focus end through a command
 * state created at focus start, captured after the change and registered with StudioUndo. Changing
 * pins or layout takes the stepper out of live mode and broadcasts UIEvent_EffectorLiveChanged.
 * When undo or redo changes the hardware configuration, HandleEvent clears and rebuilds the view
 * from the restored configuration.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class StepperConnectionCell :  BaseMenu
{
    #region Inspector Variables

    /// <summary>
    /// Index 0 is step/dir and index 1 is four-pin, as SetView and ChangeConnectionType map them.
    /// </summary>
    [SerializeField]
    public TMP_Dropdown connectionTypeDropdown = default;
    [SerializeField]
    public GameObject pinParent = default;

    [SerializeField]
    public GameObject stepDirParent = default;
    //pin
    [SerializeField]
    public StudioIntInputField pinAPos = default;
    [SerializeField]
    public StudioIntInputField pinANeg = default;
    [SerializeField]
    public StudioIntInputField pinBPos = default;
    [SerializeField]
    public StudioIntInputField pinBNeg = default;
    //step dir
    [SerializeField]
    public StudioIntInputField pinStep = default;
    [SerializeField]
    public StudioIntInputField pinDir = default;

    [SerializeField]
    public TMP_Dropdown clockwiseIsLow = default;

    [SerializeField]
    public TMP_Dropdown stepperAutoSyncDropdown = default;

    #endregion

    #region Private Variables
    /// <summary>
    /// Set by Configure; every handler reads its current serializedMotorHardwareConfiguration
    /// rather than keeping the object.
    /// </summary>
    private Stepper stepper;

    /// <summary>
    /// One slot shared by all pin fields, the layout change and the clockwise change; each edit
    /// start replaces it, so it always refers to the latest edit.
    /// </summary>
    private MotorHardwareConfigurationChangedCommandState configCommandState;

    #endregion

    #region Public Functions
    /// <summary>
    /// Precondition: part must be a Stepper, because SetView dereferences the cast result.
    /// </summary>
    public void Configure(Part part)
    {
        stepper = part as Stepper;

        base.Configure();

        SetView();    
    }

    /// <summary>
    /// Shows the group for the stepper's current layout type, binds its fields and syncs both
    /// dropdowns without notify so no change handlers fire. A configuration of neither type leaves
    /// the groups and connection dropdown as they are.
    /// </summary>
    private void SetView()
    {
        if(stepper.serializedMotorHardwareConfiguration is SerializedPinStepperHardwareConfiguration)
        {
            pinParent.SetActive(true);
            stepDirParent.SetActive(false);
            ConfigPinStepper();
            connectionTypeDropdown.SetValueWithoutNotify(1);
        }
        else if(stepper.serializedMotorHardwareConfiguration is SerializedStepDirStepperHardwareConfiguration)
        {
            pinParent.SetActive(false);
            stepDirParent.SetActive(true);
            ConfigStepDirStepper();
            connectionTypeDropdown.SetValueWithoutNotify(0);
        }

        // Enum to dropdown index; for example, CounterClockwise selects index 2.
        switch (stepper.validAutoSync)
        {
            case Stepper.ValidAutoSync.Both:
                stepperAutoSyncDropdown.SetValueWithoutNotify(0);
                break;
            case Stepper.ValidAutoSync.Clockwise:
                stepperAutoSyncDropdown.SetValueWithoutNotify(1);
                break;
            case Stepper.ValidAutoSync.CounterClockwise:
                stepperAutoSyncDropdown.SetValueWithoutNotify(2);
                break;
            case Stepper.ValidAutoSync.None:
                stepperAutoSyncDropdown.SetValueWithoutNotify(3);
                break;
        }
    }

    /// <summary>
    /// Replaces the hardware configuration only when the chosen layout differs from the current
    /// one. Example: picking index 1 while step/dir is active builds a four-pin config on pins 0 to
    /// 3 and keeps the old step limits and max speed. Picking the active layout, or any index other
    /// than 0 or 1, does nothing.
    /// </summary>
    public void ChangeConnectionType(int type)
    {
        SerializedStepperHardwareConfiguration newConfig = null;
        switch (type)
        {
            case 0:
                if (!(stepper.serializedMotorHardwareConfiguration is SerializedStepDirStepperHardwareConfiguration))
                {
                    // Made before the old configuration is replaced; Capture is called only after
                    // the swap.
                    configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
                    pinParent.SetActive(false);
                    // Clears the field contents before they are rebound to the new configuration.
                    ClearAll();
                    // A fresh step/dir layout starts with step on pin 0, dir on pin 1 and
                    // clockwise low.
                    newConfig = new SerializedStepDirStepperHardwareConfiguration();
                    (newConfig as SerializedStepDirStepperHardwareConfiguration).StepPin = 0;
                    (newConfig as SerializedStepDirStepperHardwareConfiguration).DirPin = 1;
                    (newConfig as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow = true;
                }
                break;
            case 1:
                if (!(stepper.serializedMotorHardwareConfiguration is SerializedPinStepperHardwareConfiguration))
                {
                    configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
                    stepDirParent.SetActive(false);
                    ClearAll();
                    // A fresh four-pin layout uses pins 0, 1, 2 and 3 in order.
                    newConfig = new SerializedPinStepperHardwareConfiguration();
                    (newConfig as SerializedPinStepperHardwareConfiguration).Pin0 = 0;
                    (newConfig as SerializedPinStepperHardwareConfiguration).Pin1 = 1;
                    (newConfig as SerializedPinStepperHardwareConfiguration).Pin2 = 2;
                    (newConfig as SerializedPinStepperHardwareConfiguration).Pin3 = 3;
                }
                break;
        }

        if(newConfig != null)
        {
            // The limits are read from the old object before the swap; both layout types go
            // through the shared stepper base type, so the casts hold either way.
            newConfig.MaxClockSteps = (stepper.serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxClockSteps;
            newConfig.MaxCounterSteps = (stepper.serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxCounterSteps;
            newConfig.MaxSpeed = stepper.serializedMotorHardwareConfiguration.MaxSpeed;
            // After the swap, the stepper is taken out of live mode and listeners are told.
            stepper.serializedMotorHardwareConfiguration = newConfig;
            stepper.SetLive(false);

            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));

            // Shows the group hidden above and binds its fields to the new object.
            switch (type)
            {
                case 0:
                    stepDirParent.SetActive(true);
                    ConfigStepDirStepper();
                    break;
                case 1:
                    pinParent.SetActive(true);
                    ConfigPinStepper();
                    break;
            }
            // Capture runs after the swap and rebinding, then the whole layout change is
            // registered as one undo entry.
            configCommandState.Capture();
            StudioUndo.Instance.RegisterCommandState(configCommandState);
        }
    }

    /// <summary>
    /// Precondition: the current configuration is step/dir. Index 0 sets ClockwiseIsLow and index 1
    /// clears it; choosing the current state registers nothing.
    /// </summary>
    public void ChangeClockwiseSignalOnStepDir(int val)
    {
        if (val == 0 && !(stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow)
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
            (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow = true;
            configCommandState.Capture();
            StudioUndo.Instance.RegisterCommandState(configCommandState);
        }
        else if (val == 1 && (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow)
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
            (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow = false;
            configCommandState.Capture();
            StudioUndo.Instance.RegisterCommandState(configCommandState);
        }
    }

    /// <summary>
    /// Binds the step and dir fields. Each getter reads the live config; each setter only fills a
    /// local buffer. Focus start opens a command state, and focus end writes the buffer if it
    /// differs, captures it and registers it.
    /// </summary>
    private void ConfigStepDirStepper()
    {
        // Buffer for the step field, filled by the setter below.
        int stepPinHolderVal = 0;
        pinStep.Configure(()=>
        {
            return (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).StepPin;
        },
        (int val)=> 
        {
            stepPinHolderVal = val;
            // Clamp: 300 becomes 255; values at or below 255 pass through unchanged.
            if (stepPinHolderVal > 255)
            {
                stepPinHolderVal = 255;
            }
        },
        () =>
        {
            return null;
        },
        (ICommandState command, int val)=>
        {
            return;
        });

        pinStep.OnFocusStart += () =>
        {
            // Opened when editing begins, so Capture at focus end completes this edit's entry.
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
        };
        pinStep.OnFocusEnd += () =>
        {
            // Cancel leaves the configuration untouched and registers nothing.
            if (pinStep.inputField.wasCanceled)
            {
                return;
            }

            // Looked up again at commit time because ChangeConnectionType can replace the
            // configuration object after binding.
            SerializedStepDirStepperHardwareConfiguration config = (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration);
            if (config.StepPin != stepPinHolderVal)
            {
                // The first event is sent only if the stepper was live and SetLive turned that
                // off.
                bool wasLive = stepper.live;
                config.StepPin = stepPinHolderVal;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }

                // Capture runs after the pin write and before registration, so the entry holds the
                // new pin.
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));

            }
        };

        // Buffer for the dir field, with the same clamp and commit flow as the step field.
        int dirPinHolderVal = 0;
        pinDir.Configure(() =>
        {
            return (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).DirPin;
        },
        (int val) =>
        {
            dirPinHolderVal = val;
            if (dirPinHolderVal > 255)
            {
                dirPinHolderVal = 255;
            }
        },
        () =>
        {
            return null;
        },
        (ICommandState command, int val) =>
        {
            return;
        });

        pinDir.OnFocusStart += () =>
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
        };

        pinDir.OnFocusEnd += () =>
        {
            if (pinDir.inputField.wasCanceled)
            {
                return;
            }

            SerializedStepDirStepperHardwareConfiguration config = (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration);
            // An unchanged dir pin skips the live change, the event and the undo entry.
            if (config.DirPin != dirPinHolderVal)
            {
                bool wasLive = stepper.live;
                config.DirPin = dirPinHolderVal;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }

                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        // The clockwise dropdown is synced without notify so ChangeClockwiseSignalOnStepDir does
        // not run.
        clockwiseIsLow.SetValueWithoutNotify((stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow ? 0 : 1);
    }

    /// <summary>
    /// Maps the dropdown index to ValidAutoSync, then broadcasts
    /// UIEvent_StepperAutoSyncValidDirectionChanged and registers an undo entry. Any other index
    /// leaves validAutoSync as it was.
    /// </summary>
    public void HandleStepperAutoSyncDirectionDropdown(int value)
    {
        // Built before the change; newValidDirection is set after it.
        StepperAutoSyncValidChangedCommandState cs = new StepperAutoSyncValidChangedCommandState(stepper);

        switch (value)
        {
            case 0:
                stepper.validAutoSync = Stepper.ValidAutoSync.Both;
                break;
            case 1:
                stepper.validAutoSync = Stepper.ValidAutoSync.Clockwise;
                break;
            case 2:
                stepper.validAutoSync = Stepper.ValidAutoSync.CounterClockwise;
                break;
            case 3:
                stepper.validAutoSync = Stepper.ValidAutoSync.None;
                break;
        }
        cs.newValidDirection = stepper.validAutoSync;
        // Listeners are notified before the undo entry is registered.
        EventsManager.Instance.SendEvent(new UIEvent_StepperAutoSyncValidDirectionChanged(stepper));
        StudioUndo.Instance.RegisterCommandState(cs);
    }


    #endregion

    #region Private Functions

    /// <summary>
    /// Binds the four pin fields: pinAPos to Pin0, pinANeg to Pin1, pinBPos to Pin2 and pinBNeg to
    /// Pin3. Each field follows the same flow as the step/dir fields.
    /// </summary>
    private void ConfigPinStepper()
    {
        // Buffer for Pin0, clamped to 255 by the setter.
        int pin0HolderVal = 0;
        pinAPos.Configure(() =>
        {
            return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin0;
        },
        (int val) =>
        {
            pin0HolderVal = val;
            if (pin0HolderVal > 255)
            {
                pin0HolderVal = 255;
            }
        },
        () =>
        {
            return null;
        },
        (ICommandState command, int val) =>
        {
            return;
        });

        pinAPos.OnFocusStart += () =>
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
        };

        pinAPos.OnFocusEnd += () =>
        {
            if (pinAPos.inputField.wasCanceled)
            {
                return;
            }

            // Looked up at commit time, since a layout change swaps the object.
            SerializedPinStepperHardwareConfiguration config = (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration);
            if (config.Pin0 != pin0HolderVal)
            {
                bool wasLive = stepper.live;
                config.Pin0 = pin0HolderVal;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }

                // Captured after the write so the registered entry holds the new Pin0.
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }

        };

        // Buffer for Pin1; for example, typing 400 commits 255.
        int pin1HolderVal = 0;
        pinANeg.Configure(() =>
        {
            return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin1;
        },
        (int val) =>
        {
            pin1HolderVal = val;
            if (pin1HolderVal > 255)
            {
                pin1HolderVal = 255;
            }
        },
        () =>
        {
            return null;
        },
        (ICommandState command, int val) =>
        {
            return;
        });

        pinANeg.OnFocusStart += () =>
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
        };

        pinANeg.OnFocusEnd += () =>
        {
            if (pinANeg.inputField.wasCanceled)
            {
                return;
            }

            SerializedPinStepperHardwareConfiguration config = (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration);
            // Only a changed Pin1 takes the stepper out of live mode and creates an undo entry.
            if (config.Pin1 != pin1HolderVal)
            {
                bool wasLive = stepper.live;
                config.Pin1 = pin1HolderVal;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }

                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        // Buffer for Pin2, clamped the same way.
        int pin2HolderVal = 0;
        pinBPos.Configure(() =>
        {
            return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin2;
        },
        (int val) =>
        {
            pin2HolderVal = val;
            if (pin2HolderVal > 255)
            {
                pin2HolderVal = 255;
            }
        },
        () =>
        {
            return null;
        },
        (ICommandState command, int val) =>
        {
            return;
        });

        pinBPos.OnFocusStart += () =>
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
        };

        pinBPos.OnFocusEnd += () =>
        {
            if (pinBPos.inputField.wasCanceled)
            {
                return;
            }

            SerializedPinStepperHardwareConfiguration config = (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration);
            // Commit for Pin2 follows the Pin0 sequence: write, drop live mode, capture, register.
            if (config.Pin2 != pin2HolderVal)
            {
                bool wasLive = stepper.live;
                config.Pin2 = pin2HolderVal;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }

                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        // Buffer for Pin3, clamped the same way.
        int pin3HolderVal = 0;
        pinBNeg.Configure(() =>
        {
            return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin3;
        },
        (int val) =>
        {
            pin3HolderVal = val;
            if (pin3HolderVal > 255)
            {
                pin3HolderVal = 255;
            }
        },
        () =>
        {
            return null;
        },
        (ICommandState command, int val) =>
        {
            return;
        });

        pinBNeg.OnFocusStart += () =>
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper);
        };

        pinBNeg.OnFocusEnd += () =>
        {
            if (pinBNeg.inputField.wasCanceled)
            {
                return;
            }

            SerializedPinStepperHardwareConfiguration config = (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration);
            // Commit for Pin3; a canceled edit returns before this point.
            if (config.Pin3 != pin3HolderVal)
            {
                bool wasLive = stepper.live;
                config.Pin3 = pin3HolderVal;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }

                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };
    }

    /// <summary>
    /// Clears the contents of all six pin fields, whichever layout is active.
    /// </summary>
    private void ClearAll()
    {
        ClearPin();
        ClearStepDir();
    }

    private void ClearPin()
    {
        pinAPos.Clear();
        pinANeg.Clear();
        pinBPos.Clear();
        pinBNeg.Clear();
    }

    private void ClearStepDir()
    {
        pinStep.Clear();
        pinDir.Clear();
    }

    /// <summary>
    /// Added entries are skipped, since the view already shows this cell's own edits. On undo or
    /// redo of a hardware configuration change, the fields are cleared and SetView rebuilds the
    /// visible group and dropdowns from the restored configuration.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged eventAsUndo = baseEvent as UIEvent_UndoStackChanged;

            if (StudioUndo.CommandStateIsOrContainsType<MotorHardwareConfigurationChangedCommandState>(eventAsUndo.commandState))
            {
                if (eventAsUndo.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    ClearAll();
                    SetView();
                }
            }
        }
    }
    #endregion
}
