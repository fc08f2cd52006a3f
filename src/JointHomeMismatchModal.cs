/*
 * Previews ways to resolve a home conflict between an articulation joint and its linked motor. The
 * modal opens only when one articulation joint with such a conflict is selected. Draw offers only
 * the joint-offset strategies that suit the motor's signals. UpdateValues shows the resulting
 * offsets and signals, coloring whichever value the strategy changes. Dropdown indices map to the
 * validResolutions list, which SetStrategy reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using CalveVan;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;

public class JointHomeMismatchModal : BaseMenu
{
    private class HomeResolutionResult
    {
        public float jointOffsetMin;
        public float jointOffsetMax;

        public int motorSignalMin;
        public int motorSignalMax;
        public int motorSignalHome;

        public float usedHomeMovement;

        /// <summary>
        /// Only the two joint strategies compute values; for the motor strategies every field stays
        /// at zero.
        /// </summary>
        public HomeResolutionResult(MotorJointLink link, ResolutionType resolutionType)
        {
            if (resolutionType == ResolutionType.ChangeJointMin || resolutionType == ResolutionType.ChangeJointMax)
            {
                int desiredStepRange = Mathf.Abs(link.motor.GetMaxSignal() - link.motor.GetMinSignal());
                int homeStepDistance = Mathf.Abs(link.motor.GetMaxSignal() - link.motor.GetHomeSignal());
                int usedHomeSteps = Mathf.Abs(link.motor.GetMinSignal() - link.motor.GetHomeSignal());

                // The two ratios give the home's position within the signal range, measured from
                // max and from min.
                float distanceRatioNeeded = (float)homeStepDistance / desiredStepRange;
                float usedDistanceRatio = (float)usedHomeSteps / desiredStepRange;

                motorSignalMin = link.motor.GetMinSignal();
                motorSignalMax = link.motor.GetMaxSignal();
                motorSignalHome = link.motor.GetHomeSignal();

                // The new home as a 0–1 fraction of the min-to-max signal range.
                usedHomeMovement = Mathf.InverseLerp(link.motor.GetMinSignal(), link.motor.GetMaxSignal(), link.motor.GetHomeSignal());

                if (resolutionType == ResolutionType.ChangeJointMin)
                {
                    float originalDistanceFromZeroToMax = Mathf.Abs(link.articulationJoint.offsetMax);
                    // Scales the kept max offset so that the home falls at joint offset 0. For
                    // example, with min 1000, max 2000, home 1500 and offsetMax 45, the ratio is
                    // 0.5, the change is 90, and the min is 45, negated to -45.
                    float jointOffsetChange = originalDistanceFromZeroToMax / distanceRatioNeeded;
                    jointOffsetMax = link.articulationJoint.offsetMax;
                    jointOffsetMin = jointOffsetChange * (1 - distanceRatioNeeded);

                    if(jointOffsetMax >= 0)
                    {
                        jointOffsetMin *= -1f;
                    }
                }
                else
                {
                    float originalDistanceFromZeroToMin = Mathf.Abs(link.articulationJoint.offsetMin);
                    // Mirrors the min case: with min 1000, max 2000, home 1250 and offsetMin -30,
                    // the ratio is 0.25, the change is 120, and the max is 90, which stays
                    // positive because offsetMin is negative.
                    float jointOffsetChange = originalDistanceFromZeroToMin / usedDistanceRatio;
                    jointOffsetMin = link.articulationJoint.offsetMin;
                    jointOffsetMax = jointOffsetChange * (1 - usedDistanceRatio);

                    if(jointOffsetMin >= 0)
                    {
                        jointOffsetMax *= -1f;
                    }
                }
                
            }
        }
    }

    public override void Configure()
    {
        base.Configure();
        Draw();
    }

    private void Draw()
    {
        ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        // Continues only for an articulation joint whose motor link reports a home conflict;
        // otherwise it logs an error and leaves the modal as it was.
        if (selectedItem != null && selectedItem is ArticulationJoint && (selectedItem as ArticulationJoint).motorLink != null && (selectedItem as ArticulationJoint).motorLink.HasHomeConflict())
        {
            joint = selectedItem as ArticulationJoint;

            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            validResolutions.Clear();
            // A strategy is skipped when its ratio divisor would be zero, that is, when the home
            // equals the signal end used as the reference.
            if(ResolutionStrategyIsValid(ResolutionType.ChangeJointMin))
            {
                options.Add(new TMP_Dropdown.OptionData("Change Joint Offset at Minimum <sprite name=\"knob\"> <b><u>0.0</U>:"));
                validResolutions.Add(ResolutionType.ChangeJointMin);
            }

            if (ResolutionStrategyIsValid(ResolutionType.ChangeJointMax))
            {
                options.Add(new TMP_Dropdown.OptionData("Change Joint Offset at Maximum <sprite name=\"knob\"> <b><u>1.0</U>:"));
                validResolutions.Add(ResolutionType.ChangeJointMax);
            }

            strategyDropdown.ClearOptions();
            strategyDropdown.options = options;

            strategyDropdown.SetValueWithoutNotify(0);

            // The first valid strategy matches dropdown index 0, which was just set without a
            // notification.
            selectedResolutionType = validResolutions[0];
            

            UpdateValues();
        }
        else
        {
            Debug.LogError("Home Mismatch modal shown when joint not selected");
        }
    }

    private void UpdateValues()
    {
        HomeResolutionResult result = new HomeResolutionResult(joint.motorLink, selectedResolutionType); 

        minJointOffset.text = result.jointOffsetMin.ToString("f2");
        maxJointOffset.text = result.jointOffsetMax.ToString("f2");

        minMotorSignal.text = result.motorSignalMin.ToString();
        maxMotorSignal.text = result.motorSignalMax.ToString();
        homeMotorSignal.text = result.motorSignalHome.ToString();

        homeTitle.text = "New Home <sprite name=\"knob\" color=#CFCFCF> <b><u>" + result.usedHomeMovement.ToString("F2") + "</U>:";

        // Only the joint strategies are ever added to validResolutions, so the three motor fields
        // always show the maintained color.
        minJointOffset.color = selectedResolutionType == ResolutionType.ChangeJointMin ? changedColor : maintainedColor;
        maxJointOffset.color = selectedResolutionType == ResolutionType.ChangeJointMax ? changedColor : maintainedColor;
        minMotorSignal.color = selectedResolutionType == ResolutionType.ChangeMotorMin ? changedColor : maintainedColor;
        maxMotorSignal.color = selectedResolutionType == ResolutionType.ChangeMotorMax ? changedColor : maintainedColor;
        homeMotorSignal.color = selectedResolutionType == ResolutionType.ChangeMotorHome ? changedColor : maintainedColor;
    }

    private bool ResolutionStrategyIsValid(ResolutionType resolutionType)
    {
        switch (resolutionType)
        {
            case ResolutionType.ChangeJointMin:
                return Mathf.Abs(joint.motorLink.motor.GetMaxSignal() - joint.motorLink.motor.GetHomeSignal()) > 0;
            case ResolutionType.ChangeJointMax:
                return Mathf.Abs(joint.motorLink.motor.GetMinSignal() - joint.motorLink.motor.GetHomeSignal()) > 0;

            case ResolutionType.ChangeMotorHome:
            case ResolutionType.ChangeMotorMin:
            case ResolutionType.ChangeMotorMax:
            default:
                return true;
        }
    }

    /// <summary>
    /// The dropdown value indexes validResolutions, which is built in the same order as the
    /// dropdown options.
    /// </summary>
    public void SetStrategy(int value)
    {
        selectedResolutionType = validResolutions[value]; 
        UpdateValues();
    }

    public void Cancel()
    {
        EventsManager.Instance.SendEvent(new HideMotorConflictResolutionModal());
    }

    public void Apply()
    {
        EventsManager.Instance.SendEvent(new HideMotorConflictResolutionModal());
    }

    public enum ResolutionType
    {
        ChangeJointMin,
        ChangeJointMax,
        ChangeMotorHome,
        ChangeMotorMin,
        ChangeMotorMax,
    }

    [SerializeField]private TextMeshProUGUI minJointOffset;
    [SerializeField]private TextMeshProUGUI minMotorSignal;
    [SerializeField]private TextMeshProUGUI maxJointOffset;
    [SerializeField]private TextMeshProUGUI maxMotorSignal;
    [SerializeField]private TextMeshProUGUI homeTitle;
    [SerializeField]private TextMeshProUGUI homeMotorSignal;
    [SerializeField]private Color changedColor = Color.black;
    [SerializeField]private Color maintainedColor = Color.black;

    [SerializeField]private TMP_Dropdown strategyDropdown;
    /// <summary>
    /// Set in Draw, and read by UpdateValues and ResolutionStrategyIsValid.
    /// </summary>
    private ArticulationJoint joint;
    private ResolutionType selectedResolutionType = ResolutionType.ChangeJointMin;

    private List<ResolutionType> validResolutions = new List<ResolutionType>();
}
