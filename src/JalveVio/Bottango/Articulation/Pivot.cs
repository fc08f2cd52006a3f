/*
 * Pivot choices: center, six box directions (top, bottom, left, right, forward, back) and custom.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public enum Pivot
    {
        Center,
        Top,
        Bottom,
        Left,
        Right,
        Forward,
        Back,
        Custom
    }
}
