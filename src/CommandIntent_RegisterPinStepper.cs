/*
 * Registers a four-pin stepper through the "rSTPin" command. It sends, in order, Pin0 to Pin3,
 * MaxCounterSteps, MaxClockSteps, MaxSpeed and the starting step offset. A command is built only
 * on the serial, networked and relay links, and the intent is marked sent after its first call.
 */
using CalveVan;
public class CommandIntent_RegisterPinStepper :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_PIN_STEPPER = "rSTPin";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Pin Stepper";
#endregion

    private PinStepperHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_PIN_STEPPER;

    public CommandIntent_RegisterPinStepper(PinStepperHardwareConfiguration hardwareConfiguration) : 
    base()
    {
        this.hardwareConfiguration = hardwareConfiguration;
    }

    public override IExecutableCommand GetNextExecutableCommand(SerialCommunicationType communicationType, ICommandConfiguration commandConfiguration, long timeInMS)
    {
        IExecutableCommand executableCommand = null;
        switch (communicationType)
        {
            case SerialCommunicationType.Serial:
            case SerialCommunicationType.NetworkedSockets:
            case SerialCommunicationType.Relay:
                {
                    // The pins go out in fixed order, Pin0 to Pin3. StartStepOffset is invoked at
                    // build time, so the offset current then is sent.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_PIN_STEPPER, hardwareConfiguration.Pin0, 
                            hardwareConfiguration.Pin1, hardwareConfiguration.Pin2, hardwareConfiguration.Pin3, hardwareConfiguration.MaxCounterSteps, 
                            hardwareConfiguration.MaxClockSteps, hardwareConfiguration.MaxSpeed, hardwareConfiguration.StartStepOffset.Invoke());
                }
                break;
        }
        // Set even when the link is unhandled and executableCommand stays null.
        txComplete = true;
        return executableCommand;
    }
}
