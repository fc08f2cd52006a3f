/*
 * Shows and edits a controller's curve playback settings, which live in its shared serial API
 * metadata, or only the Dynamixel JIT rate for Dynamixel controllers. Configure stores the
 * controller and looks up its metadata once, then Draw uses the communication type and curve
 * strategy to choose which rows are visible and binds each integer field to getter, setter and
 * undo lambdas. Toggle and dropdown handlers write the metadata directly and register an undo
 * command built from the old and new values. Settings that move away from their defaults raise a
 * warning modal, and most edits also stop the controller. HandleEvent redraws when this
 * controller's modules or connection type change, and it resyncs the precision dropdown after undo
 * or redo.
 */
using CalveVan;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

/// <summary>
/// UI for setting the curve playback strategy on a controller
/// </summary>
public class HardwareMenuDriverDetails_Advanced_CurveHandling : MonoBehaviour, IHardwareMenuDriverDetailsSection, IEventResponder
{
    /// <summary>
    /// Each "Parent" GameObject is one visible row; Draw and the strategy and precision handlers
    /// show or hide whole rows through these parents.
    /// </summary>
    [SerializeField] private GameObject curveStrategyParent;
    [SerializeField] private TMP_Dropdown curveStrategyDropdown;
    [SerializeField] private GameObject maxMotorRangeParent;
    [SerializeField] private TextMeshProUGUI maxMotorRangeText;
    [SerializeField] private GameObject signalPrecisionParent;
    [SerializeField] private TMP_Dropdown signalPrecisionDropdown;
    [SerializeField] private GameObject intMaxParent;
    [SerializeField] private StudioIntInputField intMaxInputField;
    [SerializeField] private GameObject jitHzParent;
    [SerializeField] private StudioIntInputField inputJitHz;
    [SerializeField] private GameObject curveBufferParent;
    [SerializeField] private TextMeshProUGUI curveBufferText;
    [SerializeField] private GameObject curveLeadParent;
    [SerializeField] private StudioIntInputField inputLeadBuffer;
    [SerializeField] private GameObject allowInstantParent;
    [SerializeField] private JalveVioToggle allowInstantToggle;
    [SerializeField] private GameObject offsetByTimeParent;
    [SerializeField] private JalveVioToggle offsetBySyncTimeToggle;
    [SerializeField] private GameObject includeJITTimestampParent;
    [SerializeField] private JalveVioToggle includeJITTimestampToggle;
    [SerializeField] private GameObject allowSerialSyncParent;
    [SerializeField] private TextMeshProUGUI allowSerialSyncText;
    [SerializeField] private GameObject dynamixelInstantHzParent;
    [SerializeField] private StudioIntInputField dynamixelInstantHzInput;
    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// Set only by Configure; Draw and every handler dereference it, so Configure must run before
    /// any of them.
    /// </summary>
    private SerialControllerMetaData selectedMetaData;
    private SerialController selectedController;
    public void Configure(SerialController selectedController)
    {
        // In a Bolt project the section is still drawn, but the canvas group makes all of its
        // controls non-interactive.
        if (ProjectDefaults.Instance.BoltProject)
        {
            canvasGroup.interactable = false;
        }
        this.selectedController = selectedController;
        // The metadata object is fetched only here, and every later read and write in this class
        // goes to this same instance.
        selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);
        
