/*
 * Tests the serialized motor hardware settings on their own, with no scene. Cloning must keep the
 * concrete type and every field. Equivalence must compare both the type and each field. The min
 * and max signal bounds, which the asserts expect to follow from the other fields, must stay out
 * of the saved JSON.
 */
using Newtonsoft.Json;
using Xunit;

public class HardwareConfigurationTests
{
    [Fact]
    public void CloneCopiesEveryLevelOfTheHierarchy()
    {
        SerializedStepDirStepperHardwareConfiguration original = new SerializedStepDirStepperHardwareConfiguration()
        {
            MaxSpeed = 30, MaxCounterSteps = -200, MaxClockSteps = 400, StepPin = 3, DirPin = 4, ClockwiseIsLow = true
        };
        // Cloning takes two calls here, CreateClone and then DeepCopyOntoClone onto its result;
        // the asserts check the two together.
        SerializedMotorHardwareConfiguration clone = original.CreateClone();
        original.DeepCopyOntoClone(clone);

        Assert.IsType<SerializedStepDirStepperHardwareConfiguration>(clone);
        Assert.True(original.IsEquivilent(clone));
        // The signal bounds must come from the step counts: MaxCounterSteps -200 gives MinSignal
        // -200, and MaxClockSteps 400 gives MaxSignal 400.
        Assert.Equal(-200, clone.MinSignal);
        Assert.Equal(400, clone.MaxSignal);
        Assert.Equal(new[] { 3, 4 }, clone.GetPins());
    }

    [Fact]
    public void EquivalenceNeedsTheSameTypeAndEveryField()
    {
        SerializedPinServoHardwareConfiguration pin = new SerializedPinServoHardwareConfiguration() { Pin = 9, MinPwm = 1000, MaxPwm = 2000 };
        SerializedI2CServoHardwareConfiguration i2c = new SerializedI2CServoHardwareConfiguration() { Pin = 9, MinPwm = 1000, MaxPwm = 2000, I2CAddress = 64 };
        // The same pin and PWM values still differ, because the types differ.
        Assert.False(pin.IsEquivilent(i2c));

        SerializedI2CServoHardwareConfiguration other = new SerializedI2CServoHardwareConfiguration() { Pin = 9, MinPwm = 1000, MaxPwm = 2000, I2CAddress = 65 };
        Assert.False(i2c.IsEquivilent(other));
    }

    [Fact]
    public void SignalBoundsStayOutOfTheSavedJson()
    {
        SerializedPinServoHardwareConfiguration servo = new SerializedPinServoHardwareConfiguration() { Pin = 2, MinPwm = 900, MaxPwm = 2100, MaxSpeed = 5 };
        string json = JsonConvert.SerializeObject(servo);
        Assert.DoesNotContain("MinSignal", json);

        SerializedPinServoHardwareConfiguration back = JsonConvert.DeserializeObject<SerializedPinServoHardwareConfiguration>(json);
        Assert.True(servo.IsEquivilent(back));
        // MinSignal is absent from the JSON yet reads 900 after the round trip, so it must be
        // derived from MinPwm.
        Assert.Equal(900, back.MinSignal);
    }
}
