/*
 * Lists serial ports as clickable cells and keeps the list current by re-running UpdateCells every
 * second through the delayed-call manager. Cells are keyed by port name, so each port appears
 * once. New ports get a clone of the template, and ports that are no longer present have their
 * cell destroyed. Clicking a cell stores that port as the exact search path on the default
 * controller and then asks for the modal to close.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core.Utility;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Bottango;

public class Menu_SelectBoltPortModal : BaseMenu
{
    [SerializeField] GameObject template = null;
    Dictionary<string, GameObject> spawnedCells = new Dictionary<string, GameObject>();
    DelayedCallManager.Call loop = null;
    public override void Configure()
    {
        base.Configure();
        UpdateCells();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if(loop != null)
        {
            DelayedCallManager.Instance.CancelCall(loop);
        }
    }

    void UpdateCells()
    {
        // The template is activated only while cloning, so each copy starts active, and it is
        // hidden again afterwards so it never shows as a cell itself.
        template.SetActive(true);

        List<string> allPossiblePorts = SerialPortsUtility.GetAllPossiblePorts();

        foreach (string port in allPossiblePorts)
        {
            if (!spawnedCells.ContainsKey(port))
            {
                GameObject cell = Instantiate(template, template.transform.parent);
                cell.GetComponent<SelectBoltPortModalCell>().Configure(port, this);
                spawnedCells.Add(port, cell);
            }
        }

        // Removals are gathered first because the dictionary cannot be changed while its keys are
        // being enumerated.
        List<string> portsToRemove = new List<string>();
        foreach (string port in spawnedCells.Keys)
        {
            if (!allPossiblePorts.Contains(port))
            {
                portsToRemove.Add(port);
            }
        }

        foreach (string port in portsToRemove)
        {
            GameObject.Destroy(spawnedCells[port]);
            spawnedCells.Remove(port);
        }

        template.SetActive(false);

        // Each pass schedules the next one and keeps only the newest handle, which OnDestroy
        // cancels.
        loop = DelayedCallManager.Instance.DelayedCall(1.0f, () =>
        {
            UpdateCells();
        });
    }

    public void HandleClick(string port)
    {
        SerialCommsManager.Instance.GetMetaDataForController(SerialCommsManager.Instance.GetDefaultController()).communicationTypeMetaData.portConnectionMetaData.SearchExactPath = port;
        HandleClose();
    }

    public void HandleClose()
    {
        EventsManager.Instance.SendEvent(new UIEvent_HideBoltConnectionPortModal());
    }
}
