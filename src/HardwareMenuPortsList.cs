/*
 * Keeps two lists of cells: one per serial port name from SerialPortsUtility, and one per
 * controller whose metadata marks it as a relay bridge. UpdatePortsList compares each list with a
 * dictionary of existing cells, destroys cells for entries that are gone and clones templates for
 * new ones. A coroutine started on enable re-runs it every half second. Indication begin and end
 * events are recorded so that cells created mid-indication start indicating with the same
 * callback.
 */
using CalveVan;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;


public class HardwareMenuPortsList : MonoBehaviour, IEventResponder
{
    public HardwareMenuBridgeCell bridgeCellTemplate;
    public HardwareMenuPortCell portCellTemplate;

    public GameObject bridgeHeader;
    public GameObject usbPortHeader;

    /// <summary>
    /// Keyed by port name, so a port that disappears and returns gets a fresh cell.
    /// </summary>
    private Dictionary<string, HardwareMenuPortCell> stringsToPortCells = new Dictionary<string, HardwareMenuPortCell>();
    private Dictionary<SerialController, HardwareMenuBridgeCell> controllersToBridgeCell = new Dictionary<SerialController, HardwareMenuBridgeCell>();
    /// <summary>
    /// Ports are polled rather than tracked by events, at this interval in seconds.
    /// </summary>
    private const float portCellUpdateTickTime = 0.5f;
    /// <summary>
    /// Kept so OnDestroy can stop the polling loop.
    /// </summary>
    private Coroutine updatePortsListCoroutine;

    /// <summary>
    /// Copied from indication events only so that newly created cells can join an indication
    /// already in progress.
    /// </summary>
    private bool portIndicationInProgress = false;
    private System.Action<string> portIndicationActionToPass;

    private bool bridgeIndicationInProgress = false;
    private System.Action<SerialController> bridgeIndicationActionToPass;


    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    public void OnEnable()
    {
        // Unity stops a MonoBehaviour's coroutines when its GameObject is deactivated, so each
        // enable starts a fresh polling loop.
        updatePortsListCoroutine = StartCoroutine(UpdatePortsListCoroutine());
    }

    public void Configure()
    {
        portCellTemplate.gameObject.SetActive(false);
        UpdatePortsList();
    }

