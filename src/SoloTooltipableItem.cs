/*
 * Hover item that requires a TooltipSerializedData on the same object, which the base class
 * fetches when its data field is empty.
 */
using UnityEngine;

[RequireComponent(typeof(TooltipSerializedData))]
public class SoloTooltipableItem : TooltipableItem
{
}
