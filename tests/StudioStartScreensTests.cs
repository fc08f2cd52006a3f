using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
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

    [Fact]
    public void PickingASecondDriverShowsItsNameInTheDetails()
    {
        SerialCommsManager.Instance.CreateController("Second Driver");
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Hardware);
        EngineLoop.RunFrames(2);
        HardwareMenu menu = (HardwareMenu)Spawner<HardwareMenuSpawner>().GetClone();

        menu.GetComponentsInChildren<HardwareMenuDriverCell>().Last().HandleClick();
        EngineLoop.RunFrames(40);

        Assert.Equal("Second Driver", menu.GetComponentInChildren<HardwareMenuDriverDetails_Name>().GetComponentInChildren<StudioStringInputField>().inputField.text);
    }
}