        Draw();
    }

    /// <summary>
    /// Only the three serial integer fields are paused; the Dynamixel Hz input is not touched here.
    /// </summary>
    public void Pause()
    {
        intMaxInputField.paused = true;
        inputJitHz.paused = true;
        inputLeadBuffer.paused = true;
    }
    
    public void Resume()
    {
        intMaxInputField.paused = false;
        inputJitHz.paused = false;
        inputLeadBuffer.paused = false;
    }

    public void Draw()
    {
        // Communication types outside the four listed cases match no case, so Draw changes nothing
        // for them.
        switch (selectedMetaData.communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                
                curveStrategyParent.SetActive(true);
                // SetValueWithoutNotify keeps redrawing from firing HandleCurveStrategyChanged,
                // which would register an undo entry and stop the controller.
                curveStrategyDropdown.SetValueWithoutNotify((int)selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy);

                maxMotorRangeParent.SetActive(true);
                // Read-only display: a signal range of 0 shows "16 Bit" and any other value shows
                // "32 Bit".
                maxMotorRangeText.text = (int)selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.signalRange == 0 ? "16 Bit" : "32 Bit";
                
                signalPrecisionParent.SetActive(true);
                signalPrecisionDropdown.SetValueWithoutNotify((int)selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision);
                
                // The field is cleared and then rebound with a getter, a setter, a factory for the
                // undo command state, and a callback that writes the entered int into that state's
                // newMax.
                intMaxInputField.Clear();
                intMaxInputField.Configure(
                    () => selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax,
                    x => selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax = x,
                    () => new ControllerInMaxChangedCommandState(selectedController),
                    (x, i) =>
                    {
                        (x as ControllerInMaxChangedCommandState).newMax = i;
                    });
                    
                // When editing ends, the controller is stopped, and any value other than 8192 also
                // raises the warning; for example, 4096 stops and warns, while 8192 only stops.
                intMaxInputField.OnFocusEnd += () =>
                {
                    SerialCommsManager.Instance.StopController(selectedController);
                    if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.compressedIntMax != 8192)
                    {
                        ShowBreakingWarning();
                    }
                };
                
                // The int max row is shown only for Default precision;
                // HandleDriverSignalPrecisionChanged applies the same test after a change.
                intMaxParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision == DriverSignalPrecision.Default);
                
                inputJitHz.Clear();
                inputJitHz.Configure(
                    () => selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.targetInstantHz,
                    x =>
                    {
                        // Zero or negative rates are stored as 1; for example, entering -5 saves
                        // 1.
                        if (x <= 0)
                        {
                            x = 1;
                        }
                        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.targetInstantHz = x;
                    },
                    () => new ControllerJITHzChangedCommandState(selectedController),
                    (x, i) =>
                    {
                        (x as ControllerJITHzChangedCommandState).newHz = i;
                    });
                inputJitHz.OnFocusEnd += () =>
                {
                    SerialCommsManager.Instance.StopController(selectedController);
                };
                
                // The JIT Hz and timestamp rows appear only under JITInstant, and the buffer and
                // lead rows only under Precached; HandleCurveStrategyChanged repeats these four
                // tests.
                jitHzParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.JITInstant);
                includeJITTimestampParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.JITInstant);

                curveBufferParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.Precached);
                curveBufferText.text = selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curvesBufferSize.ToString();

                inputLeadBuffer.Clear();
                inputLeadBuffer.Configure(
                    () => selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS,
                    x =>
                    {
                        // Negative lead times are stored as 0, and on focus end any value other
                        // than 1000 raises the warning.
                        if (x < 0)
                        {
                            x = 0;
                        }
                        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS = x;
                    },
                    () => new ControllerCurveLeadTimeChangedCommandState(selectedController),
                    (x, i) =>
                    {
                        (x as ControllerCurveLeadTimeChangedCommandState).newLeadTime = i;
                    });
                inputLeadBuffer.OnFocusEnd += () =>
                {
                    SerialCommsManager.Instance.StopController(selectedController);
                    if (selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.MaxCurveLeadTimeMS != 1000)
                    {
                        ShowBreakingWarning();
                    }
                };
                curveLeadParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.Precached);
                
                allowInstantParent.SetActive(true);
                allowInstantToggle.SetState(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.allowInstant, false);

                offsetByTimeParent.SetActive(true);
                offsetBySyncTimeToggle.SetState(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.offsetBySyncTime, false);
                
                includeJITTimestampParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.JITInstant);
                includeJITTimestampToggle.SetState(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.includeJITTimeStamps, false);
                
                allowSerialSyncParent.SetActive(true);
                allowSerialSyncText.text = selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.allowSyncCurves ? "Enabled" : "Disabled";
                
                // Serial-family types clear the Dynamixel Hz field and hide its row.
                dynamixelInstantHzInput.Clear();
                dynamixelInstantHzParent.SetActive(false);
                
                break;
            
            // Dynamixel hides every serial row and clears their integer fields, so only the
            // Dynamixel Hz input stays visible.
            case SerialCommunicationType.Dynamixel:

                intMaxInputField.Clear();
                intMaxParent.SetActive(false);
                
                inputJitHz.Clear();
                jitHzParent.SetActive(false);
                
                includeJITTimestampParent.SetActive(false);
                
                curveBufferParent.SetActive(false);

                inputLeadBuffer.Clear();
                curveLeadParent.SetActive(false);
                
                allowInstantParent.SetActive(false);
                
                offsetByTimeParent.SetActive(false);
                
                maxMotorRangeParent.SetActive(false);
                
                signalPrecisionParent.SetActive(false);
                
                curveStrategyParent.SetActive(false);

                allowSerialSyncParent.SetActive(false);

                dynamixelInstantHzParent.SetActive(true);
                // If the metadata is not Dynamixel metadata, the getter returns 0 and the setter
                // drops the write; otherwise values below 1 are raised to 1, so 0 is saved as 1.
                dynamixelInstantHzInput.Configure(
                    () => selectedMetaData.communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData ? (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).JITHz : 0,
                    x =>
                    {
                        if (!(selectedMetaData.communicationTypeMetaData is SerialCommunicationType_Dynamixel_MetaData))
                        {
                            return;
                        }
                        if (x < 1)
                        {
                            x = 1;
                        }
                        (selectedMetaData.communicationTypeMetaData as SerialCommunicationType_Dynamixel_MetaData).JITHz = x;
                    },
                    () => new ControllerDynamixelHzChangedCommandState(selectedController),
                    (x, i) =>
                    {
                        (x as ControllerDynamixelHzChangedCommandState).newHz = i;
                    });
                dynamixelInstantHzInput.OnFocusEnd += () =>
                {
                    SerialCommsManager.Instance.StopController(selectedController);
                };
                
                break;
        }
    }

    /// <summary>
    /// The warning appears when instant moves are turned off, and the command state is built before
    /// the assignment so that it captures the previous value for undo.
    /// </summary>
    public void HandleAllowInstant(bool on)
    {
        if (!on)
        {
            ShowBreakingWarning();
        }
        var commandState = new ControllerAllowInstantChangedCommandState(selectedController, selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.allowInstant, on);
        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.allowInstant = on;
        StudioUndo.Instance.RegisterCommandState(commandState);
    }

    /// <summary>
    /// Follows the same capture-then-assign order as HandleAllowInstant and also warns when the
    /// option is turned off.
    /// </summary>
    public void HandleOffsetTimeToggle(bool on)
    {
        if (!on)
        {
            ShowBreakingWarning();
        }
        var commandState = new ControllerOffsetCurveTimeChangedCommandState(selectedController, selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.offsetBySyncTime, on);
        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.offsetBySyncTime = on;
        StudioUndo.Instance.RegisterCommandState(commandState);
    }

    /// <summary>
    /// Unlike the two toggles above, this one warns when timestamps are turned on rather than off.
    /// </summary>
    public void HandleJITTimeStamps(bool on)
    {
        if (on)
        {
            ShowBreakingWarning();
        }
        var commandState = new ControllerJITTimeStampsChangedCommandState(selectedController, selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.includeJITTimeStamps, on);
        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.includeJITTimeStamps = on;
        StudioUndo.Instance.RegisterCommandState(commandState);
    }
    
    /// <summary>
    /// The dropdown index is cast straight to DriverSignalPrecision; index 0 is silent and any
    /// other index warns. Afterwards the controller is stopped and only the int max row is
    /// refreshed, without a full redraw.
    /// </summary>
    public void HandleDriverSignalPrecisionChanged(int value)
    {
        var commandState = new ControllerPrecisionChangedCommandState(selectedController, selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision, (DriverSignalPrecision)value);
        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision = (DriverSignalPrecision)value;
        if (value != 0)
        {
            ShowBreakingWarning();
        }
        StudioUndo.Instance.RegisterCommandState(commandState);
        
        SerialCommsManager.Instance.StopController(selectedController);
        intMaxParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision == DriverSignalPrecision.Default);
    }
    
    /// <summary>
    /// The dropdown index is cast straight to DriverCurveStrategy, the four strategy-dependent rows
    /// are re-shown, and the controller is stopped. Any index other than 0 warns, after the undo
    /// entry is registered.
    /// </summary>
    public void HandleCurveStrategyChanged(int value)
    {
        var commandState = new ControllerCurveStrategyChangedCommandState(selectedController, selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy, (DriverCurveStrategy)value);
        selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy = (DriverCurveStrategy)value;
        jitHzParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.JITInstant);
        includeJITTimestampParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.JITInstant);
        curveLeadParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.Precached);
        curveBufferParent.SetActive(selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.curveStrategy == DriverCurveStrategy.Precached);
        SerialCommsManager.Instance.StopController(selectedController);
        
        StudioUndo.Instance.RegisterCommandState(commandState);
        if (value != 0)
        {
            ShowBreakingWarning();
        }
    }

    /// <summary>
    /// The modal is raised by sending an event through EventsManager, with a single acknowledge
    /// button.
    /// </summary>
    private void ShowBreakingWarning()
    {
        var modalData = new GenericModalData("WARNING!", "You've selected an option that may be incompatible with the stock Bottango provided driver. You should only select this option if you are using your own Bottango driver, or have made the required modifications to the provided driver.");
        modalData.buttonOneText = "I Understand";
        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
    }
    /// <summary>
    /// For undo-stack events, only precision changes matter here, and only for change types other
    /// than Added, because for a fresh edit the dropdown already shows the new value.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_UndoStackChanged undoChanged && (undoChanged.commandState is ControllerPrecisionChangedCommandState))
        {
            if (undoChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
            {
                signalPrecisionDropdown.SetValueWithoutNotify((int)selectedMetaData.communicationTypeMetaData.sharedSerialAPIMetadata.driverSignalPrecision);
            }
        }
        else if (baseEvent is UIEvent_ControllerModulesUpdated updatedEvent)
        {
            // Events that concern other controllers are ignored.
            if (updatedEvent.serialController == selectedController)
            {
                Draw();
            }
        }
        else if (baseEvent is UIEvent_DriverConnectionTypeChanged typeChange)
        {
            if (typeChange.controller == selectedController)
            {
                Draw();
            }
        }
    }
}