    private void OnDestroy()
    {
        if (updatePortsListCoroutine != null)
        {
            StopCoroutine(updatePortsListCoroutine);
            updatePortsListCoroutine = null;
        }

        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_PortIndicationBegun ePortInicating:
                portIndicationInProgress = true;
                portIndicationActionToPass = ePortInicating.onIndication;
                break;
            case UIEvent_PortIndicationEnd ePortInicating:
                portIndicationInProgress = false;
                break;
            case UIEvent_BridgeIndicationBegun eBridgeIndicating:
                bridgeIndicationInProgress = true;
                bridgeIndicationActionToPass = eBridgeIndicating.onIndication;
                break;
            case UIEvent_BridgeIndicationEnd eBridgeIndicating:
                bridgeIndicationInProgress = false;                
                break;
        }
    }

    private void UpdatePortsList()
    {
        //***PORT SHOULD CONTAIN LIST OF COM PORT HARDWARE CELLS***

        portCellTemplate.gameObject.SetActive(true);

        //used to clean out controllers that get removed
        List<string> stringsToMaybeDestroy = new List<string>();
        // Fetched once per pass and used for both removal and creation.
        List<string> availablePorts = SerialPortsUtility.GetAllPossiblePorts();

        //first, check for any controllers that are no longer valid
        foreach (string portName in stringsToPortCells.Keys)
        {
            // Stale names are collected first and removed after the loop, because changing the
            // dictionary during Keys enumeration throws.
            if (!availablePorts.Contains(portName))
            {
                stringsToMaybeDestroy.Add(portName);
            }
        }

        //now destroy any controllers that we do not want anymore
        foreach (string portName in stringsToMaybeDestroy)
        {
            Destroy(stringsToPortCells[portName].gameObject);
            stringsToPortCells.Remove(portName);
        }

        //create any new ones
        foreach (string portName in availablePorts)
        {
            if (!stringsToPortCells.ContainsKey(portName))
            {
                HardwareMenuPortCell newController = Instantiate(portCellTemplate, portCellTemplate.transform.parent, true);
                // The sibling index is the port's position in the fetched list. For example, with
                // ports [A, B, C] and only B new, B's cell is placed at index 1. Existing cells
                // are not moved.
                newController.gameObject.transform.SetSiblingIndex(availablePorts.IndexOf(portName));
                newController.Configure(portName);
                // A cell created while an indication is running gets the same callback as the
                // cells that received the begin event.
                if (portIndicationInProgress)
                {
                    newController.ShowIndication(portIndicationActionToPass);
                }
                stringsToPortCells.Add(portName, newController);
            }
        }

        portCellTemplate.gameObject.SetActive(false);
        // The bridge template is inactive, so bridge clones start inactive and are switched on
        // explicitly after Configure.
        bridgeCellTemplate.gameObject.SetActive(false);
        //***PORT SHOULD CONTAIN LIST OF COM PORT HARDWARE CELLS***

        //***BRIDGE SHOULD CONTAIN LIST OF BRIDGE AND PEER CELLS***
        List<SerialController> padController = SerialCommsManager.Instance.GetAllControllers();
        // Only controllers whose metadata says they are relay bridges get bridge cells.
        List<SerialController> relayBridges = new List<SerialController>();
        foreach(SerialController controller in padController)
        {
            if(SerialCommsManager.Instance.GetMetaDataForController(controller).IsRelayBridge())
            {
                relayBridges.Add(controller);
            }
        }

        List<SerialController> bridgesToMaybeDestroy = new List<SerialController>();
        //first, check for any controllers that are no longer valid
        foreach (SerialController bridge in controllersToBridgeCell.Keys)
        {
            if (!relayBridges.Contains(bridge))
            {
                bridgesToMaybeDestroy.Add(bridge);
            }
        }        

        //now destroy any controllers that we do not want anymore
        foreach (SerialController bridge in bridgesToMaybeDestroy)
        {
            Destroy(controllersToBridgeCell[bridge].gameObject);
            controllersToBridgeCell.Remove(bridge);
        }

        //create any new ones
        foreach (SerialController bridge in relayBridges)
        {
            if (!controllersToBridgeCell.ContainsKey(bridge))
            {
                GameObject newBridgeObj = Instantiate(bridgeCellTemplate.gameObject, bridgeCellTemplate.transform.parent, true);
                // Placed by position among the relay bridges. For example, the second bridge found
                // goes to sibling index 1.
                newBridgeObj.transform.SetSiblingIndex(relayBridges.IndexOf(bridge));
                HardwareMenuBridgeCell newBridge = newBridgeObj.GetComponent<HardwareMenuBridgeCell>();
                newBridge.Configure(bridge);
                if (bridgeIndicationInProgress)
                {
                    newBridge.ShowIndication(bridgeIndicationActionToPass);
                }
                controllersToBridgeCell.Add(bridge, newBridge);
                newBridgeObj.SetActive(true);
            }
        }
        //***BRIDGE SHOULD CONTAIN LIST OF BRIDGE AND PEER CELLS***

        if(controllersToBridgeCell.Count > 0)
        {
            // Both headers appear only when at least one bridge exists. Every bridge cell then
            // refreshes its peer cells on every pass.
            bridgeHeader.SetActive(true);
            usbPortHeader.SetActive(true);

            foreach(SerialController bridge in controllersToBridgeCell.Keys)
            {
                controllersToBridgeCell[bridge].UpdatePeerCells();
            }
        }
        else
        {
            bridgeHeader.SetActive(false);
            usbPortHeader.SetActive(false);
        }
    }

    /// <summary>
    /// The first pass runs as soon as the coroutine starts, then one pass per tick, until the
    /// coroutine is stopped.
    /// </summary>
    private IEnumerator UpdatePortsListCoroutine()
    {
        //***PORT SHOULD CONTAIN LIST OF COM PORT HARDWARE CELLS***
        while (true)
        {
            UpdatePortsList();

            yield return new WaitForSeconds(portCellUpdateTickTime);
        }
    }
}
