/*
 * Shows and edits the settings of a motor's range-offset post-processor. These are a scaler
 * entered through a float field and an inversion toggle, plus read-only labels for the follower's
 * post-processed min and max signal and the leader's signal span. Configure binds the field and
 * toggle to the post-processor. UpdateText recomputes the labels when a scaler edit changes the
 * value, and on signal-change events for this motor while the cell is enabled.
 */
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class MotorPostProcessorCell_OffsetRange : MonoBehaviour, IEventResponder
{
    [SerializeField] StudioFloatInputField rangeScalerInput;
    [SerializeField] TextMeshProUGUI minText;
    [SerializeField] TextMeshProUGUI maxText;
    [SerializeField] TextMeshProUGUI leaderRangeText;
    [SerializeField] JalveVioToggle invertOffsetToggle;
    Motor motor;

    private void OnEnable()
    {
        // Registration follows the enable state, so a disabled cell receives no signal events.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_MotorSignalChanged signalChangedEvent
            && signalChangedEvent.motor == motor
            && motor.postProcessorAsFollower is EffectorRangeOffsetPostProcessor)
        {
            UpdateText();
        }
    }

    internal void Configure(Motor motor)
    {
        this.motor = motor;

        // Captured once. The field callbacks keep using this instance until Configure runs again.
        var offsetRangePostProcessor = motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor;

        // Clearing first drops callbacks left over from a previous motor.
        rangeScalerInput.Clear();
        // Shared by the getter and setter closures, so the labels are redrawn only when a typed
        // value differs from the last one read or set.
        float lastScalerVal = 1;
        rangeScalerInput.Configure(
            () => 
            {
                lastScalerVal = offsetRangePostProcessor.rangeOffsetScaler;
                return offsetRangePostProcessor.rangeOffsetScaler;
            },
            (val) =>
            {
                // Zero is replaced by 1, so typing 0 stores a scaler of 1.
                if(Mathf.Approximately(val, 0))
                    val = 1;

                offsetRangePostProcessor.rangeOffsetScaler = val;


                if (!Mathf.Approximately(lastScalerVal, val))
                {
                    UpdateText();
                }
                lastScalerVal = val;
            },
            () =>
            {
                // No command state is supplied, so scaler edits register no undo state.
                return null;
            },
            (command, val) =>
            {

            });

        invertOffsetToggle.SetState(offsetRangePostProcessor.inverted, false);
        UpdateText(); 
    }

    private void UpdateText()
    {
        var offsetRangePostProcessor = motor.postProcessorAsFollower as EffectorRangeOffsetPostProcessor;
        if(offsetRangePostProcessor == null)
        {
            minText.text = "--";
            maxText.text = "--";
            leaderRangeText.text = "--";
            return;
        }

        var additionRange = offsetRangePostProcessor.GetRangeReductionAdditionMinMax();
        var totalPostRange = offsetRangePostProcessor.GetFullPostProcessedRangeOfFollowerSignal();
        // Each label shows the motor's own limit and the addition range in smaller text, then the
        // post-processed limit. For example, a min signal of 1000, an addition x of -200 and a
        // post range x of 800 read "(1000 - 200) 800".
        minText.text = $"<size=75%>({motor.GetMinSignal()} - {Mathf.Abs(additionRange.x)})</size> {totalPostRange.x}";
        maxText.text = $"<size=75%>({motor.GetMaxSignal()} + {additionRange.y})</size> {totalPostRange.y}";

        leaderRangeText.text = (offsetRangePostProcessor.Leader as Motor).GetSignalSizeDelta().ToString();
    }
}
