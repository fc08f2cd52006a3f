/*
 * Drives an event caster as an animatable. The target type is chosen by the caster's subclass: a
 * normalized movement for CurvedEventCaster, an on/off value for OnOffEventCaster, and a color
 * turned into a dimensional target for ColorEventCaster. Other casters fall through to null or a
 * trigger target. The driver keeps the last expressed target and pushes it to the caster's view.
 * Movement curves are copied and converted to serial curves only when the curve kind matches the
 * caster kind: curved to bezier, on/off and trigger to impulse, color to a three-curve color
 * curve. The caster is its own single effector, with no siblings or sub-animatables, and hardware
 * reports are ignored.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;


public class EventCasterAnimatableDriver : IAnimatableDriver
{

    /// <summary>
    /// The caster whose subclass decides which kind of target, curve and serial curve this driver
    /// uses.
    /// </summary>
    private EventCaster eventCaster;
    /// <summary>
    /// Seeded with the home target in the constructor. It can be null, because GetHomeTarget
    /// returns null for caster types it does not list.
    /// </summary>
    protected IAnimatableDriverTarget lastExpressedTarget;


    public EventCasterAnimatableDriver(EventCaster eventCaster)
    {
        this.eventCaster = eventCaster;
        this.lastExpressedTarget = GetHomeTarget();
    }

    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        this.lastExpressedTarget = driverTarget;

        // A null target is stored but not pushed to the view.
        if(this.lastExpressedTarget != null && eventCaster.partView != null)
        {
            (eventCaster.partView as EventCasterView).UpdateView(GetCurrentTarget());
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        // The caster itself is the only effector, whatever the flag says.
        return new List<IHardwareEffector>() { eventCaster };
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        // The home target depends on the caster type; any type not listed here gets null.
        if (this.eventCaster is CurvedEventCaster)
        {
            return new MovementDriverTarget(this, (this.eventCaster as CurvedEventCaster).HomeMovement);
        }
        else if (this.eventCaster is OnOffEventCaster)
        {
            return new OnOffDriverTarget(this, (this.eventCaster as OnOffEventCaster).onAtHome);
        }
        else if (this.eventCaster is ColorEventCaster)
        {
            // The home color is converted to a dimensional target bound to this driver.
            return ColorDriverTargetUtil.ColorToDimensionalTarget((this.eventCaster as ColorEventCaster).HomeColor, this);
        }

        return null;
    }

    public IAnimatableDriverTarget GetMinimumTarget()
    {
        if (this.eventCaster is CurvedEventCaster)
        {
            return new MovementDriverTarget(this, 0.0f);
        }
        else if (this.eventCaster is OnOffEventCaster)
        {
            return new OnOffDriverTarget(this, false);
        }
        else if (this.eventCaster is ColorEventCaster)
        {
            // For a color caster the minimum is black and the maximum is white.
            return ColorDriverTargetUtil.ColorToDimensionalTarget(Color.black, this);
        }

        return null;
    }

    public IAnimatableDriverTarget GetMaximumTarget()
    {
        if (this.eventCaster is CurvedEventCaster)
        {
            return new MovementDriverTarget(this, 1.0f);
        }
        else if (this.eventCaster is OnOffEventCaster)
        {
            return new OnOffDriverTarget(this, true);
        }
        else if (this.eventCaster is ColorEventCaster)
        {
            return ColorDriverTargetUtil.ColorToDimensionalTarget(Color.white, this);
        }

        // Unlike home and minimum, a caster that matches none of the types gets a
        // TriggerDriverTarget as its maximum rather than null.
        return new TriggerDriverTarget(this);

    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {

        if(this.lastExpressedTarget != null)
        {
            // Returns a Clone of the stored target, or null when nothing is stored.
            return lastExpressedTarget.Clone();
        }

        return null;
    }

    public IAnimatable GetAnimatable()
    {
        return this.eventCaster;
    }

 

    public long? GetMaximumSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {

        // A time can be computed only when the caster reports a maximum normalized rate and both
        // targets are movement targets; otherwise the result is null.
        float? maxSpeedPerSecond = this.eventCaster.GetMaxNormalizedMovementPerSecond();

        if (maxSpeedPerSecond.HasValue && startTarget is MovementDriverTarget && endTarget is MovementDriverTarget)
        {

            float endMovement = (endTarget as MovementDriverTarget).targetMovement;
            float startMovement = (startTarget as MovementDriverTarget).targetMovement;

            // Example: from 0.2 to 0.8 at 2 units per second gives 0.6 / 2 * 1000 = 300 ms.
            long timeMS = (long)System.Math.Round(Mathf.Abs(endMovement - startMovement) / maxSpeedPerSecond.Value * 1000.0);

            return timeMS;
        }
        else
        {
            return null;
        }

    }

    public long? GetJogSpeedOfMoveInMS(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        long? normalSpeedMs = GetMaximumSpeedOfMoveInMS(startTarget, endTarget);

        if(normalSpeedMs.HasValue)
        {
            // Only curved casters divide by JogSpeedMultiplier; a 300 ms move with multiplier 2
            // becomes 150 ms. Every other caster jogs in its maximum-speed time.
            if (this.eventCaster is CurvedEventCaster)
            {
                normalSpeedMs = (long)System.Math.Round((float)normalSpeedMs.Value / (this.eventCaster as CurvedEventCaster).JogSpeedMultiplier);
            }
        }

        return normalSpeedMs;
    }

    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> returnableList = new List<IMovementCurve>();

        //if it's a post processed curve we need to just use the original for the purposes of making insance copies
        if (movementCurve is PostProcessedMovementCurve)
        {
            movementCurve = (movementCurve as PostProcessedMovementCurve).originalCurve;
        }

        // Each copy is bound to this driver and lists the caster as its only effector. If the
        // caster and curve kinds don't match, the list comes back empty.
        if (this.eventCaster is CurvedEventCaster && movementCurve is CurvedDriverMovementCurve)
        {
            returnableList.Add(new CurvedDriverMovementCurve(this, (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector> { this.eventCaster }));
        }
        else if (this.eventCaster is OnOffEventCaster && movementCurve is OnOffEffectorMovementCurve)
        {
            returnableList.Add(new OnOffEffectorMovementCurve(this, (movementCurve as OnOffEffectorMovementCurve).on, (movementCurve as OnOffEffectorMovementCurve).timeInMs, new List<IHardwareEffector> { this.eventCaster }));
        }
        else if (this.eventCaster is TriggerEventCaster && movementCurve is TriggerEffectorMovementCurve)
        {
            returnableList.Add(new TriggerEffectorMovementCurve(this, (movementCurve as TriggerEffectorMovementCurve).timeInMs, new List<IHardwareEffector> { this.eventCaster }));
        }
        else if (this.eventCaster is ColorEventCaster && movementCurve is DimensionalCurvedDriverMovementCurve)
        {
            // The list object is new, but its entries are the same items taken from the source
            // curve's list.
            List<BezierCurve> curves = new List<BezierCurve>();
            curves.AddRange((movementCurve as DimensionalCurvedDriverMovementCurve).bezierCurves);
            returnableList.Add(new DimensionalCurvedDriverMovementCurve(this, curves, new List<IHardwareEffector> { this.eventCaster }));
        }

        return returnableList;
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings, bool recursive)
    {
        // Event casters have no sub-animatables, sub-animatable targets or siblings, so these
        // three methods return empty lists.
        return new List<IAnimatable>();
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>(); ;
    }
    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }

    public ISerialCurve ConvertMovementCurveToSerialCurve(IMovementCurve movementCurve)
    {
        if (this.eventCaster is CurvedEventCaster && movementCurve is CurvedDriverMovementCurve)
        {
            // A curved caster's bezier curve is returned directly as its serial curve.
            return (movementCurve as CurvedDriverMovementCurve).bezierCurve;
        }
        else if (this.eventCaster is OnOffEventCaster && movementCurve is OnOffEffectorMovementCurve)
        {
            // An on/off curve becomes an impulse at timeInMs that carries the on state; a trigger
            // impulse carries only the time.
            return new ImpulseCurve((movementCurve as OnOffEffectorMovementCurve).timeInMs, (movementCurve as OnOffEffectorMovementCurve).on);
        }
        else if (this.eventCaster is TriggerEventCaster && movementCurve is TriggerEffectorMovementCurve)
        {
            return new ImpulseCurve((movementCurve as TriggerEffectorMovementCurve).timeInMs);
        }
        else if (this.eventCaster is ColorEventCaster && movementCurve is DimensionalCurvedDriverMovementCurve && (movementCurve as DimensionalCurvedDriverMovementCurve).bezierCurves.Count == 3)
        {
            // Reached only when the dimensional curve holds exactly three bezier curves, as the
            // condition above checks.
            return new ColorCurve((movementCurve as DimensionalCurvedDriverMovementCurve).bezierCurves);
        }



        // Any other pairing of caster and curve is logged and returns null.
        Debug.Log("Event caster recieved incompatible movement curve to convert to serial curve");
        return null;
    }

    public void HandleHarwareTargetReported(IHardwareEffector effector, IAnimatableDriverTarget hardwareTarget)
    {
        // Hardware reports are ignored for event casters.
        return;
    }
}
