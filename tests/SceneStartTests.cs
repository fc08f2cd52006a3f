/*
 * Starts the studio the way a user would, first empty and then from a saved file, and checks what
 * the managers hold. A fresh start must have the default driver and one selected clip. After
 * saving and reopening, the renamed clip, the added driver and the motor-driven joint must all be
 * back.
 */
using System.IO;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using TMPro;
using UnityEngine;
using Xunit;

[CollectionDefinition("Scene start", DisableParallelization = true)]
public class SceneStartTests : JointRig
{
    private static string[] DriverNames()
    {
        return SerialCommsManager.Instance.GetAllControllers().Select(c => SerialCommsManager.Instance.GetMetaDataForController(c).Name).ToArray();
    }

    [Fact]
    public void StudioStartsWithANewProject()
    {
        Assert.Equal(new[] { "Default Driver" }, DriverNames());
        BotAnimationClip clip = Assert.Single(AnimationManager.Instance.animationClips);
        Assert.Same(clip, AnimationManager.Instance.selectedAnimationClip);
    }

    [Fact]
    public void SavedProjectOpensThroughTheStart()
    {
        // A joint driven by a servo is built, the clip is renamed and a driver is added, so all
        // three can be checked after reopening.
        AnimatedJoint(out _);
        // The clip renamed through its row's modal; a driver added in the hardware tab.
        Assert.Single(Menu<AnimationsMenuSpawner, AnimationsMenu>().GetComponentsInChildren<AnimationsMenuCell>()).HandleSettings();
        EngineLoop.RunFrames(2);
        EditAnimationClipModal modal = Menu<EditAnimationClipModalSpawner, EditAnimationClipModal>();
        Type(modal.transform.Find("nameField").GetComponentInChildren<TMP_InputField>(), "Walk");
        modal.Submit();
        ConfigureDrivers().CreateController();
        string file = Path.Combine(dataFolder, "Saved.btngo");
        Save(file);
        Assert.True(File.Exists(file));
        // The engine loop is shut down before the restart, so what is asserted below has to come
        // from the saved file.
        EngineLoop.Shutdown();

        StartStudio(file);

        Assert.Equal(file, StudioSaveLoad.FilePath);
        Assert.Equal(new[] { "Default Driver", "New Driver" }, DriverNames());
        Assert.Equal("Walk", Assert.Single(AnimationManager.Instance.animationClips).name);
        ArticulationJoint joint = Assert.Single(PartDepot.Instance.GetParts<ArticulationJoint>());
        Assert.IsType<StructureCube>(Assert.Single(PartDepot.Instance.GetAllChildParts(joint)));
        Assert.Same(Assert.Single(PartDepot.Instance.GetParts<Servo>()), joint.motorLink.motor);
        // The motor's first joint link must be the very object the joint holds, so the link must
        // come back as one shared object.
        Assert.Same(joint.motorLink, joint.motorLink.motor.jointLinks[0]);
    }
}
