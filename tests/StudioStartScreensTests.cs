using System.Linq;
using CalveVan;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using Xunit;

public class StudioStartScreensTests : JointRig
{
    [Fact]
    public void ABottomPanelHidesOnDeselect()
    {
        Servo servo = Spawn(new Servo());
        Assert.True(Spawner<MotorConfigurationPanelSpawner>().IsShown);
        // The Min and Max handles, in their parents, have no movement field; a signal typed in Min
        // sets the minimum only.
        MotorConfigurationPanel panel = Menu<MotorConfigurationPanelSpawner, MotorConfigurationPanel>();
        Assert.All(new[] { "motorParent/motorMin", "motorParent/motorMax", "stepperParent/stepperMin", "stepperParent/stepperMax" }, h => Assert.Null(panel.transform.Find(h + "Gizmo").Find("movementInput")));
        Type(panel.transform.Find("motorParent/motorMinGizmo/signalInput").GetComponent<StudioIntInputField>().inputField, "1100");
        Assert.Equal((1100, 2000, 1500), (servo.GetMinSignal(), servo.GetMaxSignal(), servo.GetHomeSignal()));

        // A click on empty space selects nothing.
        Select();
        EngineLoop.RunFrames(30);

        Assert.False(Spawner<MotorConfigurationPanelSpawner>().IsShown);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void EscapeWhileLiveTurnsOutputOff()
    {
        Assert.True(SerialCommsManager.Instance.live);
        Input.PressKey(KeyCode.Escape);
        EngineLoop.RunFrame();
        Assert.False(SerialCommsManager.Instance.live);
    }

    [Fact]
    public void ABoxDraggedOverTwoOfThreeCubesSelectsThoseTwo()
    {
        StructureCube[] cubes = { Spawn(new StructureCube()), Spawn(new StructureCube()), Spawn(new StructureCube()) };
        for (int i = 0; i < cubes.Length; i++)
        {
            cubes[i].SetHomeLocalPosition(new Vector3(i * 2f, 0f, 0f), true);
        }
        Select();
        EngineLoop.RunFrame();
        // Pressed below left of the first cube, released above right of the second.
        Camera camera = CameraControl.Instance.GetCamera();
        Input.mousePosition = camera.WorldToScreenPoint(cubes[0].partView.transform.position) - new Vector3(10f, 10f, 0f);
        Input.PressKey(KeyCode.Mouse0);
        EngineLoop.RunFrame();
        Input.mousePosition = camera.WorldToScreenPoint(cubes[1].partView.transform.position) + new Vector3(10f, 10f, 0f);
        EngineLoop.RunFrame();
        Input.ReleaseKey(KeyCode.Mouse0);
        EngineLoop.RunFrame();

        Assert.Equal(cubes.Take(2), StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection);
    }

    [Fact]
    public void PickingASecondDriverShowsItsNameInTheDetails()
    {
        HardwareMenu menu = ConfigureDrivers();
        // The add button selects the new driver; a click on the first row goes back to it.
        menu.CreateController();
        EngineLoop.RunFrames(40);
        Assert.Equal("New Driver", DetailsName(menu));

        menu.GetComponentsInChildren<HardwareMenuDriverCell>().First().HandleClick();
        EngineLoop.RunFrames(40);
        Assert.Equal("Default Driver", DetailsName(menu));
    }

    private static string DetailsName(HardwareMenu menu)
    {
        return menu.GetComponentInChildren<HardwareMenuDriverDetails_Name>().GetComponentInChildren<StudioStringInputField>().inputField.text;
    }

    [Fact]
    public void ADriverErrorLogsWithoutTheCrashPanel()
    {
        Servo servo = Spawn(new Servo());
        // A port number out of range.
        NetworkDriver(70000);
        servo.SetLive(true);

        Assert.True(RunPacedUntil(() => LogManager.Instance.logMessages.Any(m => m.logLevel == LogLevel.Error), 5, 1000));
        EngineLoop.RunFrames(2);
        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
        StopDrivers();
    }

    [Fact]
    public void ABoardPickedInTheStatusMenuStartsOneUploadWhoseFailureTheButtonAndDriverShow()
    {
        // A second driver, on no port, has no board to upload to.
        HardwareMenu menu = ConfigureDrivers();
        menu.CreateController();
        EngineLoop.RunFrames(40);
        menu.SetStatus();
        EngineLoop.RunFrames(2);
        HardwareMenuDriverUpdateFirmwareButtonView[] buttons = menu.GetComponentsInChildren<HardwareMenuDriverUpdateFirmwareButtonView>();
        HardwareMenuDriverUpdateFirmwareButtonView button = buttons[0];
        button.HandleUpload();
        EngineLoop.RunFrames(2);
        // The data folder holds no driver sketch, so the upload fails.
        Menu<MenuSpawner_UploadStrategy, Menu_UploadStrategy>().OnUno();
        Assert.False(button.GetComponentInChildren<CanvasGroup>().interactable);
        Assert.True(EngineLoop.RunUntil(() => HardwareArduinoLoader.Instance.uploadConfig == null, 600));
        EngineLoop.RunFrames(2);

        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
        Assert.Equal(SerialControllerStatus.UploadFailed, SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).Status);
        Assert.True(button.GetComponentInChildren<CanvasGroup>().interactable);
        Assert.Contains(LogManager.Instance.logMessages, m => m.logLevel == LogLevel.Error && m.ToExportString().Contains("BottangoArduinoDriverUno.ino.hex"));
        Assert.DoesNotContain(LogManager.Instance.logMessages, m => m.ToExportString().Contains("already in progress"));
        // The second driver's button stays off once the first's upload has ended.
        Assert.False(buttons[1].GetComponentInChildren<CanvasGroup>().interactable);
    }

    [Fact]
    public void APortQueryTypedInTheDetailsIsTheShownDriversOnly()
    {
        HardwareMenu menu = ConfigureDrivers();
        HardwareMenuDriverDetails_Port port = menu.GetComponentInChildren<HardwareMenuDriverDetails_Port>();
        TMPro.TMP_InputField query = port.GetComponentInChildren<StudioStringInputField>(true).inputField;
        // The default driver searches by query; the new driver, shown, selects its port: the query
        // field is hidden, until it searches too.
        port.HandleToggleGroupChanged(1);
        menu.CreateController();
        EngineLoop.RunFrames(40);
        Type(query, "COM9");
        port.HandleToggleGroupChanged(1);
        Type(query, "COM9");

        string Query(SerialController driver) => SerialCommsManager.Instance.GetMetaDataForController(driver).communicationTypeMetaData.portConnectionMetaData.SearchQuery;
        Assert.Equal(new[] { "", "COM9" }, SerialCommsManager.Instance.GetAllControllers().Select(Query));
        Assert.False(Spawner<ExceptionPanelSpawner>().IsShown);
    }
}
