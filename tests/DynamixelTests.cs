using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using Xunit;

public class DynamixelTests : SceneTest
{
    [Fact]
    public void ANewDynamixelOnItsDefaultModelRegistersWithTorqueOnThenReportsItsPosition()
    {
        StartStudio();
        new SerialControllerCommunicationSwitcherUtil(null).SetDynamixel(SerialCommsManager.Instance.GetDefaultController());
        Dynamixel dynamixel = new Dynamixel();
        PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = dynamixel } }, false, dynamixel);

        // The driver's registration: torque on (XL430-W250: address 64, one byte), then a read of
        // the present position (address 132, four bytes), whose answer is the part's signal.
        ICommandIntent register = dynamixel.GenerateSerialHardwareConfiguration().GetRegisterCommandIntent();
        ExecutableCommand_Dynamixel torque = (ExecutableCommand_Dynamixel)register.GetNextExecutableCommand(SerialCommunicationType.Dynamixel, null, 0);
        Assert.Equal((1, 2, 64, ExecutableCommand_Dynamixel.DataLength.len1, 1u, false), (torque.id, torque.protocol_version, torque.mem_address, torque.dataLength, torque.outData, torque.read));
        ExecutableCommand_Dynamixel position = (ExecutableCommand_Dynamixel)register.GetNextExecutableCommand(SerialCommunicationType.Dynamixel, null, 0);
        Assert.Equal((132, ExecutableCommand_Dynamixel.DataLength.len4, true), (position.mem_address, position.dataLength, position.read));
        Assert.True(register.IsTxComplete);

        SerialCallbacksHandler callbacks = new SerialCallbacksHandler();
        Assert.True(register.HandleResponse(3071, callbacks));
        callbacks.Update();
        Assert.Equal(0.75f, ((MovementDriverTarget)dynamixel.GetAnimatableDriver().GetCurrentTarget()).targetMovement, 2);
    }
}
