// Stand-in for the Unity engine: a body jointed to its parent articulation body. Each free axis of the
// joint is a spring-damper drive toward its target, integrated implicitly (stable at any stiffness) with
// force limit, friction and joint limits; gravity and collisions are not simulated.

namespace UnityEngine
{
    public enum ArticulationJointType
    {
        FixedJoint = 0,
        PrismaticJoint = 1,
        RevoluteJoint = 2,
        SphericalJoint = 3
    }

    public enum ArticulationDofLock
    {
        LockedMotion = 0,
        LimitedMotion = 1,
        FreeMotion = 2
    }

    /// <summary>One axis drive: targets in degrees for rotation, metres for translation.</summary>
    public struct ArticulationDrive
    {
        public float lowerLimit;
        public float upperLimit;
        public float stiffness;
        public float damping;
        public float forceLimit;
        public float target;
        public float targetVelocity;
    }

    /// <summary>Per-axis values of a joint (radians for rotation, metres for translation).</summary>
    public struct ArticulationReducedSpace
    {
        private float x;
        private float y;
        private float z;

        public int dofCount;

        public ArticulationReducedSpace(float a)
        {
            x = a;
            y = 0f;
            z = 0f;
            dofCount = 1;
        }

        public ArticulationReducedSpace(float a, float b, float c)
        {
            x = a;
            y = b;
            z = c;
            dofCount = 3;
        }

        public float this[int i]
        {
            get { return i == 0 ? x : i == 1 ? y : z; }
            set
            {
                if (i == 0)
                {
                    x = value;
                }
                else if (i == 1)
                {
                    y = value;
                }
                else
                {
                    z = value;
                }
            }
        }
    }

    public class ArticulationBody : Behaviour
    {
        public ArticulationJointType jointType = ArticulationJointType.FixedJoint;
        public ArticulationDrive xDrive = new ArticulationDrive { forceLimit = float.MaxValue };
        public ArticulationDrive yDrive = new ArticulationDrive { forceLimit = float.MaxValue };
        public ArticulationDrive zDrive = new ArticulationDrive { forceLimit = float.MaxValue };
        public ArticulationDofLock twistLock = ArticulationDofLock.FreeMotion;
        public ArticulationDofLock swingYLock = ArticulationDofLock.FreeMotion;
        public ArticulationDofLock swingZLock = ArticulationDofLock.FreeMotion;
        public ArticulationDofLock linearLockX = ArticulationDofLock.FreeMotion;
        public Vector3 anchorPosition;
        public Quaternion anchorRotation = Quaternion.identity;
        public float mass = 1f;
        public float jointFriction = 0.05f;
        public float linearDamping = 0.05f;
        public float angularDamping = 0.05f;
        public bool immovable;

        private readonly float[] position = new float[3];
        private readonly float[] velocity = new float[3];
        [System.NonSerialized]
        private bool hasRest;
        [System.NonSerialized]
        private Vector3 restLocalPosition;
        [System.NonSerialized]
        private Quaternion restLocalRotation;

        /// <summary>True when no articulation body is above this one: the root of its articulation.</summary>
        public bool isRoot
        {
            get
            {
                Transform parent = transform.parent;
                return parent == null || parent.GetComponentInParent<ArticulationBody>() == null;
            }
        }

        public int dofCount
        {
            // Here the count follows the joint type alone: 3 for a spherical joint, 0 for a fixed
            // joint or the root, and 1 otherwise, whatever the locks say. In Unity it counts only
            // the unlocked axes, so a revolute joint with its twist locked has 0 and a spherical
            // joint with two axes locked has 1.
            get { return jointType == ArticulationJointType.SphericalJoint ? 3 : (jointType == ArticulationJointType.FixedJoint || isRoot ? 0 : 1); }
        }

        public ArticulationReducedSpace jointPosition
        {
            get { return Space(position, true); }
            set { SetSpace(position, value, true); }
        }

        private ArticulationReducedSpace Space(float[] values, bool toRadians)
        {
            float k = toRadians && jointType != ArticulationJointType.PrismaticJoint ? Mathf.Deg2Rad : 1f;
            if (dofCount == 3)
            {
                return new ArticulationReducedSpace(values[0] * k, values[1] * k, values[2] * k);
            }
            ArticulationReducedSpace space = new ArticulationReducedSpace(values[0] * k);
            space.dofCount = dofCount;
            return space;
        }

