/*
 * Holds one set of physics values for a chain or a node. Each numeric setter clamps into the range
 * 0 to its constant maximum, so out-of-range input is stored at the nearest bound.
 * SetConfigForSimpleValue maps a preset level to stiffness and torque and resets the remaining
 * values.
 */
using UnityEngine;

public class PhysicsChainConfiguration
{
    public const float STIFFNESS_MAX = 100000;
    private float _stiffness;
    public float Stiffness
    {
        get => _stiffness;
        set
        {
            // Clamping applies to every write, presets included: Stiffness = 200000 stores 100000,
            // and -5 stores 0.
            value = Mathf.Clamp(value, 0, STIFFNESS_MAX);
            _stiffness = value;
        }
    }

    public const float TORQUE_MAX = 100000;
    private float _torque;
    public float Torque
    {
        get => _torque;
        set
        {
            value = Mathf.Clamp(value, 0, TORQUE_MAX);
            _torque = value;
        }
    }


    public const float DAMPING_MAX = 1000;
    private float _damping;
    public float Damping
    {
        get => _damping;
        set
        {
            value = Mathf.Clamp(value, 0, DAMPING_MAX);
            _damping = value;
        }
    }

    public const float MASS_MAX = 500;
    private float _mass;
    public float Mass
    {
        get => _mass;
        set
        {
            value = Mathf.Clamp(value, 0, MASS_MAX);
            _mass = value;
        }
    }

    public const float FRICTION_MAX = 10;
    private float _friction;
    public float Friction
    {
        get => _friction;
        set
        {
            value = Mathf.Clamp(value, 0, FRICTION_MAX);
            _friction = value;
        }
    }

    private Vector3 _centerOfMass;
    public Vector3 CenterOfMass
    {
        get => _centerOfMass;
        set
        {
            _centerOfMass = value;
        }
    }

    public int simpleValue;

    /// <summary>
    /// Levels 0 to 4 set stiffness and torque. Any other level still stores the level but leaves
    /// those two as they were, which is 0 on a new instance. Level 2, the one PhysicsChain uses,
    /// gives stiffness 5000 and torque 50. Every level then sets damping 10, mass 1, friction 0.05
    /// and a zero center of mass.
    /// </summary>
    public void SetConfigForSimpleValue(int simpleValue)
    {
        this.simpleValue = simpleValue;
        switch (simpleValue)
        {
            case 0:
                Stiffness = MASS_MAX;
                Torque = FRICTION_MAX;
                break;

            case 1:
                Stiffness = DAMPING_MAX;
                Torque = 25;
                break;

            case 2:
                Stiffness = 5000;
                Torque = 50;
                break;

            case 3:
                Stiffness = 10000;
                Torque = 100;
                break;

            case 4:
                Stiffness = 100000;
                Torque = 1000;
                break;
        }

        Damping = FRICTION_MAX;
        Mass = 1;
        Friction = .05f;
        CenterOfMass = Vector3.zero;
    }
}
