/*
 * Each test builds parts through the create tab and inspector cells, just as a user would, and
 * then checks the links that PartDepot records between them. Several tests also check that undo
 * and redo restore those links or rows. Every test class instance starts its own studio through
 * the JointRig constructor. The tests use the shared selection to say which part the next cell or
 * tool acts on. RunFrames(2) after a UI step lets the scene process it before anything is
 * asserted.
 */
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using Xunit;

public class PartCreationTests : JointRig
{
    [Fact]
    public void AServoCreatedThroughItsCellDrivesAnInsertedJoint()
    {
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.Servo);
        // Assert.Single also proves that one click adds exactly one servo to the depot.
        Servo servo = Assert.Single(PartDepot.Instance.GetParts<Servo>());
        Assert.Equal("Servo Motor", servo.Name);
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.Cube);
        StructureCube arm = Assert.Single(PartDepot.Instance.GetParts<StructureCube>());
        ClickCreateCell<CreateCellInsertJoint>();
        ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        // The inserted joint becomes the arm's parent rather than a sibling.
        Assert.Same(joint, PartDepot.Instance.GetPartParent(arm));

        // The motor is picked beside a DYNAMIXEL, whose model has meshes.
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.Dynamixel);
        // The joint must be selected so that the inspector shows its motor link cell; SelectMotor
        // then waits for the next selection, which picks the servo.
        Select(joint);
        EngineLoop.RunFrames(2);
        Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<MotorLinkCell>().SelectMotor();
        Select(servo);
        EngineLoop.RunFrames(2);
        // The link is recorded on both sides, as the joint's motor and as the servo's only joint
        // link.
        Assert.Same(servo, joint.motorLink.motor);
        Assert.Same(joint.motorLink, Assert.Single(servo.jointLinks));
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void EachDisplayTypeTheReferenceMediaCellOffersIsOneItHas()
    {
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.ReferenceMedia);
        ReferenceMedia media = Assert.Single(PartDepot.Instance.GetParts<ReferenceMedia>());
        ReferenceMediaDisplayTypeCell cell = Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<ReferenceMediaDisplayTypeCell>();
        // Each dropdown option is applied in turn; IsDefined fails if the option leaves
        // displayType holding an unnamed enum value, and the option's text names it in the failure
        // message.
        for (int option = 0; option < cell.displayTypeDropdown.options.Count; option++)
        {
            cell.HandleDropdown(option);
            Assert.True(System.Enum.IsDefined(media.displayType), cell.displayTypeDropdown.options[option].text);
        }
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void UndoingAFirstSetPoseEmptiesThePose()
    {
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.CurvedEvent);
        CurvedEventCaster caster = Assert.Single(PartDepot.Instance.GetParts<CurvedEventCaster>());
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.TargetPose);
        TargetPose pose = Assert.Single(PartDepot.Instance.GetParts<TargetPose>());
        TargetPoseCell cell = Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<TargetPoseCell>();
        // The pose is set before any move, so this is its first target and undo has nothing
        // earlier to return to.
        cell.SetPose();
        EngineLoop.RunFrames(2);
        EventCasterViewPrefab slider = caster.partView.GetComponentInChildren<EventCasterViewPrefab>();
        slider.OnSlideBegin();
        slider.OnSliderAdjusted(0.7f);
        slider.OnSliderMouseUp();
        // The caster's row in the pose takes a typed value too.
        Type(cell.GetComponentInChildren<TargetPoseAnimatableSubcell>().GetComponentInChildren<StudioFloatInputField>().inputField, "0.4");
        // The typed 0.4 replaces the slider's 0.7; the caster moves there over time, so the loop
        // waits until its movement drops below 0.401.
        Assert.True(RunPacedUntil(() => Movement(caster) < 0.401f, 15, 200));
        Menu<HintPanelSpawner, Hint>().OnButton2();
        EngineLoop.RunFrames(2);
        Assert.Equal(0.4f, ((MovementDriverTarget)pose.GetTargetForAnimatable(caster)).targetMovement);

        // Undoing the first set pose leaves the pose with no targets at all, not with the caster's
        // earlier value.
        Undo();
        EngineLoop.RunFrames(2);
        Assert.False(pose.PoseHasTargets(true));
        Redo();
        EngineLoop.RunFrames(2);
        Assert.Equal(0.4f, ((MovementDriverTarget)pose.GetTargetForAnimatable(caster)).targetMovement);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void AJointDuplicatedWithItsMotorDrivesTheCopyAlsoOnceRedone()
    {
        ArticulationJoint joint = AnimatedJoint(out Servo servo);
        // AnimatedJoint leaves the studio in Animate mode; duplication here happens in Configure.
        ClickModeTab(ModeTabs.ModeType.Configure);
        Select(joint, servo);
        Menu<ToolsPanelSpawner, ToolsPanel>().duplicateGroup.HandleDuplicate();
        EngineLoop.RunFrames(2);
        // The predicate excludes the original, so this finds the one new joint.
        ArticulationJoint copy = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>(), j => j != joint);
        Servo copiedServo = Assert.Single(PartDepot.Instance.GetParts<Servo>(), s => s != servo);
        Assert.Same(copiedServo, copy.motorLink.motor);
        Assert.Same(copy.motorLink, Assert.Single(copiedServo.jointLinks));

        Undo();
        EngineLoop.RunFrames(2);
        // Undo removes the copy's motor link, but the copy itself stays in use for the redo check.
        Assert.Null(copy.motorLink);
        Redo();
        EngineLoop.RunFrames(2);
        Assert.Same(copiedServo, copy.motorLink.motor);
        Assert.Same(copy.motorLink, Assert.Single(copiedServo.jointLinks));
        // Duplicating must leave the original pair's link untouched.
        Assert.Same(joint.motorLink, Assert.Single(servo.jointLinks));
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void UndoingAChildsDeletePutsItsRowBackBetweenItsSiblings()
    {
        for (int i = 0; i < 3; i++)
        {
            ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.Cube);
        }
        // At this point the depot holds only the three cubes, in creation order, and that order is
        // what the assertions below compare.
        List<Part> cubes = PartDepot.Instance.GetAllParts();
        Select(cubes.ToArray());
        ClickCreateCell<CreateCellInsertJoint>();
        ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        // The middle cube is deleted so that undo has to restore it between its two siblings, not
        // at the end.
        Select(cubes[1]);
        Menu<InspectorPanelSpawner, InspectorPanel>().HandleDelete();
        Confirm();

        Undo();
        EngineLoop.RunFrames(2);
        Assert.Equal(cubes, PartDepot.Instance.GetAllChildParts(joint));
        TonicTreeView tree = Menu<HierarchyPanelSpawner, HierarchyPanel>().treeView;
        // The hierarchy rows under the joint must match that same order.
        Assert.Equal(cubes, tree.GetItem(new HierarchyCellItemData(joint)).children.Select(row => ((HierarchyCellItemData)row.data).target));
        Assert.Null(EngineLoop.LastException);
    }
}
