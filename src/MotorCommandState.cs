/*
 * Base class for motor command records. It adds a motor reference that subclasses may fill.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class MotorCommandState : PartCommandState
{
    protected Motor motor;
}
