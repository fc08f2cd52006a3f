using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for a removed media track. deletedMaps holds the control maps taken out with it, by
/// scheme, so undo can register them again. References that showed the media are only known from
/// a redo on, since the first removal clears them before this record exists.
/// </summary>
public class MediaEffectorDeletedCommandState : MediaCommandState
{
    public Dictionary<ControlScheme, List<ILiveControlMap>> deletedMaps = new Dictionary<ControlScheme, List<ILiveControlMap>>();
    private List<ReferenceMedia> clearedReferences = new List<ReferenceMedia>();

    public MediaEffectorDeletedCommandState(BotMediaEffector mediaEffector)
    {
        this.mediaEffector = mediaEffector;
    }

    public override void Apply()
    {
        clearedReferences = new List<ReferenceMedia>();
        foreach (ReferenceMedia reference in PartDepot.Instance.GetParts<ReferenceMedia>())
        {
            if (reference.targetMediaEffector == mediaEffector)
            {
                clearedReferences.Add(reference);
            }
        }
        // Removing also takes out the control maps and clears the references again.
        MediaManager.Instance.RemoveMedia(mediaEffector.mediaPath, false);
    }

    public override void Revert()
    {
        if (!MediaManager.Instance.GetAllMediaEffectors().Contains(mediaEffector))
        {
            MediaManager.Instance.RestoreMediaEffector(mediaEffector, false);
        }

        if (deletedMaps != null)
        {
            foreach (KeyValuePair<ControlScheme, List<ILiveControlMap>> schemeMaps in deletedMaps)
            {
                foreach (ILiveControlMap map in schemeMaps.Value)
                {
                    schemeMaps.Key.RegisterControlMap(map);
                }
            }
        }

        foreach (ReferenceMedia reference in clearedReferences)
        {
            reference.SetMediaEffector(mediaEffector);
        }
    }

    public override string GetName()
    {
        return "Media Deleted";
    }
}
