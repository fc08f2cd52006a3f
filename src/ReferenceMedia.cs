/*
 * Defines a scene part that shows media from a BotMediaEffector, either in the scene or as a
 * billboard. It gets a ReferenceMediaView when its view is attached.
 */
using UnityEngine;
using JalveVio.Bottango.Articulation;

public class ReferenceMedia : Part
{
    public enum DisplayType
    {
        InScene,
        BillboardInScene
    }

    public BotMediaEffector targetMediaEffector;

    public DisplayType displayType;

    /// <summary>
    /// A part with an empty name gets a default display name before the base attach runs.
    /// </summary>
    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<ReferenceMediaView>();

        if (Name == string.Empty)
        {
            Name = "Video Player";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override Part CreateDuplicate()
    {
        return new ReferenceMedia();
    }

    /// <summary>
    /// The clone points at the same media effector and keeps the display type.
    /// </summary>
    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as ReferenceMedia).targetMediaEffector = targetMediaEffector;
        (clone as ReferenceMedia).displayType = displayType;
    }

    public void SetMediaEffector(BotMediaEffector mediaEffector)
    {
        targetMediaEffector = mediaEffector;
    }
}
