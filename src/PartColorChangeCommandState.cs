/*
 * Undoable change of a part's color, with Apply writing newColor and Revert writing oldColor. Each
 * write is followed by a part-color event. The two-color constructor fixes both ends. The one-part
 * constructor stores the current color as the old one and leaves newColor at its default until the
 * caller sets it.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class PartColorChangeCommandState : PartCommandState
{
    public Color oldColor;
    public Color newColor;

    public override void Apply()
    {
        target.Color = newColor;
        EventsManager.Instance.SendEvent(new UIEvent_PartChangedColor(target));
    }

    public override bool IsEquivilent()
    {
        return oldColor == newColor;
    }

    public override void Revert()
    {
        target.Color = oldColor;
        EventsManager.Instance.SendEvent(new UIEvent_PartChangedColor(target));
    }

    public PartColorChangeCommandState(Part target, Color oldColor, Color newColor)
    {
        this.target = target;
        this.oldColor = oldColor;
        this.newColor = newColor;
    }

    public PartColorChangeCommandState(Part target)
    {
        this.target = target;
        oldColor = target.Color;
    }

    public override string GetName()
    {
        return "Color";
    }
}
