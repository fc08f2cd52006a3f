/*
 * Registers a step/dir stepper through the "rSTDir" command. It sends, in order, StepPin, DirPin,
 * ClockwiseIsLow, MaxCounterSteps, MaxClockSteps, MaxSpeed and the starting step offset. A command
 * is built only on the serial, networked and relay links, and txComplete is set after any call.
 */
using CalveVan;
public class CommandIntent_RegisterStepDirStepper :
    AbstractBaseCommandIntent
{
    private const string SERIAL_API_REGISTER_DIR_STEPPER = "rSTDir";

#region public static constant string
    /// <summary>
    /// Display name of this command intent.
    /// </summary>
    public const string NAME = "Register Step Dir Stepper";
#endregion

    private StepDirStepperHardwareConfiguration hardwareConfiguration;

    public override string UniqueCommandID => SERIAL_API_REGISTER_DIR_STEPPER;

    public CommandIntent_RegisterStepDirStepper(StepDirStepperHardwareConfiguration hardwareConfiguration) : 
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
                    // StartStepOffset is invoked at build time, so the offset current then is
                    // sent.
                    executableCommand = new ExecutableCommand_CalveVanAPI(NAME, this, SERIAL_API_REGISTER_DIR_STEPPER, hardwareConfiguration.StepPin, 
                            hardwareConfiguration.DirPin, hardwareConfiguration.ClockwiseIsLow, hardwareConfiguration.MaxCounterSteps, hardwareConfiguration.MaxClockSteps,
                            hardwareConfiguration.MaxSpeed, hardwareConfiguration.StartStepOffset.Invoke());
                }
                break;
        }
        // Set even when the link is unhandled and null is returned.
        txComplete = true;
        return executableCommand;
    }
}
