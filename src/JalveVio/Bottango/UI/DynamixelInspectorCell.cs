/*
 * Edits one Dynamixel part's model, bus ID and protocol, and, for a custom model, the
 * control-table addresses and data sizes; it also drives an LED test. Configure binds the part,
 * then SetView builds the model dropdown and wires every input. Each handler writes straight into
 * the part's serialized configuration, takes the part out of live mode, sends live-changed events
 * and registers an undo command state. HandleEvent keeps the LED button's interactable state in
 * step with live and controller status, and redraws the model and protocol controls when an undo
 * or redo touches them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using CalveVan;

namespace JalveVio.Bottango.UI
{
    public class DynamixelInspectorCell : BaseMenu
    {
        public StudioIntInputField idInput;

        public JalveVioButton ledButton;
        public TMP_Dropdown modelDropdown;
        public DropDownOptionDisabler modelDisabler;
        public TMP_Dropdown dropdownProtocol;

        public GameObject customControlTableParent;
        public StudioIntInputField customControl_Torque;
        public TMP_Dropdown dropdownSize_Torque;

        public StudioIntInputField customControl_Led;
        public TMP_Dropdown dropdownSize_Led;

        public StudioIntInputField customControl_GoalPosition;
        public TMP_Dropdown dropdownSize_GoalPosition;

        public StudioIntInputField customControl_PresentPosition;
        public TMP_Dropdown dropdownSize_PresentPosition;

        public RectTransform layoutRt;

        /// <summary>
        /// Map model rows of the dropdown to control tables and back. Only real model rows are
        /// keys, so series headers, the separator and the custom row have no entry. OnModelSelected
        /// relies on that to treat any unmapped row as the custom choice.
        /// </summary>
        Dictionary<int, DynamixelControlTable> indexToModel = new Dictionary<int, DynamixelControlTable>();
        Dictionary<DynamixelControlTable, int> modelToIndex = new Dictionary<DynamixelControlTable, int>();

        private Dynamixel dynamixel;

        /// <summary>
        /// Row index of the "Custom Control Table" option, which is always the last row.
        /// HandleEvent uses it to reselect that row when an undo restores a custom model.
        /// </summary>
        private int customIndex;

        /// <summary>
        /// The part must be a Dynamixel, because SetView and every handler dereference the cast
        /// result. The base Configure runs before SetView builds the controls.
        /// </summary>
        public void Configure(Part part)
        {
            dynamixel = part as Dynamixel;
            Configure();
            SetView();
        }

        private void SetView()
        {
            // This is null when the part's model name matches no known table, and that null is
            // what selects the custom view further down.
            DynamixelControlTable controlTable = DynamixelModelManager.Instance.GetControlTableForModel(dynamixel.model);

            modelDropdown.ClearOptions();

            List<TMP_Dropdown.OptionData> modelOptions = new List<TMP_Dropdown.OptionData>();
            List<int> seriesHeaderIndexes = new List<int>();
            string currentSeriesName = "";

            int currentIndex = 0;
            int currentSelectedInIndex = -1;
            // Rows follow controlTables order, with a "<series> Series" header inserted whenever
            // the series name changes. For example, A1 and A2 (series A) then B1 (series B) give
            // row 0 "A Series", 1 A1, 2 A2, 3 "B Series", 4 B1, with headers 0 and 3 recorded. A
            // series whose tables are not adjacent gets a second header.
            foreach (DynamixelControlTableDataObject dataObject in DynamixelModelManager.Instance.controlTables)
            {
                DynamixelControlTable table = dataObject.controlTable;
                if (table.seriesName != currentSeriesName)
                {
                    modelOptions.Add(new TMP_Dropdown.OptionData(table.seriesName + " Series"));
                    seriesHeaderIndexes.Add(currentIndex);
                    currentIndex++;
                    currentSeriesName = table.seriesName;
                }

                modelOptions.Add(new TMP_Dropdown.OptionData(table.modelName));
                indexToModel.Add(currentIndex, table);
                modelToIndex.Add(table, currentIndex);
                // The current model is found by comparing model names, not table objects.
                if(controlTable != null && controlTable.modelName == table.modelName)
                {
                    currentSelectedInIndex = currentIndex;
                }
                currentIndex++;
            }

            // In the example, row 5 is the separator, recorded with the headers, and row 6 is
            // "Custom Control Table". Row 6 is selected when no table matched the part's model.
            modelOptions.Add(new TMP_Dropdown.OptionData("--------"));
            seriesHeaderIndexes.Add(currentIndex);
            currentIndex++;
            modelOptions.Add(new TMP_Dropdown.OptionData("Custom Control Table"));
            if(currentSelectedInIndex == -1)
            {
                currentSelectedInIndex = currentIndex;
            }
            // This is the index of the custom row just added (6 in the example).
            customIndex = modelOptions.Count - 1;

            modelDropdown.AddOptions(modelOptions);
            modelDisabler.indexesToDisable = seriesHeaderIndexes;
            // Setting the value without notify raises no value-changed callback, so drawing the
            // view records no model change.
            modelDropdown.SetValueWithoutNotify(currentSelectedInIndex);

            // The custom address panel is shown only when the model has no known table.
            if (controlTable == null)
            {
                customControlTableParent.SetActive(true);
                ConfigCustomControl();
            }
            else
            {
                customControlTableParent.SetActive(false);
                ClearCustomControl();
            }
         

            // idCS is created when editing starts, so it holds the ID from before the edit.
            // holderValue receives each parsed value. Both are captured by the closures below and
            // live for as long as those handlers stay attached.
            DynamixelIdCommandState idCS = null;
            int holderValue = 0;
            idInput.Clear();
            // The field shows Pins[0]. The setter clamps typed values: above 255 becomes 254 and
            // below 0 becomes 0, so 300 stores 254, -5 stores 0, and 255 is kept as is.
            idInput.Configure(() =>
            {
                return dynamixel.Pins[0];
            },
            i => { holderValue = i; if (holderValue > 255) holderValue = 254; if (holderValue < 0) holderValue = 0;},
            () => { return null; },
            (command, i)=>{}
            );

            idInput.OnFocusStart += () =>
            {
                idCS = new DynamixelIdCommandState(((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).ID, dynamixel);
            };

            // A cancelled edit changes nothing, and an edit that leaves the ID equal to the typed
            // value registers no command.
            idInput.OnFocusEnd += () =>
            {
                if (idInput.inputField.wasCanceled)
                    return;
                SerializedDynamixelHardwareConfiguration config = (SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration;
                if (config.ID != holderValue)
                {
                    bool wasLive = dynamixel.live;
                    // The byte cast cannot wrap, because the setter kept holderValue within 0 to
                    // 255.
                    config.ID = (byte)holderValue;

                    // Changing the ID takes the part out of live mode. A live-changed event with
                    // false is always sent, and a second one with the resulting state follows only
                    // when the part had been live.
                    dynamixel.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
                    if (wasLive && !dynamixel.live)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, dynamixel.live));
                    }

                    // The new ID is read back after the write and paired with the old ID captured
                    // at focus start, then the command is registered.
                    idCS.newId = ((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).ID;
                    StudioUndo.Instance.RegisterCommandState(idCS);
                }
            };

            // Protocol is stored 1-based while dropdown rows are 0-based, so protocol 2 shows as
            // row 1.
            dropdownProtocol.SetValueWithoutNotify(((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).Protocol - 1);

            // The LED test is usable only while the part is LiveAndSynced.
            ledButton.desiredInteractableState = dynamixel.GetEffectorStatus() == EffectorStatus.LiveAndSynced;

        }

        private void ClearCustomControl()
        {
            customControl_Torque.Clear();

            customControl_Led.Clear();

            customControl_GoalPosition.Clear();

            customControl_PresentPosition.Clear();
        }

        /// <summary>
        /// Binds one custom-table address field through getter and setter delegates. It uses the
        /// same focus-start and focus-end undo pattern as the ID field, but with a model-changed
        /// command state that is recaptured after the write.
        /// </summary>
        private void ConfigCustomControlInput(StudioIntInputField inputField, Func<int>getVal, Action<int>setval)
        {
            DynamixelModelChangedCommandState cs = null;
            int holderValue = 0;
            // The setter turns a typed 0 into 1, so address 0 is stored as 1; every other value
            // passes through unchanged.
            inputField.Configure(() =>
            {
                return getVal.Invoke();
            },
            i => { holderValue = i; if (holderValue == 0) holderValue = 1; },
            () => { return null; },
            (command, i) => { }
            );

            inputField.OnFocusStart += () =>
            {
                cs = new DynamixelModelChangedCommandState(dynamixel);
            };

            inputField.OnFocusEnd += () =>
            {
                if (inputField.inputField.wasCanceled)
                    return;
                
                // The current value is read through getVal when editing ends, not from a copy
                // taken at focus start.
                if (getVal.Invoke() != holderValue)
                {
                    bool wasLive = dynamixel.live;
                    setval.Invoke(holderValue);

                    dynamixel.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
                    if (wasLive && !dynamixel.live)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, dynamixel.live));
                    }

                    // Recapturing after the write gives the command both the before and after
                    // state of the part.
                    cs.Recapture();
                    StudioUndo.Instance.RegisterCommandState(cs);
                }
            };
        }

        /// <summary>
        /// Removing all listeners first stops repeated configuration from stacking handlers. Each
        /// change builds its own command state before setval and recaptures it after. The dropdown
        /// row number equals the DataLength enum value.
        /// </summary>
        public void ConfigureCustomControlSizeDropdown(TMP_Dropdown dropdown, Func<int> getVal, Action<int> setval)
        {
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.onValueChanged.AddListener((int a) =>
            {
                DynamixelModelChangedCommandState cs = new DynamixelModelChangedCommandState(dynamixel);

                setval.Invoke(dropdown.value);

                cs.Recapture();
                StudioUndo.Instance.RegisterCommandState(cs);

            });

            // The initial row is set without notify, so the listener just added does not fire
            // here.
            dropdown.SetValueWithoutNotify(getVal.Invoke());
        }

        /// <summary>
        /// Binds all four address and data-size pairs of the part's customControlTable.
        /// ClearCustomControl runs first so the fields start from a clean state before they are
        /// bound again.
        /// </summary>
        private void ConfigCustomControl()
        {
            ClearCustomControl();

            ConfigCustomControlInput(
                customControl_Torque,
                () => { return dynamixel.customControlTable.torque; },
                (v) => { dynamixel.customControlTable.torque = (ushort)v; });

            ConfigureCustomControlSizeDropdown(
                dropdownSize_Torque, 
                () => { return (int)dynamixel.customControlTable.torqueDataLength; }, 
                (v) => { dynamixel.customControlTable.torqueDataLength = (ExecutableCommand_Dynamixel.DataLength)v; });

            ConfigCustomControlInput(customControl_Led,
                () => { return dynamixel.customControlTable.led; },
                (v) => { dynamixel.customControlTable.led = (ushort)v; });

            ConfigureCustomControlSizeDropdown(
                dropdownSize_Led,
                () => { return (int)dynamixel.customControlTable.ledDataLength; },
                (v) => { dynamixel.customControlTable.ledDataLength = (ExecutableCommand_Dynamixel.DataLength)v; });

            ConfigCustomControlInput(customControl_GoalPosition,
                () => { return dynamixel.customControlTable.goalPosition; },
                (v) => { dynamixel.customControlTable.goalPosition = (ushort)v; });

            ConfigureCustomControlSizeDropdown(
                dropdownSize_GoalPosition,
                () => { return (int)dynamixel.customControlTable.goalPositionDataLength; },
                (v) => { dynamixel.customControlTable.goalPositionDataLength = (ExecutableCommand_Dynamixel.DataLength)v; });

            ConfigCustomControlInput(customControl_PresentPosition,
                () => { return dynamixel.customControlTable.presentPosition; },
                (v) => { dynamixel.customControlTable.presentPosition = (ushort)v; });

            ConfigureCustomControlSizeDropdown(
                dropdownSize_PresentPosition,
                () => { return (int)dynamixel.customControlTable.presentPositonDataLength; },
                (v) => { dynamixel.customControlTable.presentPositonDataLength = (ExecutableCommand_Dynamixel.DataLength)v; });

            // The layout is rebuilt immediately so the panel, which has just been filled, gets
            // correct sizes in the current frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRt);

        }

        /// <summary>
        /// val is the dropdown row: 0 means protocol 1 and 1 means protocol 2. Protocol 2 is
        /// refused for a known model whose defaultProtocol is 1. The refusal shows a modal, returns
        /// the dropdown to row 0 and records nothing. Custom models and models that default to
        /// protocol 2 accept either protocol.
        /// </summary>
        public void HandleProtocolChanged(int val)
        {

            if(dynamixel.model != "custom" && DynamixelModelManager.Instance.GetControlTableForModel(dynamixel.model) != null && val ==1 && DynamixelModelManager.Instance.GetControlTableForModel(dynamixel.model).defaultProtocol == 1)
            {
                GenericModalData modalData = new GenericModalData("Incompatible Protocol", "The selected Dynamixel Model cannot use protocol 2.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                dropdownProtocol.SetValueWithoutNotify(0);
                return;
            }

            SerializedDynamixelHardwareConfiguration serializedDynamixel = (SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration;
            // The previous protocol is kept for the undo command registered at the end.
            int oldProtocol = serializedDynamixel.Protocol;

            bool wasLive = dynamixel.live;
            serializedDynamixel.Protocol = val + 1;

            dynamixel.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
            if (wasLive && !dynamixel.live)
            {
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, dynamixel.live));
            }

            StudioUndo.Instance.RegisterCommandState(new DynamixelProtocolCommandState(oldProtocol, serializedDynamixel.Protocol, dynamixel));
        }

        /// <summary>
        /// Pressing sends a priority LED-test command with true and releasing sends one with false,
        /// so the LED stays lit while the button is held. Nothing is sent unless the part is
        /// LiveAndSynced.
        /// </summary>
        public void OnLEDDown()
        {
            if (dynamixel.GetEffectorStatus() == EffectorStatus.LiveAndSynced)
            {
                // The hardware configuration is built from the part at the moment of the press, so
                // the current ID and protocol are used.
                dynamixel.serialController.AddPriorityCommand(new CommandIntent_DynamixelTestLED((DynamixelHardwareConfiguration)(dynamixel.GenerateSerialHardwareConfiguration(null)), true));
            }
        }

        public void OnLEDUp()
        {
            if (dynamixel.GetEffectorStatus() == EffectorStatus.LiveAndSynced)
            {
                dynamixel.serialController.AddPriorityCommand(new CommandIntent_DynamixelTestLED((DynamixelHardwareConfiguration)(dynamixel.GenerateSerialHardwareConfiguration(null)), false));
            }
        }

        /// <summary>
        /// The base handler runs first. A live change of this part, a status change of its serial
        /// controller, or any master live-state change each refresh the LED button.
        /// </summary>
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if(baseEvent is UIEvent_EffectorLiveChanged changed)
            {
                if(changed.effector == dynamixel)
                {
                    ledButton.desiredInteractableState = dynamixel.GetEffectorStatus() == EffectorStatus.LiveAndSynced;
                }
            }
            else if (baseEvent is UIEvent_ControllerStatusChanged statusChanged)
            {
                if(statusChanged.serialController == dynamixel.serialController)
                {
                    ledButton.desiredInteractableState = dynamixel.GetEffectorStatus() == EffectorStatus.LiveAndSynced;
                }
            }
            else if (baseEvent is UIEvent_MasterLiveStateChanged masterLiveStateChanged)
            {
                ledButton.desiredInteractableState = dynamixel.GetEffectorStatus() == EffectorStatus.LiveAndSynced;
            }
            else if (baseEvent is UIEvent_UndoStackChanged undoEvent)
            {
                // After an undo or redo the model and protocol controls are redrawn from the
                // data; new commands are not redrawn here.
                if (StudioUndo.CommandStateIsOrContainsType<DynamixelModelChangedCommandState>(undoEvent.commandState))
                {
                    // An Added change is skipped because the handler that registered the command
                    // has already updated these controls.
                    if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        dropdownProtocol.SetValueWithoutNotify(((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).Protocol - 1);

                        if (dynamixel.model == "custom")
                        {
                            modelDropdown.SetValueWithoutNotify(customIndex);
                            customControlTableParent.SetActive(true);
                            ConfigCustomControl();
                        }
                        else
                        {
                            // For a known model the row is looked up through modelToIndex, and the
                            // custom panel is hidden and cleared.
                            modelDropdown.SetValueWithoutNotify(modelToIndex[DynamixelModelManager.Instance.GetControlTableForModel(dynamixel.model)]);
                            customControlTableParent.SetActive(false);
                            ClearCustomControl();
                        }
                    }
                }
                else if (StudioUndo.CommandStateIsOrContainsType<DynamixelProtocolCommandState>(undoEvent.commandState))
                {
                    if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        dropdownProtocol.SetValueWithoutNotify(((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).Protocol - 1);
                    }
                }

            }
        }


        /// <summary>
        /// value is the chosen dropdown row. A mapped row sets that model, drops any custom table
        /// and resets the protocol to the model's default. Any unmapped row switches the part to
        /// "custom" with a new, empty DynamixelControlTable; in the SetView example, row 6 does
        /// this.
        /// </summary>
        public void OnModelSelected(int value)
        {
            // The command state is taken before any change so that undo can restore the previous
            // model, table and protocol.
            DynamixelModelChangedCommandState cs = new DynamixelModelChangedCommandState(dynamixel);

            bool wasLive = dynamixel.live;
            if (indexToModel.ContainsKey(value))
            {
                dynamixel.model = indexToModel[value].modelName;
                dynamixel.customControlTable = null;

                ((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).Protocol = indexToModel[value].defaultProtocol;

                // The protocol dropdown is synced without notify, so its value-changed callback
                // does not run for this reset.
                dropdownProtocol.SetValueWithoutNotify(((SerializedDynamixelHardwareConfiguration)dynamixel.serializedMotorHardwareConfiguration).Protocol - 1);

            }
            else
            {
                dynamixel.model = "custom";
                dynamixel.customControlTable = new DynamixelControlTable();
            }

            // The custom fields are cleared before the custom panel is shown and bound again or
            // hidden.
            ClearCustomControl();

            if (dynamixel.model == "custom")
            {
                customControlTableParent.SetActive(true);
                ConfigCustomControl();
            }
            else
            {
                customControlTableParent.SetActive(false);
            }

            dynamixel.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, false));
            if (wasLive && !dynamixel.live)
            {
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(dynamixel, dynamixel.live));
            }

            // The recapture holds the new model, table and protocol, so one undo step reverts all
            // of them together.
            cs.Recapture();
            StudioUndo.Instance.RegisterCommandState(cs);
        }


    }
}
