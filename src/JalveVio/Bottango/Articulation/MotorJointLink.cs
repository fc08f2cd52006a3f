using Newtonsoft.Json;
using System;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// a joint link connects a joint to a motor (or vice versa)
    /// 
    /// it also contains the schema for how that link behaves, whether it can
    /// be inverted, and how to deal with conflicts between the home of the joint
    /// and the home of the motor
    /// </summary>
    public class MotorJointLink
    {
        [JsonProperty(ItemIsReference = true)]
        public ArticulationJoint articulationJoint;
        [JsonProperty(ItemIsReference = true)]
        public Motor motor;
        public ConflictResolutionStrategy conflictResolutionStrategy;
        public enum ConflictResolutionStrategy
        {
            UsePrimaryJointHome,
            UseMotorHome,
        }

        /// <summary>
        /// The link is not registered with either side until RegisterWithJointAndMotor is called.
        /// </summary>
        public MotorJointLink(ArticulationJoint articulationJoint, Motor motor)
        {
            this.articulationJoint = articulationJoint;
            this.motor = motor;
        }

        /// <summary>
        /// Registeres Link to both the Motor and the Joint.
        /// 
        /// After this call, each holds a reference to this MotorJoint.
        /// Some Motors may hold more than one if they are the primary source
        /// for multiple articulationJoints.
        /// </summary>
        public void RegisterWithJointAndMotor()
        {
            motor.AddJointLink(this);
            articulationJoint.AddMotorJointLink(this);
        }

        public void DeregisterWithJointAndMotor()
        {
            motor.RemoveJointLink(this);
            articulationJoint.RemoveJointLink();
        }

        // Needed for serialization
        public MotorJointLink() { }

        /// <summary>
        /// This Joint is considered Home if the:
        /// 
        /// 1) Match. If the joint is in a default position but that position is not 50% of the range
        /// 2) the motor is conflicted by home (example: a 180 Dynamixel and a 150 Joint)
        /// </summary>
        /// <returns></returns>
        public bool HasHomeConflict()
        {
            //Round to 2 zeros past the decimal because EG:  as 50% vs 50.000062% are close enough to not consider the positions
            //as "conflicting" in any practical manner.
            double jointHomeRangeNormalized = Math.Round(Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0.0f), 2);

            double motorHomeRangeNormalized = Math.Round(Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()), 2);

            return jointHomeRangeNormalized != motorHomeRangeNormalized;
        }

        /// <summary>
        /// Every link on a motor defers to the motor's first link, so all joints driven by one
        /// motor share a home.
        /// </summary>
        public float GetHomeMovement()
        {
            //We only use a Normalized Motion for position. 
            //But for position Type Joints, we consider the home normalized posiiton 
            //to be at 50% of the joint range
            if (motor.jointLinks[0] != this)
            {
                return motor.jointLinks[0].GetHomeMovement();
            }
            

            if (HasHomeConflict())
            {
                if(conflictResolutionStrategy == ConflictResolutionStrategy.UseMotorHome)
                {
                    // Example: min 0, max 4095, home 2047 gives about 0.4999.
                    return Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal());
                }
                else
                {
                    return Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0.0f);
                }
            }
            return Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0.0f);
        }

        /// <summary>
        /// Uses the motor's home to change the joint offsets, or the joint's home to change the
        /// motor home signal; steppers always take the first path.
        /// </summary>
        public void Reballance()
        {
            if(conflictResolutionStrategy == ConflictResolutionStrategy.UseMotorHome || motor is Stepper)
            {
                // A zero total signal range makes these divisions produce infinity or NaN.
                int totalMotorMove = Mathf.Abs(motor.GetMaxSignal() - motor.GetMinSignal());
                int motorMoveUpToHome = Mathf.Abs(motor.GetMaxSignal() - motor.GetHomeSignal());
                int motorMoveFromHome = Mathf.Abs(motor.GetMinSignal() - motor.GetHomeSignal());

                float normalizedMaxMotorMove = (float)motorMoveUpToHome / (float)totalMotorMove;
                float normalizedMinMotorMove = (float)motorMoveFromHome / (float)totalMotorMove;

                float offsetMoveDirectionToMaxMove = Mathf.Abs(articulationJoint.offsetMax);
                float offsetMoveDirectionToMinMove = Mathf.Abs(articulationJoint.offsetMin);

                //JOINT AT MAX, HOME OFF TO THE MIN SIDE
                if (normalizedMinMotorMove <= 0f)
                {
                    articulationJoint.ModifyOffset(0f, ArticulationJoint.OffsetType.Minimum);
                }
                //JOINT AT MIN, HOME OFF TO THE MAX SIDE
                else if (normalizedMaxMotorMove <= 0)
                {
                    articulationJoint.ModifyOffset(0f, ArticulationJoint.OffsetType.Maximum);
                }
                //JOINT INFINITELY SMALL (that User intended to)
                else if (offsetMoveDirectionToMinMove <= 0 && offsetMoveDirectionToMaxMove <= 0)
                {
                    return;
                }
                //NO ANTOGONISTIC MOVEMENT POSSIBLE
                else if (offsetMoveDirectionToMinMove <= 0)
                {
                    // Scales the existing max offset by the motor's travel to each side to find
                    // the missing min offset.
                    float motorScale = offsetMoveDirectionToMaxMove / normalizedMaxMotorMove;

                    float offsetMinMove = 1f - normalizedMaxMotorMove;

                    articulationJoint.ModifyOffset(-Mathf.Sign(articulationJoint.offsetMax) * motorScale * offsetMinMove, ArticulationJoint.OffsetType.Minimum);
                }
                //NO GRAVITY USABLE
                else if (offsetMoveDirectionToMaxMove <= 0)
                {
                    float motorScale = offsetMoveDirectionToMinMove / normalizedMinMotorMove;

                    float offsetMaxMove = 1f - normalizedMinMotorMove;

                    articulationJoint.ModifyOffset(motorScale * offsetMaxMove, ArticulationJoint.OffsetType.Maximum);
                }
                //THIS JOINT USES GRAVTY TO GET BACK TO HOME AND IS ANTOGONISTIC TO ITSELF
                else
                {
                    float motorScaleMinToHome = offsetMoveDirectionToMinMove / normalizedMinMotorMove;
                    float offsetMoveDirectionToMaxMoveInverse =  1f - normalizedMinMotorMove;
                    float desiredMaxOffsetMove = motorScaleMinToHome * offsetMoveDirectionToMaxMoveInverse;

                    if(articulationJoint.offsetMax < 0)
                    {
                        desiredMaxOffsetMove *= -1;
                    }


                    float motorScaleMaxToHome = offsetMoveDirectionToMaxMove / normalizedMaxMotorMove;
                    float offsetMaxMoveInverse = 1f - normalizedMaxMotorMove;
                    float desiredMinOffsetMove = motorScaleMaxToHome * offsetMaxMoveInverse;

                    if(articulationJoint.offsetMin < 0)
                    {
                        desiredMinOffsetMove *= -1;
                    }

                    // Only the offset needing the smaller change is adjusted, and that single
                    // change is registered for undo.
                    float distanceMinToNewOffset = Mathf.Abs(articulationJoint.offsetMin - desiredMinOffsetMove);
                    float distanceMaxToNewOffset = Mathf.Abs(articulationJoint.offsetMax - desiredMaxOffsetMove);

                    if(distanceMinToNewOffset < distanceMaxToNewOffset)
                    {
                        JointOffsetChangedCommandState commandState = new JointOffsetChangedCommandState(articulationJoint, articulationJoint.offsetMin, ArticulationJoint.OffsetType.Minimum);
                        articulationJoint.ModifyOffset(desiredMinOffsetMove, ArticulationJoint.OffsetType.Minimum);

                        commandState.newValue = articulationJoint.offsetMin;
                        StudioUndo.Instance.RegisterCommandState(commandState);
                    }
                    else
                    {
                        JointOffsetChangedCommandState commandState = new JointOffsetChangedCommandState(articulationJoint, articulationJoint.offsetMax, ArticulationJoint.OffsetType.Maximum);

                        articulationJoint.ModifyOffset(desiredMaxOffsetMove, ArticulationJoint.OffsetType.Maximum);

                        commandState.newValue = articulationJoint.offsetMax;
                        StudioUndo.Instance.RegisterCommandState(commandState);
                    }
                }

            }
            else
            {

                MotorSignalsChangedCommandState undoCommandState = new MotorSignalsChangedCommandState(motor);
                // Example: offsets -45 and 135 give 0.25; with signals 0 to 4095 home becomes
                // 1024.
                motor.SetHomeSignal(Mathf.RoundToInt(Mathf.Lerp(motor.GetMinSignal(), motor.GetMaxSignal(), Mathf.InverseLerp(articulationJoint.offsetMin, articulationJoint.offsetMax, 0.0f))));
                undoCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(undoCommandState);
            }
        }
    }

}
