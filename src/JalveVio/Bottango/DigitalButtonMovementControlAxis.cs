/*
 * Turns one or two digital buttons into a movement value that travels toward a goal by a bounded
 * step on each read instead of jumping. GetTarget reads the inputs, chooses a goal from the
 * control type, and moves the current value toward it by a step. The step is the min to max range
 * times speed percent times elapsed time. The configuration is replaced wholesale by
 * CreateOrRestoreConfiguration, and the other members only read it.
 */
using System.Collections.Generic;
using UnityEngine;
using static JalveVio.Bottango.DigitalButtomMovementControlAxis_SerializedConfiguration;

namespace JalveVio.Bottango
{
    /// <summary>
    /// Movement from one or two digital buttons; see DigitalButtomMovementControlAxis_SerializedConfiguration.
    /// The position moves toward its goal at the configured speed rather than jumping.
    /// </summary>
    public class DigitalButtonMovementControlAxis : AbstractMovementControlAxis
    {
        DigitalButtomMovementControlAxis_SerializedConfiguration Config { get { return configuration as DigitalButtomMovementControlAxis_SerializedConfiguration; } }

        public override IAnimatableDriverTarget GetTarget(IAnimatableDriver driver)
        {
            var config = Config;
            // A button counts as pressed at 0.5 or above.
            bool first = inputProviders[0].ReadCurrent(null) >= 0.5f;
            // The second button is read only in two-button modes, and only when a second provider
            // exists and is connected. Otherwise it counts as released.
            bool second = config.controlType != ControlType.SingleButtonReturnToNeutral && inputProviders.Count > 1
                && inputProviders[1].Connected() && inputProviders[1].ReadCurrent(null) >= 0.5f;
            // For example, min 0, max 100, speed 50 and a delta of 0.02 give 100 × 0.5 × 0.02 = 1
            // unit per read. Swapping min and max gives the same step because of Abs.
            float step = Mathf.Abs(config.max - config.min) * (config.speed / 100f) * DeltaTime();
            // The second argument is min in single-button mode and neutral in both two-button
            // modes.
            float current = GetStartingMovement(driver, config.controlType == ControlType.SingleButtonReturnToNeutral ? config.min : config.neutral);

            float movement;
            switch (config.controlType)
            {
                case ControlType.TwoButtonReturnToNeutral:
                    // When both buttons or neither are pressed, the goal is neutral. The first
                    // button alone aims at min and the second alone aims at max.
                    float goal = first == second ? config.neutral : (first ? config.min : config.max);
                    movement = Mathf.MoveTowards(current, goal, step);
                    break;
                case ControlType.TwoButtonIncremental:
                    // With both buttons or neither pressed, the value stays where it is, so it
                    // keeps its position between presses.
                    movement = first == second ? current : Mathf.MoveTowards(current, first ? config.min : config.max, step);
                    break;
                default:
                    // This covers single-button mode. Pressed moves toward max and released moves
                    // back toward min. MoveTowards never overshoots the goal.
                    movement = Mathf.MoveTowards(current, first ? config.max : config.min, step);
                    break;
            }
            return MakeTarget(driver, movement);
        }

        public override int GetNumerOfExpectedBindings()
        {
            // Returns the configuration's count of disconnected bindings.
            return Config.GetNumberOfDisconnectedBindings();
        }

        public override List<LiveInputUtilities.ControlValueType> GetControlAxisControlValueType()
        {
            return new List<LiveInputUtilities.ControlValueType> { LiveInputUtilities.ControlValueType.Digital };
        }

        public override void CreateOrRestoreConfiguration(ILiveControlAxisSerializedConfiguration configuration)
        {
            // A null configuration, or one of another type, is replaced by a new default one.
            this.configuration = configuration as DigitalButtomMovementControlAxis_SerializedConfiguration ?? new DigitalButtomMovementControlAxis_SerializedConfiguration();
        }

        public override bool IsIncremental()
        {
            return Config.controlType == ControlType.TwoButtonIncremental;
        }
    }
}
