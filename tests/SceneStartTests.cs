using System.IO;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

[CollectionDefinition("Scene start", DisableParallelization = true)]
public class SceneStartTests : SceneTest
{
    private static string[] DriverNames()
    {
        return SerialCommsManager.Instance.GetAllControllers().Select(c => SerialCommsManager.Instance.GetMetaDataForController(c).Name).ToArray();
    }

    [Fact]
    public void StudioStartsWithANewProject()
    {
        StartStudio();

        Assert.Equal(new[] { "Default Driver" }, DriverNames());
        BotAnimationClip clip = Assert.Single(AnimationManager.Instance.animationClips);
        Assert.Same(clip, AnimationManager.Instance.selectedAnimationClip);
    }

    [Fact]
    public void SavedProjectOpensThroughTheStart()
    {
        StartStudio();
        // A joint over an arm, driven by a servo.
        StructureCube arm = Spawn(new StructureCube());
        ArticulationJoint joint = Spawn(new ArticulationJoint());
        PartDepot.Instance.ReparentPart(arm, joint);
        new MotorJointLink(joint, Spawn(new Servo())).RegisterWithJointAndMotor();
        SerialCommsManager.Instance.CreateController("Second Driver");
        AnimationManager.Instance.selectedAnimationClip.name = "Walk";
        string file = Path.Combine(dataFolder, "Saved.btngo");
        Save(file);
        Assert.True(File.Exists(file));
        EngineLoop.Shutdown();

        StartStudio(file);

        Assert.Equal(file, StudioSaveLoad.FilePath);
        Assert.Equal(new[] { "Default Driver", "Second Driver" }, DriverNames());
        Assert.Equal("Walk", Assert.Single(AnimationManager.Instance.animationClips).name);
        joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        Assert.IsType<StructureCube>(Assert.Single(PartDepot.Instance.GetAllChildParts(joint)));
        Assert.Same(Assert.Single(PartDepot.Instance.GetParts<Servo>()), joint.motorLink.motor);
        Assert.Same(joint.motorLink, joint.motorLink.motor.jointLinks[0]);
    }
}
