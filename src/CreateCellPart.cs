/*
 * Spawns a fresh part of the kind chosen in partKind. DoCreate wraps the part built by NewPart in
 * a single spawn argument marked as new and hands it to the PartSpawner singleton, along with
 * whether the cell was dragged out. NewPart maps each kind to its part class with a switch.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Creates a new top-level part of its kind; dragged out, the part follows the drag until the mouse
/// is released.
/// </summary>
public class CreateCellPart : CreateCell
{
    public enum PartKind
    {
        Servo, Stepper, Dynamixel, CustomMotor,
        OnOffEvent, TriggerEvent, CurvedEvent, ColorEvent,
        Cube, Cylinder, Sphere, EmptyPoint,
        ReferenceMedia, TargetPose, PoseBlend, PoseMixer, IKChain
    }

    /// <summary>
    /// Decides which class NewPart builds when this cell is used.
    /// </summary>
    public PartKind partKind;

    public override void DoCreate(bool draggedOut)
    {
        PartSpawnArguments spawnArg = new PartSpawnArguments();
        spawnArg.isNew = true;
        spawnArg.part = NewPart();
        // The same part instance is passed inside the argument list and again as its own argument.
        PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments>() { spawnArg }, draggedOut, spawnArg.part, true);
    }

    private Part NewPart()
    {
        switch (partKind)
        {
            case PartKind.Servo:
                return new Servo();
            case PartKind.Stepper:
                return new Stepper();
            case PartKind.Dynamixel:
                return new Dynamixel();
            case PartKind.CustomMotor:
                return new CustomMotor();
            case PartKind.OnOffEvent:
                return new OnOffEventCaster();
            case PartKind.TriggerEvent:
                return new TriggerEventCaster();
            case PartKind.CurvedEvent:
                return new CurvedEventCaster();
            case PartKind.ColorEvent:
                return new ColorEventCaster();
            case PartKind.Cube:
                return new StructureCube();
            case PartKind.Cylinder:
                return new StructureCylinder();
            case PartKind.Sphere:
                return new StructureSphere();
            case PartKind.EmptyPoint:
                return new EmptyPoint();
            case PartKind.ReferenceMedia:
                return new ReferenceMedia();
            case PartKind.TargetPose:
                return new TargetPose();
            case PartKind.PoseBlend:
                return new PoseBlend();
            case PartKind.IKChain:
                return new IKChain();
            // PoseMixer has no case of its own and is reached here, so any kind without a case
            // also yields a PoseMixer.
            default:
                return new PoseMixer();
        }
    }
}
