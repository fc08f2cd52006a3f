/*
 * Animates a colour as three channels, red, green and blue, at indexes 0 to 2. The track it builds
 * and the live control map both work through the dimensional interface. The hardware configuration
 * turns the driver's dimensional target back into a colour each time its delegate is invoked.
 * HomeColor is the colour a new caster starts at, and it is copied onto duplicates.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

/// <summary>
/// An event caster that animates a color, exposed as red, green and blue dimensions.
/// </summary>
public class ColorEventCaster : EventCaster, IColorableAnimatable, IDimensionalAnimatable
{
    private Color _homeColor;
    public Color HomeColor
    {
        get
        {
            return _homeColor;
        }
        // Alpha is forced to 1 on every write, so the home colour is always opaque; for example
        // (1, 0, 0, 0.2) is stored as (1, 0, 0, 1).
        set
        {
            value.a = 1;
            _homeColor = value;
        }
    }

    public IAnimatable Animatable { get { return this; } }

    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        // Three dimensions, one per channel, to match the counts and indexes this class reports
        // below.
        DimensionalAnimationTrack track = new DimensionalAnimationTrack(this, parentClip, 3, false);
        track.SetUngraphable();
        return track;
    }

    /// <summary>
    /// The starting colour is read inside the delegate, so it is taken when the configuration asks
    /// for it, not when the configuration is built. With no override it uses the driver's current
    /// target; otherwise it uses the override. Either one must be a DimensionalMovementDriverTarget
    /// to convert.
    /// </summary>
    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        return new ColorEventCasterHardwareConfiguration(userSetIdentifier,
            () => overrideStartingTarget == null ?
            ColorDriverTargetUtil.DimensionalTargetToColor(animatableDriver.GetCurrentTarget() as DimensionalMovementDriverTarget)
            : ColorDriverTargetUtil.DimensionalTargetToColor(overrideStartingTarget as DimensionalMovementDriverTarget)
            );
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        //we can't pass data in through the constructor as part creation involves json serialization
        this.partView = instantiatedView.AddComponent<ColorEventCasterView>();

        // The default name is set before base.AttachView, so it is already in place when the base
        // call runs.
        if (Name == string.Empty)
        {
            Name = "Color Event";
        }
        base.AttachView(instantiatedView, arguments);

    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        HomeColor = Color.white;
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as ColorEventCaster).HomeColor = HomeColor;
    }

    public override Part CreateDuplicate()
    {
        return new ColorEventCaster();
    }

    public override ILiveControlMap CreateNewControlMap()
    {
        ILiveControlMap dimensionalMap = new ControlMap_DimensionalMovement();
        dimensionalMap.InitAsNew(this);
        return dimensionalMap;
    }

    public int GetNumberOfTotalDimensions()
    {
        return 3;
    }

    public int GetNumberOfAnimatableDimensions()
    {
        return 3;
    }

    public List<int> GetAnimatableDimensionIndexes()
    {
        return new List<int>() { 0, 1, 2 };
    }

    /// <summary>
    /// Indexes outside 0 to 2 fall back to the number itself, so dimension 5 is described as "5".
    /// </summary>
    public string GetDimensionDescription(int dimension)
    {
        switch (dimension)
        {
            case 0:
                return "Red";
            case 1:
                return "Green";
            case 2:
                return "Blue";
            default:
                return dimension.ToString();
        }
    }
}