        private void SetSpace(float[] values, ArticulationReducedSpace space, bool fromRadians)
        {
            float k = fromRadians && jointType != ArticulationJointType.PrismaticJoint ? Mathf.Rad2Deg : 1f;
            for (int i = 0; i < 3; i++)
            {
                values[i] = i < space.dofCount ? space[i] * k : 0f;
            }
            CaptureRest();
            ApplyPose();
        }

        internal override void OnEnabledChanged(bool value)
        {
            base.OnEnabledChanged(value);
            if (value)
            {
                // The pose at switch-on is the joint's zero.
                hasRest = false;
                for (int i = 0; i < 3; i++)
                {
                    position[i] = 0f;
                    velocity[i] = 0f;
                }
                CaptureRest();
            }
        }

        private void CaptureRest()
        {
            if (!hasRest)
            {
                restLocalPosition = transform.localPosition;
                restLocalRotation = transform.localRotation;
                hasRest = true;
            }
        }

        /// <summary>One physics step of the joint's drives.</summary>
        internal void Step(float dt)
        {
            if (!isActiveAndEnabled || immovable || dofCount == 0)
            {
                return;
            }
            CaptureRest();
            ArticulationDrive[] drives = { xDrive, yDrive, zDrive };
            ArticulationDofLock[] locks = { jointType == ArticulationJointType.PrismaticJoint ? linearLockX : twistLock, swingYLock, swingZLock };
            float inertia = Mathf.Max(mass, 1e-4f);
            for (int i = 0; i < dofCount; i++)
            {
                if (locks[i] == ArticulationDofLock.LockedMotion)
                {
                    continue;
                }
                ArticulationDrive drive = drives[i];
                float damping = drive.damping + (jointType == ArticulationJointType.PrismaticJoint ? linearDamping : angularDamping);
                // Implicit spring-damper: v' = (m v + dt (k (target - x) + d targetVelocity)) / (m + dt d + dt^2 k).
                float newVelocity = (inertia * velocity[i] + dt * (drive.stiffness * (drive.target - position[i]) + drive.damping * drive.targetVelocity))
                    / (inertia + dt * damping + dt * dt * drive.stiffness);
                float maxChange = drive.forceLimit * dt / inertia;
                newVelocity = velocity[i] + Mathf.Clamp(newVelocity - velocity[i], -maxChange, maxChange);
                float friction = jointFriction * dt / inertia;
                newVelocity = Mathf.Abs(newVelocity) <= friction ? 0f : newVelocity - Mathf.Sign(newVelocity) * friction;
                float newPosition = position[i] + newVelocity * dt;
                if (locks[i] == ArticulationDofLock.LimitedMotion)
                {
                    float clamped = Mathf.Clamp(newPosition, drive.lowerLimit, drive.upperLimit);
                    if (clamped != newPosition)
                    {
                        newVelocity = 0f;
                        newPosition = clamped;
                    }
                }
                position[i] = newPosition;
                velocity[i] = newVelocity;
            }
            ApplyPose();
        }

        /// <summary>Places the body at its rest pose moved by the joint's position along the anchor's axes.</summary>
        private void ApplyPose()
        {
            Quaternion anchor = restLocalRotation * anchorRotation;
            if (jointType == ArticulationJointType.PrismaticJoint)
            {
                transform.localPosition = restLocalPosition + anchor * new Vector3(position[0], 0f, 0f);
                return;
            }
            Quaternion turn = Quaternion.AngleAxis(position[0], Vector3.right);
            if (jointType == ArticulationJointType.SphericalJoint)
            {
                turn = turn * Quaternion.AngleAxis(position[1], Vector3.up) * Quaternion.AngleAxis(position[2], Vector3.forward);
            }
            Vector3 pivot = restLocalPosition + restLocalRotation * anchorPosition;
            transform.localRotation = anchor * turn * Quaternion.Inverse(anchorRotation);
            transform.localPosition = pivot + transform.localRotation * -anchorPosition;
        }
    }
}
