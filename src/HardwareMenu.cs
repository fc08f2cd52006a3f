/*
 * Hosts the hardware screen's three tabs (status, configure and log) and sets up their sub-menus.
 * Configure opens on the status tab, then configures each sub-menu and points the driver details
 * panel at the default controller. Each Set method activates one tab's tab, group and nose objects
 * and deactivates the other two. Only SetStatus also rebuilds its menu. CreateController adds a
 * driver, announces it as selected, and records an undo entry.
 */
using CalveVan;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using ArduinoUploader;

public class HardwareMenu : BaseMenu
{
    [SerializeField] private HardwareMenuPortsList portsList;
    [SerializeField] private HardwareMenuDriversList driversList;
    [SerializeField] private HardwareMenuDriverDetails driverDetails;
    [SerializeField] private HardwareStatusMenu statusMenu;
    [SerializeField] private HardwareLogMenu driverLogMenu;
    [SerializeField] private GameObject statusGroup;
    [SerializeField] private GameObject configureGroup;
    [SerializeField] private GameObject logGroup;
    [SerializeField] private JalveVio.Bottango.UI.ModeTab statusTab;
    [SerializeField] private JalveVio.Bottango.UI.ModeTab configureTab;
    [SerializeField] private JalveVio.Bottango.UI.ModeTab logTab;
    [SerializeField] private GameObject configureNose;
    [SerializeField] private GameObject logNose;
    [SerializeField] private GameObject statusNose;

    public override void Configure()
    {
        base.Configure();

        SetStatus();

        statusMenu.Configure();
        portsList.Configure();
        driversList.Configure();
        driverDetails.Configure(JalveVio.Bottango.SerialCommsManager.Instance.GetDefaultController());
        driverLogMenu.Configure();

    }

    /// <summary>
    /// Forwarding to the log menu makes it unregister from events; the base OnDestroy is not called
    /// here.
    /// </summary>
    public override void OnDestroy()
    {
        driverLogMenu.OnDestroy();
    }

    #region Buttons
    public void CreateController()
    {
        var controller = JalveVio.Bottango.SerialCommsManager.Instance.CreateController("New Driver");
        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ControllerSelected(controller));

        // The undo entry records the controller's position in the list right after it was created.
        ControllerCreatedCommandState createNew = new ControllerCreatedCommandState(controller, JalveVio.Bottango.SerialCommsManager.Instance.GetAllControllers().IndexOf(controller), false);
        StudioUndo.Instance.RegisterCommandState(createNew);
    }



    #endregion

    public void SetStatus()
    {
        configureTab.SetActive(false);
        configureGroup.SetActive(false);
        configureNose.SetActive(false);
       
        logTab.SetActive(false);
        logGroup.SetActive(false);
        logNose.SetActive(false);

        statusTab.SetActive(true);
        statusGroup.SetActive(true);
        statusNose.SetActive(true);

        // Status content is rebuilt every time this tab is shown, not only when it is first
        // configured.
        statusMenu.Rebuild();
    }

    public void SetConfigure()
    {
        configureTab.SetActive(true);
        configureGroup.SetActive(true);
        configureNose.SetActive(true);

        logTab.SetActive(false);
        logGroup.SetActive(false);
        logNose.SetActive(false);

        statusTab.SetActive(false);
        statusGroup.SetActive(false);
        statusNose.SetActive(false);
    }

    public void SetLog()
    {
        configureTab.SetActive(false);
        configureGroup.SetActive(false);
        configureNose.SetActive(false);

        logTab.SetActive(true);
        logGroup.SetActive(true);
        logNose.SetActive(true);

        statusTab.SetActive(false);
        statusGroup.SetActive(false);
        statusNose.SetActive(false);
    }
}
