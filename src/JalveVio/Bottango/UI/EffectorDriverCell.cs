/*
 * Inspector cell that chooses which serial controller drives the selected effector, sets whether
 * it goes live on launch, and shows or edits its serial identifier. Configure fills the widgets
 * from the part and wires the identifier input field. The public setters SetDriver and
 * SetLiveOnLaunch change the model and register an undoable command state. HandleEvent reads the
 * model again after undo or redo so the widgets match. The identifier edit path passes state
 * between its value-change, focus-start and focus-end handlers through holderSting and
 * identifierCommandState.
 */
using CalveVan;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class EffectorDriverCell : BaseMenu
    {
        [SerializeField]
        private JalveVioToggle liveOnLanuchToggle;

        [SerializeField]
        private TMP_Dropdown driverDropdown;
        /// <summary>
        /// Receives the dropdown indexes of controllers that cannot register this effector;
        /// Configure replaces the list on each call.
        /// </summary>
        [SerializeField]
        private DropDownOptionDisabler driverOptionDisabler;

        [SerializeField]
        private GameObject staticIdentifierGroup;
        [SerializeField]
        private GameObject dynamicIdentifierGroup;

        [SerializeField]
        private TextMeshProUGUI identifierStaticValue;
        [SerializeField]
        private StudioStringInputField dynamicInputField;

        /// <summary>
        /// Set by Configure with an 'as' cast; every other member reads it, so Configure must run
        /// before any widget callback or event.
        /// </summary>
        private EffectorPart effectorPart;

        public void Configure(Part part)
        {
            // Base setup runs before the widgets are filled.
            base.Configure();
            effectorPart = part as EffectorPart;

            // Clearing first keeps a repeated Configure from appending a second copy of every
            // controller.
            driverDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> items = new List<TMP_Dropdown.OptionData>();
            List<int> indexesToDisable = new List<int>();
            // Option i stands for controllers[i], and SetDriver indexes GetAllControllers with the
            // same value. For example, controllers [A, B, C] where B cannot register the effector
            // give options A, B, C with indexesToDisable [1].
            List<SerialController> controllers = SerialCommsManager.Instance.GetAllControllers();
            for (int i = 0; i < controllers.Count; i++)
            {
                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(SerialCommsManager.Instance.GetMetaDataForController(controllers[i]).Name);
                items.Add(optionData);

                if (!SerialCommsManager.Instance.GetMetaDataForController(controllers[i]).CanRegisterEffector(effectorPart))
                {
                    indexesToDisable.Add(i);
                }
            }
            driverDropdown.AddOptions(items);
            driverOptionDisabler.indexesToDisable = indexesToDisable;

            // SetValueWithoutNotify selects the current driver without raising the dropdown's
            // change event. List.IndexOf gives -1 when the effector's controller is not in the
            // list.
            driverDropdown.SetValueWithoutNotify(SerialCommsManager.Instance.GetAllControllers().IndexOf(effectorPart.serialController));

            // Not animated, so the toggle shows the stored state at once when the cell is built.
            liveOnLanuchToggle.SetState(effectorPart.liveOnLaunch, animated: false);

            // A plain Motor that is not a CustomMotor gets a read-only label; every other effector
            // gets the editable field.
            if(effectorPart is Motor && (effectorPart as Motor) is not CustomMotor)
            {
                //static identifier
                dynamicIdentifierGroup.SetActive(false);
                staticIdentifierGroup.SetActive(true);
                // The identifier is shown wrapped in double quotes.
                identifierStaticValue.text = $"\"{effectorPart.GetSerialIdentifier()}\"";
            }
            else
            {
                //dynamic editable identifier
                dynamicIdentifierGroup.SetActive(true);
                staticIdentifierGroup.SetActive(false);
                // The first callback supplies the current identifier and the second receives each
                // edit. The remaining callbacks return null or do nothing, so typing alone never
                // changes the model.
                dynamicInputField.Configure(() => effectorPart.GetSerialIdentifier(),
                    (string s) =>
                    {
                        // Edits are only buffered here and reach the part at focus end. Input
                        // longer than 8 characters is cut, and the field text is rewritten so the
                        // user sees the cut: "ABCDEFGHIJ" becomes "ABCDEFGH".
                        holderSting = s;
                        if(holderSting.Length > 8)
                        {
                            holderSting = holderSting.Substring(0, 8);
                            dynamicInputField.inputField.text = holderSting;
                        }
                    },
                    () => null,
                    (ICommandState command, string s) => { },
                    null);
                // Each edit session builds a fresh command state from the part before it changes;
                // focus end fills in newIdentifier and registers it.
                dynamicInputField.OnFocusStart += () =>
                {
                    if (effectorPart is EventCaster)
                    {
                        identifierCommandState = new EventCasterIdentifierCommandState(effectorPart as EventCaster);

                    }
                    if(effectorPart is CustomMotor)
                    {
                        identifierCommandState = new CustomMotorIdentifierCommandState(effectorPart as CustomMotor);
                    }
                };
                dynamicInputField.OnFocusEnd += () =>
                {
                    // A cancelled edit leaves the model alone and adds no undo entry.
                    if (dynamicInputField.inputField.wasCanceled)
                        return;
                    // Nothing happens when the buffered text equals the current identifier.
                    if (effectorPart.GetSerialIdentifier() != holderSting)
                    {
                        bool wasLive = effectorPart.live;

                        if (effectorPart is EventCaster)
                        {
                            (effectorPart as EventCaster).userSetIdentifier = holderSting;
                            (identifierCommandState as EventCasterIdentifierCommandState).newIdentifier = holderSting;
                            // The command is registered only after the part already holds the new
                            // identifier.
                            StudioUndo.Instance.RegisterCommandState(identifierCommandState);

                        }else if(effectorPart is CustomMotor)
                        {
                            (effectorPart as CustomMotor).IdentifierString = holderSting;
                            (identifierCommandState as CustomMotorIdentifierCommandState).newIdentifier = holderSting;
                            StudioUndo.Instance.RegisterCommandState(identifierCommandState);
                        }

                        // A changed identifier takes the effector off live and broadcasts the
                        // change, whichever subtype took the new value.
                        effectorPart.SetLive(false);
                        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(effectorPart, false));
                    }
                };
            }
        }

        /// <summary>
        /// Shared by the value-change and focus-end handlers set up in Configure.
        /// </summary>
        private string holderSting = string.Empty;
        /// <summary>
        /// Created on focus start and completed and registered on focus end.
        /// </summary>
        private ICommandState identifierCommandState;

        /// <summary>
        /// value is a dropdown index into GetAllControllers. The command state is built before
        /// RegisterWithSerialController runs, so it sees the part while the old controller is still
        /// set.
        /// </summary>
        public void SetDriver(int value)
        {
            SerialController newController = SerialCommsManager.Instance.GetAllControllers()[value];
            EffectorPartDriverChangedCommandState state = new EffectorPartDriverChangedCommandState(effectorPart, newController);

            // The effector goes off live before it moves to the new controller, and the event
            // tells listeners it is no longer live.
            effectorPart.SetLive(false);
            effectorPart.RegisterWithSerialController(newController);

            StudioUndo.Instance.RegisterCommandState(state);

            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(effectorPart, false));
        }

        public void SetLiveOnLaunch(bool value)
        {
            // Built before liveOnLaunch changes. Only the new value is set on it afterwards.
            EffectorLiveOnLaunchCommandState state = new EffectorLiveOnLaunchCommandState(effectorPart);

            effectorPart.liveOnLaunch = value;
            state.newLiveOnLaunch = value;

            StudioUndo.Instance.RegisterCommandState(state);
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);
            if(baseEvent is UIEvent_UndoStackChanged)
            {
                UIEvent_UndoStackChanged undoEvent = baseEvent as UIEvent_UndoStackChanged;
                // After undo or redo, the widgets are set again from the model; new commands are
                // skipped.
                if(undoEvent.commandState is EffectorPartDriverChangedCommandState && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    // Reading the driver back from the model with SetValueWithoutNotify keeps
                    // SetDriver from firing again and adding another undo entry.
                    driverDropdown.SetValueWithoutNotify(SerialCommsManager.Instance.GetAllControllers().IndexOf(effectorPart.serialController));
                }
                if (undoEvent.commandState is EffectorLiveOnLaunchCommandState && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    // Animated here, unlike the initial set in Configure.
                    liveOnLanuchToggle.SetState(effectorPart.liveOnLaunch, animated: true);
                }
            }
            else if(baseEvent is UIEvent_EffectorLiveChanged)
            {
                UIEvent_EffectorLiveChanged effectorLiveEvent = baseEvent as UIEvent_EffectorLiveChanged;
                // The read-only label is read again from GetSerialIdentifier on every live change
                // of this same effector. Editable identifiers are not touched here.
                if (effectorLiveEvent.effector == effectorPart && effectorPart is Motor && (effectorPart as Motor) is not CustomMotor)
                {
                    identifierStaticValue.text = $"\"{effectorPart.GetSerialIdentifier()}\"";
                }
            }
        }
    }
}
