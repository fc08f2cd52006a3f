/*
 * Undoable configuration edits on a ReferenceMedia: a base class that holds the media and reports
 * the Configure domain and an effect on save state, plus two records that each store a before and
 * an after value. Apply writes the after value and Revert writes the before value; only the
 * display-type record also broadcasts a UI event.
 */
using UnityEngine;

public abstract class ReferenceMediaCommandState : ICommandState
{
    public ReferenceMedia referenceMedia;

    public abstract void Apply();

    public bool EffectsSaveState()
    {
        return true;
    }

    public CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public abstract string GetName();

    /// <summary>
    /// The default is false; both subclasses override it with an equality test on their two stored
    /// values.
    /// </summary>
    public virtual bool IsEquivilent()
    {
        return false;
    }

    public abstract void Revert();
}

public class ReferenceMediaPrefferedVideoCommandState : ReferenceMediaCommandState
{
    public BotMediaEffector startingMedia;
    public BotMediaEffector endingMedia;
    public ReferenceMediaPrefferedVideoCommandState(ReferenceMedia media, BotMediaEffector startingMedia, BotMediaEffector endingMedia)
    {
        referenceMedia = media;
        this.startingMedia = startingMedia;
        this.endingMedia = endingMedia;
    }

    public override bool IsEquivilent()
    {
        // Compares with ==, so the result depends on how BotMediaEffector defines equality; two
        // nulls count as equivalent.
        return startingMedia == endingMedia;
    }

    public override void Apply()
    {
        // Unlike the display-type change, no UI event is sent here.
        referenceMedia.targetMediaEffector = endingMedia;
    }

    public override void Revert()
    {
        referenceMedia.targetMediaEffector = startingMedia;
    }

    public override string GetName()
    {
        return "Video Player Preffered Video";
    }
}

public class ReferenceMediaDisplayTypeCommandState : ReferenceMediaCommandState
{
    public ReferenceMedia.DisplayType start;
    public ReferenceMedia.DisplayType end;

    public ReferenceMediaDisplayTypeCommandState(ReferenceMedia media, ReferenceMedia.DisplayType start, ReferenceMedia.DisplayType end)
    {
        referenceMedia = media;
        this.start = start;
        this.end = end;
    }

    public override bool IsEquivilent()
    {
        // Enum comparison, so picking the same display type again yields an equivalent record.
        return start == end;
    }

    public override void Apply()
    {
        referenceMedia.displayType = end;
        // The event lets UI listeners refresh after the new display type is written.
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ReferenceMediaDisplayTypeChanged(referenceMedia));
    }

    public override void Revert()
    {
        referenceMedia.displayType = start;
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ReferenceMediaDisplayTypeChanged(referenceMedia));
    }

    public override string GetName()
    {
        return "Video Player Display Type";
    }
}
