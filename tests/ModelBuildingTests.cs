/*
 * Builds models through the same UI paths a user takes, on the rig of the base class, and checks
 * that each change survives undo and redo. The changes are inserting a joint above a part,
 * deleting a motor-driven joint, creating motors and their drivers, moving and rotating several
 * parts at once, making an inverse kinematics chain, and adding a target pose to a blend. After
 * each undo or redo the tests run two frames before asserting. Most tests end by checking that the
 * engine loop caught no exception.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using Xunit;

public class ModelBuildingTests : JointRig
{
    [Fact]
    public void AJointInsertedAboveAPartUndoesAndRedoes()
    {
        StructureCube arm = Spawn(new StructureCube());
        Select(arm);
        // With the arm selected, the insert-joint cell must make the new joint the arm's parent,
        // both in the depot and in the view transforms.
        ClickCreateCell<CreateCellInsertJoint>();
        ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        Assert.Same(joint, PartDepot.Instance.GetPartParent(arm));
        Assert.Same(joint.partView.transform, arm.partView.transform.parent);

        Undo();
        EngineLoop.RunFrames(2);
        Assert.Empty(PartDepot.Instance.GetParts<ArticulationJoint>());
        Assert.Null(PartDepot.Instance.GetPartParent(arm));
        Redo();
        EngineLoop.RunFrames(2);
        // The joint is looked up again rather than reusing the old reference, since the asserts do
        // not need the redone joint to be the same object.
        joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        Assert.Same(joint, PartDepot.Instance.GetPartParent(arm));
    }

    [Fact]
    public void PreviewingASlidingAxisLeavesTheJointWhereItWas()
    {
        StructureCube arm = Spawn(new StructureCube());
        Select(arm);
        ClickCreateCell<CreateCellInsertJoint>();
        ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        Select(joint);
        EngineLoop.RunFrames(2);

        // The inspector's axis set to slide along X, then its preview, played out to its end.
        ArticulationJointAxisCell axis = Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<ArticulationJointAxisCell>();
        axis.SetAxis((int)ArticulationJoint.AxisType.PosX);
        axis.HandlePreview();
        EngineLoop.RunFrames(120);
        // The joint's local position must be back at zero once the preview has run, so previewing
        // must leave no offset behind.
        Assert.Equal(Vector3.zero, joint.partView.transform.localPosition);
    }

    [Fact]
    public void ADeletedJointComesBackWithItsPartMotorAndSelection()
    {
        // The servo handed back by AnimatedJoint is the joint's motor, as the asserts after undo
        // show.
        ArticulationJoint joint = AnimatedJoint(out Servo servo);
        ClickModeTab(ModeTabs.ModeType.Configure);
        Part arm = Assert.Single(PartDepot.Instance.GetAllChildParts(joint));
        Select(joint);
        Menu<InspectorPanelSpawner, InspectorPanel>().HandleDelete();
        Confirm();
        // Deleting the joint must also remove its child arm, leaving only the servo.
        Assert.Equal(new Part[] { servo }, PartDepot.Instance.GetAllParts());

        Undo();
        EngineLoop.RunFrames(2);
        Assert.Same(joint, PartDepot.Instance.GetPartParent(arm));
        Assert.Same(servo, joint.motorLink.motor);
        Assert.Same(joint.motorLink, Assert.Single(servo.jointLinks));
        // Undo must also restore the selection that held the joint before the delete.
        Assert.Equal(new ISelectable[] { joint }, StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection);
        Redo();
        EngineLoop.RunFrames(2);
        Assert.Equal(new Part[] { servo }, PartDepot.Instance.GetAllParts());
        // Redo must take the link off the servo and clear the selection; selecting the servo
        // afterwards must raise no exception.
        Assert.Empty(servo.jointLinks);
        Assert.Empty(StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection);
        Select(servo);
        EngineLoop.RunFrames(2);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void ADynamixelCreatedUndoneAndRedoneShowsNoError()
    {
        Dynamixel dynamixel = Spawn(new Dynamixel());
        ToolsUndoGroup undo = Object.FindObjectOfType<ToolsUndoGroup>();
        // Creating the motor leaves a step that can be undone, so the undo button starts enabled.
        Assert.True(undo.undoButton.interactable);

        // Undo takes the driver's change to the hardware mode, which the motor status panel leaves.
        undo.HandleUndoClicked();
        EngineLoop.RunFrames(2);
        Assert.False(Spawner<MotorStatusPanelSpawner>().IsShown);
        // That was the only step on the stack, so the button is disabled after undoing it.
        Assert.False(undo.undoButton.interactable);
        undo.HandleRedoClicked();
        EngineLoop.RunFrames(2);
        Assert.Contains(dynamixel, PartDepot.Instance.GetAllParts());

        // Beside the DYNAMIXEL's driver, a servo's creation redone puts it back on the servos' driver.
        CalveVan.SerialController servos = SerialCommsManager.Instance.GetControllerForHardwareEffector(Spawn(new Servo()));
        Servo servo = Spawn(new Servo());
        // Undoing and then redoing the second servo's creation must put it back on that same
        // driver.
        Undo();
        Redo();
        EngineLoop.RunFrames(2);
        Assert.Same(servos, SerialCommsManager.Instance.GetControllerForHardwareEffector(servo));
        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
    }

    /// <summary>
    /// Drags the one handle shown, as the mouse does on the tools panel's tool.
    /// </summary>
    private static void Drag(ToolGroupToggle tool, int handle, System.Action<RTG.Gizmo> step)
    {
        tool.HandleClick();
        EngineLoop.RunFrames(2);
        // Exactly one enabled object-transform gizmo must be showing once the tool is chosen, and
        // grabbing the given handle must succeed.
        RTG.Gizmo gizmo = Assert.Single(RTG.RTGizmosEngine.Get.Gizmos, g => g.IsEnabled && g.ObjectTransformGizmo != null);
        Assert.True(gizmo.BeginDrag(handle));
        step(gizmo);
        // EndDrag ends the drag, and two frames run before the caller asserts.
        gizmo.EndDrag();
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void SeveralPartsMovedAndRotatedTogetherUndoAndRedo()
    {
        Part[] parts = { Spawn(new StructureCube()), Spawn(new Servo()) };
        Select(parts);
        ToolsHandlesGroup tools = Menu<ToolsPanelSpawner, ToolsPanel>().handlesGroup;

        // The move drags one unit along +X and the rotation turns 90 degrees about Y; both parts
        // are moved together, so each ends at (1,0,0) with a yaw of 90.
        Drag(tools.moveToggle, RTG.GizmoHandleId.PXSlider, g => g.DragMove(Vector3.right));
        Drag(tools.rotateToggle, RTG.GizmoHandleId.YRotationSlider, g => g.DragRotate(90));
        Assert.All(parts, p => Assert.Equal(new Vector3(1, 0, 0), p.HomeLocalPosition));
        Assert.All(parts, p => Assert.Equal(90, p.HomeLocalRotation.eulerAngles.y, 0.01f));
        // There is one undo per drag, taking back the rotation and then the move. The checks read
        // the view transform's position but the home rotation.
        Undo();
        Undo();
        EngineLoop.RunFrames(2);
        Assert.All(parts, p => Assert.Equal(Vector3.zero, p.partView.transform.localPosition));
        Assert.All(parts, p => Assert.Equal(0, Quaternion.Angle(Quaternion.identity, p.HomeLocalRotation), 0.01f));
        // Two redos replay the move and then the rotation.
        Redo();
        Redo();
        EngineLoop.RunFrames(2);
        Assert.All(parts, p => Assert.Equal(new Vector3(1, 0, 0), p.partView.transform.localPosition));
        Assert.All(parts, p => Assert.Equal(90, p.HomeLocalRotation.eulerAngles.y, 0.01f));
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void AnIKChainMadeByItsCellTurnsItsJointTowardsItsMovedTarget()
    {
        ArticulationJoint joint = AnimatedJoint(out _);
        ClickModeTab(ModeTabs.ModeType.Configure);
        EngineLoop.RunFrames(2);
        Part arm = Assert.Single(PartDepot.Instance.GetAllChildParts(joint));
        Select(arm);
        ToolsHandlesGroup tools = Menu<ToolsPanelSpawner, ToolsPanel>().handlesGroup;
        // The arm is moved one unit along +X before the chain is made, so the later drag can swing
        // it round the joint.
        Drag(tools.moveToggle, RTG.GizmoHandleId.PXSlider, g => g.DragMove(Vector3.right));
        ClickCreateCell<CreateCellPart>(c => c.partKind == CreateCellPart.PartKind.IKChain);
        IKChain chain = Assert.Single(PartDepot.Instance.GetParts<IKChain>());
        IKConfiguration cell = Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<IKConfiguration>();
        // SetRoot and SetTip each act on the next selection: the joint picked after SetRoot
        // becomes the root, and the arm picked after SetTip becomes the tip, as the asserts below
        // check.
        cell.SetRoot();
        Select(joint);
        cell.SetTip();
        Select(arm);
        EngineLoop.RunFrames(2);
        Assert.Same(joint, chain.rootJoint);
        Assert.Same(arm, chain.TipPoint);

        // The target, on the arm, is dragged round the joint's axis: the arm turns after it.
        ClickModeTab(ModeTabs.ModeType.Animate);
        EngineLoop.RunFrames(2);
        Select(chain);
        // The target starts beside the arm at +X and is moved by (-1,0,1). The arm turning after
        // it must end with z above 0.5.
        Drag(tools.moveToggle, RTG.GizmoHandleId.PXSlider, g => g.DragMove(new Vector3(-1, 0, 1)));
        Assert.True(arm.partView.transform.position.z > 0.5f);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void APoseBlendShowsATargetPoseAddedToIt()
    {
        TargetPose pose = Spawn(new TargetPose());
        PoseBlend blend = Spawn(new PoseBlend());
        // The new blend's inspector cell adds the pose the user then picks.
        Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<PoseBlendCell>().AddTargetPose();
        Select(pose);
        EngineLoop.RunFrames(2);

        Select(blend);
        // Clicking the blend's only target view, with a null pointer event, must put the pose into
        // the blend target selection set.
        Assert.Single(blend.partView.GetComponentsInChildren<PoseBlendTargetView>()).OnPointerClick(null);
        Assert.True(StudioSelectionManager.Instance.BlendTargetSelectionSet.ContainsSelectable(pose));
        EngineLoop.RunFrames(2);
        Assert.Null(EngineLoop.LastException);
    }
}
