/*
 * Edits how a servo is connected: either a direct pin, or an I2C board address plus channel.
 * SetView chooses the panel from the type of the servo's serialized hardware configuration.
 * ChangeConnectionType replaces that configuration with a new one of the other type and carries
 * over the PWM limits and max speed. Each field edit writes the configuration, takes the servo out
 * of live mode, sends live-changed events and registers a
 * MotorHardwareConfigurationChangedCommandState taken at focus start. An undo or redo of such a
 * command rebinds both panels.
 */
using System;
using System.Globalization;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    public class ServoConnectionCell : BaseMenu
    {
        public TMP_Dropdown connectionTypeDropdown;
        public GameObject pinParent;
        public GameObject i2cParent;
        public GameObject i2cWarningParent;

        public StudioIntInputField pinPin;

        public StudioStringInputField i2cAddress;
        public StudioIntInputField i2cPin;

        private Servo servo;

        /// <summary>
        /// Shared by the type change and all three fields; each focus start or type change replaces
        /// it with a snapshot taken before the edit.
        /// </summary>
        private MotorHardwareConfigurationChangedCommandState configCommandState;

        public void Configure(Part part)
        {
            servo = part as Servo;
            Configure();
            SetView();
        }

        /// <summary>
        /// A configuration of any other type leaves both panels and the dropdown as they are.
        /// </summary>
        private void SetView()
        {
            if(servo.serializedMotorHardwareConfiguration is SerializedPinServoHardwareConfiguration)
            {
                pinParent.SetActive(true);
                i2cParent.SetActive(false);

                ConfigPinServo();

                // Dropdown row 0 means pin and row 1 means I2C.
                connectionTypeDropdown.SetValueWithoutNotify(0);
            }
            else if (servo.serializedMotorHardwareConfiguration is SerializedI2CServoHardwareConfiguration)
            {
                pinParent.SetActive(false);
                i2cParent.SetActive(true);

                ConfigI2CServo();

                connectionTypeDropdown.SetValueWithoutNotify(1);
            }
        }

        /// <summary>
        /// Choosing the type already in use, or any row other than 0 or 1, leaves config null, so
        /// nothing changes and nothing is registered. A new pin configuration starts at pin 0; a
        /// new I2C configuration starts at channel 0 and address 64, which displays as "0x40".
        /// </summary>
        public void ChangeConnectionType(int type)
        {
            SerializedServoHardwareConfiguration config = null;

            switch (type)
            {
                case 0:
                    {
                        if (!(servo.serializedMotorHardwareConfiguration is SerializedPinServoHardwareConfiguration))
                        {
                            configCommandState = new MotorHardwareConfigurationChangedCommandState(servo);
                            i2cParent.SetActive(false);
                            ClearI2C();
                            config = new SerializedPinServoHardwareConfiguration();
                            (config as SerializedPinServoHardwareConfiguration).Pin = 0;
                        }
                        break;
                    }
                case 1:
                    {
                        if (!(servo.serializedMotorHardwareConfiguration is SerializedI2CServoHardwareConfiguration))
                        {
                            configCommandState = new MotorHardwareConfigurationChangedCommandState(servo);
                            pinParent.SetActive(false);
                            ClearPin();
                            config = new SerializedI2CServoHardwareConfiguration();
                            (config as SerializedI2CServoHardwareConfiguration).Pin = 0;
                            (config as SerializedI2CServoHardwareConfiguration).I2CAddress = 64;
                        }
                        break;
                    }
            }

            if (config != null)
            {
                // PWM limits and max speed are copied from the old configuration before it is
                // replaced, so switching the type keeps them.
                config.MinPwm = ((SerializedServoHardwareConfiguration)(servo.serializedMotorHardwareConfiguration)).MinPwm;
                config.MaxPwm = ((SerializedServoHardwareConfiguration)(servo.serializedMotorHardwareConfiguration)).MaxPwm;
                config.MaxSpeed = servo.serializedMotorHardwareConfiguration.MaxSpeed;
                servo.serializedMotorHardwareConfiguration = config;

                // Only one live-changed event, with false, is sent here, unlike the field edits
                // below.
                servo.SetLive(false);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, false));
                switch (type)
                {
                    case 0:
                        {
                            pinParent.SetActive(true);
                            ConfigPinServo();
                            break;
                        }
                    case 1:
                        {
                            i2cParent.SetActive(true);
                            ConfigI2CServo();
                            break;
                        }
                }

                // Capturing after the swap gives the command both the old and new configurations.
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
            }
        }

        /// <summary>
        /// Binds the pin field. The setter clamps values above 255 down to 255 and lets every other
        /// value through.
        /// </summary>
        public void ConfigPinServo()
        {
            int holderValue = 0;
            pinPin.Configure(() =>
            {
                return servo.Pins[0];
            },
            i => { holderValue = i; if (holderValue > 255) holderValue = 255; },
            () => { return null; },
            (command, i) => { }
            );

            // The snapshot is taken when editing starts, before any value is written.
            pinPin.OnFocusStart += () =>
            {
                configCommandState = new MotorHardwareConfigurationChangedCommandState(servo);

            };

            pinPin.OnFocusEnd += () =>
            {
                if (pinPin.inputField.wasCanceled)
                    return;

                // The cast assumes the configuration is still the pin type that SetView or
                // ChangeConnectionType installed.
                SerializedPinServoHardwareConfiguration config = (SerializedPinServoHardwareConfiguration)servo.serializedMotorHardwareConfiguration;

                if (config.Pin != holderValue)
                {
                    bool wasLive = servo.live;
                    config.Pin = holderValue;

                    servo.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, false));
                    if (wasLive && !servo.live)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, servo.live));
                    }

                    configCommandState.Capture();
                    StudioUndo.Instance.RegisterCommandState(configCommandState);
                }
            };
        }

        public void ConfigI2CServo()
        {
            // The PCA warning shows only when modules have been set at least once this session,
            // shared metadata exists, and that metadata reports PCA unsupported. In every other
            // case, including when the metadata is absent, the warning is hidden.
            if(SerialCommsManager.Instance.GetMetaDataForController(servo.serialController).ModulesSetAtLeastOnceThisSession &&
                SerialCommsManager.Instance.GetMetaDataForController(servo.serialController).communicationTypeMetaData.sharedSerialAPIMetadata != null && 
                !SerialCommsManager.Instance.GetMetaDataForController(servo.serialController).communicationTypeMetaData.sharedSerialAPIMetadata.pcaSupported)
            {
                i2cWarningParent.SetActive(true);
            }
            else
            {
                i2cWarningParent.SetActive(false);
            }

            // One holderValue is shared by the channel and address closures below; whichever field
            // is being edited overwrites it.
            int holderValue = 0;
            i2cPin.Configure(() =>
            {
                return servo.Pins[0];
            },
            i => { holderValue = i; if (holderValue > 255) holderValue = 255; },
            () => { return null; },
            (command, i) => { }
            );

            i2cPin.OnFocusStart += () =>
            {
                configCommandState = new MotorHardwareConfigurationChangedCommandState(servo);
            };

            i2cPin.OnFocusEnd += () =>
            {
                if (i2cPin.inputField.wasCanceled)
                    return;

                SerializedI2CServoHardwareConfiguration config = (SerializedI2CServoHardwareConfiguration)servo.serializedMotorHardwareConfiguration;

                if (config.Pin != holderValue)
                {
                    bool wasLive = servo.live;
                    config.Pin = holderValue;

                    servo.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, false));
                    if (wasLive && !servo.live)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, servo.live));
                    }

                    configCommandState.Capture();
                    StudioUndo.Instance.RegisterCommandState(configCommandState);
                }
            };

            // The address is shown as "0x" plus uppercase hex, so 64 appears as "0x40". Input is
            // read as decimal first, so "64" gives 64 and "40" gives 40. Anything else is read as
            // hex, which accepts a "0x" prefix, so "0x40" gives 64 and "7F" gives 127. Results
            // above 255 become 255, and text that parses neither way leaves holderValue unchanged.
            i2cAddress.Configure(() =>
            {
                return "0x" +((SerializedI2CServoHardwareConfiguration)servo.serializedMotorHardwareConfiguration).I2CAddress.ToString("X", CultureInfo.InvariantCulture);
            },
            s => {
                int parsedInt;
                if (int.TryParse(s, out parsedInt))
                {
                    holderValue = parsedInt;
                    if (holderValue > 255) { holderValue = 255; }
                }
                else
                {
                    try
                    {
                        int hexInt = Convert.ToInt32(s, 16);
                        holderValue = hexInt;
                        if (holderValue > 255) holderValue = 255;
                    }
                    catch { }
                }
            },
            () => { return null; },
            (command, s) => { }
            );

            i2cAddress.OnFocusStart += () =>
            {
                configCommandState = new MotorHardwareConfigurationChangedCommandState(servo);
            };

            i2cAddress.OnFocusEnd += () =>
            {
                if (i2cAddress.inputField.wasCanceled)
                    return;

                SerializedI2CServoHardwareConfiguration config = (SerializedI2CServoHardwareConfiguration)servo.serializedMotorHardwareConfiguration;

                if (config.I2CAddress != holderValue)
                {
                    bool wasLive = servo.live;
                    config.I2CAddress = holderValue;

                    servo.SetLive(false);
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, false));
                    if (wasLive && !servo.live)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(servo, servo.live));
                    }

                    configCommandState.Capture();
                    StudioUndo.Instance.RegisterCommandState(configCommandState);
                }
            };
        }


        /// <summary>
        /// The base handler runs first, then undo-stack changes are checked.
        /// </summary>
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);
            if (baseEvent is UIEvent_UndoStackChanged undoEvent)
            {
                // Any hardware config change undone or redone rebinds both panels from
                // scratch, since the config type may have changed.
                if (StudioUndo.CommandStateIsOrContainsType<MotorHardwareConfigurationChangedCommandState>(undoEvent.commandState))
                {
                    if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                    {
                        ClearPin();
                        ClearI2C();

                        // SetView picks the panel again from the restored configuration's type and
                        // binds its fields.
                        SetView();
                    }
                }
            }
          
        }

        private void ClearPin()
        {
            pinPin.Clear();
        }

        /// <summary>
        /// Both I2C fields are cleared together, since they belong to the same panel.
        /// </summary>
        private void ClearI2C()
        {
            i2cPin.Clear();
            i2cAddress.Clear();
        }

    }
}
