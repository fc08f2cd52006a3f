/*
 * Lists one status cell per hardware controller and configures the submenus shown beside that
 * list. Configure prepares the master, API access, LTC and wireless submenus, and picks LTC or
 * wireless visibility from the Bolt project flag and the Bolt key. Rebuild reads every controller
 * from SerialCommsManager and clones the hidden driver template once per controller under the
 * template's parent. It records each clone in spawnedCells so the next rebuild can destroy it
 * first. While enabled, the menu rebuilds whenever a controller is created or destroyed.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

public class HardwareStatusMenu : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private HardwareMenuMaster masterMenu;
    [SerializeField]
    private HardwareStatusMenuDriverCell driverTemplate;
    [SerializeField]
    private APIAcessMenu apiAccessMenu;
    [SerializeField]
    private LTCEnableMenu lTCEnableMenu;
    [SerializeField]
    private ProKitWirelessMenu proWirelessMenu;

    /// <summary>
    /// Holds the clones made by the latest Rebuild. Clear destroys them and starts a new list, so
    /// the template itself is never in it.
    /// </summary>
    private List<GameObject> spawnedCells = new List<GameObject>();

    public void OnDisable()
    {
        // Unregistering is skipped when the events manager instance is already null.
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
       
    }

    public void Configure()
    {
        // Hiding the template keeps it from showing as a row of its own, so only its clones
        // appear.
        this.driverTemplate.gameObject.SetActive(false);
        this.masterMenu.Configure();

        if (this.apiAccessMenu != null)
        {
            apiAccessMenu.Configure();
        }

        // In a Bolt project the LTC menu is hidden, and the wireless menu shows only when the Bolt
        // key equals "Cogbrow". Outside a Bolt project, LTC shows and wireless is hidden.
        if(ProjectDefaults.Instance.BoltProject)
        {
            this.lTCEnableMenu.gameObject.SetActive(false);
            if (ProjectDefaults.Instance.defaults.BoltKey == "Cogbrow")
            {
                this.proWirelessMenu.gameObject.SetActive(true);
                proWirelessMenu.Configure();
            }
            else
            {
                this.proWirelessMenu.gameObject.SetActive(false);
            }
        }
        else
        {
            this.lTCEnableMenu.gameObject.SetActive(true);
            if (this.lTCEnableMenu != null)
            {
                lTCEnableMenu.Configure();
            }
            this.proWirelessMenu.gameObject.SetActive(false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerCreated
            || baseEvent is UIEvent_ControllerDestroyed)
        {
            Rebuild();
        }
    }

    public void Rebuild()
    {
        Clear();

        // Activating the template before cloning makes each copy start active, and the template is
        // hidden again after the loop.
        this.driverTemplate.gameObject.SetActive(true);
        var allControllers = SerialCommsManager.Instance.GetAllControllers();

        // In a Bolt project with at least two controllers, the first controller whose board name
        // is "SOLAR" moves to second place. For example, [A, B, S] becomes [A, B] and then [A, S,
        // B]. The count check keeps index 1 valid after the removal.
        if(ProjectDefaults.Instance.BoltProject && allControllers.Count > 1)
        {
            SerialController solarController = null;
            foreach (var controller in allControllers)
            {
                if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata?.namedBoard == "SOLAR")
                {
                    solarController = controller;
                    break;
                }
            }
            if(solarController != null)
            {
                allControllers.Remove(solarController);
                allControllers.Insert(1, solarController);
            }
        }

        foreach (var controller in allControllers)
        {
            var cell = Instantiate(this.driverTemplate.gameObject, this.driverTemplate.transform.parent);
            cell.GetComponent<HardwareStatusMenuDriverCell>().Configure(controller);
            spawnedCells.Add(cell);
        }
        driverTemplate.gameObject.SetActive(false);      

    }

    private void Clear()
    {
        foreach (var cell in spawnedCells)
        {
            Destroy(cell);
        }
        spawnedCells = new List<GameObject>();
    }
}
