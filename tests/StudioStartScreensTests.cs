using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;
using Xunit;

public class StudioStartScreensTests : JointRig
{
    private static T Spawner<T>() where T : BaseMenuSpawner
    {
        return Object.FindObjectOfType<T>();
    }

    [Fact]
    public void ABottomPanelHidesOnDeselect()
    {
        Spawn(new Servo());
        Assert.True(Spawner<MotorConfigurationPanelSpawner>().IsShown);

        // A click on empty space selects nothing.
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(new List<ISelectable>());
        EngineLoop.RunFrames(30);

        Assert.False(Spawner<MotorConfigurationPanelSpawner>().IsShown);
        Assert.Null(EngineLoop.LastException);
    }
}
