using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A test on a data folder of its own; the scene it starts is shut down after it.
/// </summary>
[Collection("Scene start")]
public abstract class SceneTest : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "studio-test-" + Guid.NewGuid().ToString("N"));
    private Gamepad pad;

    protected SceneTest()
    {
        Application.DataFolder = Directory.CreateDirectory(dataFolder).FullName;
    }

    public virtual void Dispose()
    {
        if (pad != null)
        {
            InputSystem.RemoveDevice(pad);
        }
        EngineLoop.Shutdown();
        Application.DataFolder = null;
        if (Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
    }

    /// <summary>
    /// Runs frames, each after the pause, until the condition holds or the frames run out: the
    /// serial clock that movements and playback run on is real time.
    /// </summary>
    protected static bool RunPacedUntil(Func<bool> reached, int pauseMilliseconds, int frames)
    {
        return EngineLoop.RunUntil(() =>
        {
            Thread.Sleep(pauseMilliseconds);
            return reached();
        }, frames);
    }

    protected static void StartStudio(string file = null)
    {
        // A launched program has no project file open yet; the open file's path is kept per process.
        typeof(StudioSaveLoad).GetField("openedFilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        SceneManager.SetActiveScene(StudioSceneStart.SCENE_NAME, StudioSceneStart.BUILD_INDEX);
        StudioSceneStart.Load(file);
        EngineLoop.RunFrames(3);
    }

    /// <summary>
    /// Builds a small project on the new one the way a user does: a servo on the default driver,
    /// and in Animate mode two keyframes of the default clip (0.2 at frame 0, 0.9 at frame 30,
    /// i.e. 1000 ms), each set by moving the playhead and typing the servo's movement.
    /// </summary>
    protected static Servo ServoClip()
    {
        return MotorClip(new Servo());
    }

    /// <summary>
    /// The same two keyframes on the motor given.
    /// </summary>
    protected static T MotorClip<T>(T motor) where T : Motor
    {
        Spawn(motor);
        ClickModeTab(ModeTabs.ModeType.Animate);
        foreach (var (frame, movement) in new[] { (0, 0.2f), (30, 0.9f) })
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame, false));
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new MovementDriverTarget(motor.GetAnimatableDriver(), movement) }));
            EngineLoop.RunFrames(2);
        }
        return motor;
    }

    /// <summary>
    /// Types the text into the field as a user does: focus, text, focus left, a frame each.
    /// </summary>
    protected static void Type(TMP_InputField field, string text)
    {
        field.ActivateInputField();
        EngineLoop.RunFrames(1);
        field.text = text;
        EngineLoop.RunFrames(1);
        field.DeactivateInputField();
        EngineLoop.RunFrames(1);
    }

    /// <summary>
    /// A new part, as a create cell spawns it.
    /// </summary>
    protected static T Spawn<T>(T part) where T : Part
    {
        PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = part } }, false, part);
        EngineLoop.RunFrames(2);
        return part;
    }

    /// <summary>
    /// In Animate mode the scheme selection panel's edit, the scheme modal's create (made active)
    /// and add control, the part picked: answers the input selection modal the pick opens.
    /// </summary>
    protected static Menu_ControlInputSelectionModal AddControl(Part part, out ControlScheme scheme)
    {
        ClickModeTab(ModeTabs.ModeType.Animate);
        EngineLoop.RunFrames(2);
        Menu<ControlSchemeSelectionPanelSpawner, ControlSchemeSelectionPanel>().EditControlSchemes();
        EngineLoop.RunFrames(2);
        ControlSchemeModal modal = Menu<ControlSchemeModalSpawner, ControlSchemeModal>();
        modal.CreatControlScheme();
        scheme = ControlSchemeManager.Instance.activeControlScheme;
        modal.AddControl();
        Select(part);
        EngineLoop.RunFrames(2);
        return Menu<MenuSpawner_ControlInputSelectionModal, Menu_ControlInputSelectionModal>();
    }

    /// <summary>
    /// The scheme modal's Practice.
    /// </summary>
    protected static void Practice()
    {
        Menu<ControlSchemeModalSpawner, ControlSchemeModal>().Practice();
    }

    /// <summary>
    /// The selection set to the parts (to none, as a click on empty space does).
    /// </summary>
    protected static void Select(params Part[] parts)
    {
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(parts);
    }

    /// <summary>
    /// The part list's Create opens the create tab, whose cell of the given type (and kind, for a
    /// part's cell) is clicked.
    /// </summary>
    protected static void ClickCreateCell<T>(Func<T, bool> which = null) where T : CreateCell
    {
        Menu<HierarchyPanelSpawner, HierarchyPanel>().HandleCreateClicked();
        EngineLoop.RunFrames(2);
        T cell = UnityEngine.Object.FindObjectOfType<CreatePanel>().GetComponentsInChildren<T>().Single(c => which == null || which(c));
        cell.OnPointerClick(new PointerEventData(EventSystem.current));
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// The part's row in the part list dragged onto the middle of the parent's row.
    /// </summary>
    protected static void DragRow(Part part, Part parent)
    {
        TonicTreeViewItemView[] rows = Menu<HierarchyPanelSpawner, HierarchyPanel>().GetComponentsInChildren<TonicTreeViewItemView>();
        TonicTreeViewItemView Row(Part p) => rows.Single(r => ((HierarchyCellItemData)r.item.data).target == p);
        TonicTreeViewItemView onto = Row(parent);
        Row(part).OnBeginDrag(new PointerEventData(EventSystem.current));
        Row(part).OnEndDrag(new PointerEventData(EventSystem.current) { pointerEnter = onto.gameObject, position = onto.transform.position });
        EngineLoop.RunFrames(2);
    }

    protected static T Spawner<T>() where T : BaseMenuSpawner
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// The menu the spawner shows.
    /// </summary>
    protected static M Menu<T, M>() where T : BaseMenuSpawner where M : BaseMenu
    {
        return (M)Spawner<T>().GetClone();
    }

    /// <summary>
    /// The mode's tab in the tab row clicked.
    /// </summary>
    protected static void ClickModeTab(ModeTabs.ModeType mode)
    {
        ModeTabs tabs = Menu<ModeTabsSpawner, ModeTabs>();
        tabs.HandleClick(tabs.GetComponentsInChildren<ModeTab>().First(t => t.modeType == mode));
    }

    /// <summary>
    /// The hardware tab opened at its driver configuration, as its tab and Configure do.
    /// </summary>
    protected static HardwareMenu ConfigureDrivers()
    {
        ClickModeTab(ModeTabs.ModeType.Driver);
        EngineLoop.RunFrames(2);
        HardwareMenu menu = Menu<HardwareMenuSpawner, HardwareMenu>();
        menu.SetConfigure();
        return menu;
    }

    /// <summary>
    /// The default driver put on the network by the hardware status's connection modal, then the
    /// port typed in its details.
    /// </summary>
    protected static void NetworkDriver(int port)
    {
        ClickModeTab(ModeTabs.ModeType.Driver);
        EngineLoop.RunFrames(2);
        HardwareMenu menu = Menu<HardwareMenuSpawner, HardwareMenu>();
        menu.GetComponentInChildren<HardwareStatusMenuDriverConfigConnection>().OnShowConnectionModalClicked();
        EngineLoop.RunFrames(2);
        Menu<MenuSpawner_DriverConnectionModal, DriverConnectionTypeModal>().GetComponentsInChildren<DriverConnectionTypeModal_ConnectionTypeCell>()
            .Single(c => c.connectionType == DriverConnectionTypeModal_ConnectionTypeCell.ConnectionType.Network).HandleClick();
        EngineLoop.RunFrames(2);
        menu.SetConfigure();
        EngineLoop.RunFrames(2);
        Type(menu.GetComponentInChildren<HardwareMenuDriverDetails_Port>().GetComponentsInChildren<StudioIntInputField>().Single(f => f.name == "networkPort").inputField, port.ToString());
    }

    /// <summary>
    /// The hardware tab's status view, where the one motor's live switch is turned on.
    /// </summary>
    protected static void SwitchMotorLive()
    {
        ClickModeTab(ModeTabs.ModeType.Driver);
        EngineLoop.RunFrames(2);
        HardwareMenu menu = Menu<HardwareMenuSpawner, HardwareMenu>();
        menu.SetStatus();
        EngineLoop.RunFrames(2);
        Assert.Single(menu.GetComponentsInChildren<HardwareStatusMenuMotorCell>()).SetLive(true);
    }

    /// <summary>
    /// The confirmation modal's right button clicked.
    /// </summary>
    protected static void Confirm()
    {
        Menu<GenericModalSpawner, Menu_GenericModal>().OnButtonRight();
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// In Configure mode the signal typed in the motor panel's handle (Min, Max or Home), once a
    /// panel still folding away from the last mode (the tabs' 0.25 s collapse) has come back.
    /// </summary>
    protected static void TypeSignal(string handle, int signal)
    {
        ClickModeTab(ModeTabs.ModeType.Configure);
        EngineLoop.RunFrames(20);
        Type(Menu<MotorConfigurationPanelSpawner, MotorConfigurationPanel>().transform.Find("motorParent/motor" + handle + "Gizmo/signalInput").GetComponent<StudioIntInputField>().inputField, signal.ToString());
    }

    /// <summary>
    /// The tool bar's Undo.
    /// </summary>
    protected static void Undo()
    {
        UnityEngine.Object.FindObjectOfType<ToolsUndoGroup>().HandleUndoClicked();
    }

    /// <summary>
    /// The tool bar's Redo.
    /// </summary>
    protected static void Redo()
    {
        UnityEngine.Object.FindObjectOfType<ToolsUndoGroup>().HandleRedoClicked();
    }

    /// <summary>
    /// The tool bar's Save, its file dialog answered with the file.
    /// </summary>
    protected static void Save(string file)
    {
        Crosstales.FB.FileBrowser.NextAnswer = file;
        UnityEngine.Object.FindObjectOfType<ToolsFile>().HandleSaveClicked();
    }

    /// <summary>
    /// The tool bar's Open, its file dialog answered with the file.
    /// </summary>
    protected static void Open(string file)
    {
        Crosstales.FB.FileBrowser.NextAnswer = file;
        UnityEngine.Object.FindObjectOfType<ToolsFile>().HandleOpenClicked();
    }

    /// <summary>
    /// A gamepad plugged in, unplugged after the test.
    /// </summary>
    protected Gamepad PlugGamepad()
    {
        return pad = InputSystem.AddDevice<Gamepad>();
    }

    /// <summary>
    /// All output turned off, then frames run until the default driver's loop has closed its port.
    /// </summary>
    protected static void StopDrivers()
    {
        SerialCommsManager.Instance.SetLive(false);
        RunPacedUntil(() => !SerialCommsManager.Instance.GetDefaultController()._loop.IsStarted, 5, 1000);
    }

    /// <summary>
    /// The text a screen's label at the path shows.
    /// </summary>
    protected static string Text(Component screen, string path)
    {
        return screen.transform.Find(path).GetComponent<TMP_Text>().text;
    }

    protected static float Movement(IAnimatable animatable)
    {
        return ((MovementDriverTarget)animatable.GetAnimatableDriver().GetCurrentTarget()).targetMovement;
    }

    /// <summary>
    /// A 16-bit mono PCM WAV file of the samples.
    /// </summary>
    protected static void WriteWav(string file, int rate, List<short> samples)
    {
        using (BinaryWriter w = new BinaryWriter(File.Create(file)))
        {
            w.Write("RIFF"u8);
            w.Write(36 + samples.Count * 2);
            w.Write("WAVEfmt "u8);
            w.Write(16);
            w.Write(0x10001); // PCM, mono
            w.Write(rate);
            w.Write(rate * 2);
            w.Write(0x100002); // 2 bytes a frame, 16 bits
            w.Write("data"u8);
            w.Write(samples.Count * 2);
            samples.ForEach(w.Write);
        }
    }

    /// <summary>
    /// A loopback port nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
