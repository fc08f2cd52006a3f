/*
 * Shows one bridge controller's row in the hardware menu, along with a child row for every other
 * controller that uses it as its bridge. Configure stores the controller and builds the child rows
 * through UpdatePeerCells. HandleEvent keeps the title in sync and drives the indication
 * animation. During an indication, HandleClick passes this row's controller to the callback from
 * the event. The peer rows come from a hidden template and are stored by controller, so later
 * updates only add or remove the rows that changed.
 */
using CalveVan;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using JalveVio.Bottango;

public class HardwareMenuBridgeCell : MonoBehaviour, IEventResponder
{
    [SerializeField] TextMeshProUGUI bridgeNameText;
    [SerializeField] ControllerStatusIndicator statusIndicator;
    [SerializeField] TransitionableObject indcationAnimation;
    [SerializeField] HardwareMenuBridgeCell_PeerSubcell peerSubcellTemplate;

    /// <summary>
    /// Maps each peer controller to its spawned row, so the row can be found again when that peer
    /// stops using this bridge.
    /// </summary>
    [SerializeField] private Dictionary<SerialController, HardwareMenuBridgeCell_PeerSubcell> spawedPortSubsells = new Dictionary<SerialController, HardwareMenuBridgeCell_PeerSubcell>();

    /// <summary>
    /// Callback from the most recent indication-begun event; while it is null, clicks do nothing.
    /// </summary>
    private Action<SerialController> onIndication;
    /// <summary>
    /// Records that this row was clicked during the current indication, so the end of the
    /// indication plays "SetAsIndicated" instead of "ReturnFromIndication".
    /// </summary>
    bool clicked;
    SerialController associatedController;

    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnEnable()
    {
        statusIndicator.Refresh();
    }

    void OnDestroy()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void Configure(SerialController controller)
    {
        bridgeNameText.text = controller.Name;
        associatedController = controller;
        statusIndicator.Configure(associatedController);

        UpdatePeerCells();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Name changes only matter when they are for this row's own controller.
        if (baseEvent is UIEvent_ControllerNameChanged nameChanged && nameChanged.controller == associatedController)
        {
            bridgeNameText.text = nameChanged.controller.Name;
        }
        else if (baseEvent is UIEvent_BridgeIndicationBegun indicationBegun && associatedController != indicationBegun.peerController)
        {
            // Every bridge row except the one for the event's peer controller shows the
            // indication.
            ShowIndication(indicationBegun.onIndication);
        }
        else if (baseEvent is UIEvent_BridgeIndicationEnd)
        {
            // The indication is hidden and the callback cleared before the final transition, so a
            // click after the end is ignored.
            indcationAnimation.IgnoreNextSetInactive();
            indcationAnimation.Hide();

            onIndication = null;
            if (clicked)
            {
                indcationAnimation.TransitionTo("SetAsIndicated");
                clicked = false;
            }
            else
            {
                indcationAnimation.TransitionTo("ReturnFromIndication");
            }
        }
    }

    public void HandleClick()
    {
        if (onIndication != null)
        {
            // The flag must be set before invoking the callback, so that it is already true when
            // the end event arrives.
            clicked = true;
            onIndication(associatedController);
        }
    }

    public void ShowIndication(Action<SerialController> onIndicationAction)
    {
        onIndication = onIndicationAction;
        indcationAnimation.TransitionTo("BeginIndication");
    }

    public void UpdatePeerCells()
    {
        // The template is switched on only for the length of this method, so copies made from it
        // start active; it is switched off again further down.
        peerSubcellTemplate.gameObject.SetActive(true);
        bool dirty = false;
        List<SerialController> allControllers = SerialCommsManager.Instance.GetAllControllers();
        List<SerialController> shouldExistControllers = new List<SerialController>();
        foreach (SerialController controller in allControllers)
        {
            if (controller != associatedController)
            {
                // A controller counts as a peer when its metadata names this row's controller as
                // its bridge; the bridge's own controller is skipped.
                SerialController bridge = SerialCommsManager.Instance.GetMetaDataForController(controller).GetBridgeController();
                if(bridge != null && bridge == associatedController)
                {
                    shouldExistControllers.Add(controller);
                }
            }
        }

        // Removals are gathered first because the dictionary cannot be changed while its Keys are
        // being enumerated.
        List<SerialController> toRemove = new List<SerialController>();

        foreach (SerialController controller in spawedPortSubsells.Keys)
        {
            if (!shouldExistControllers.Contains(controller))
            {
                toRemove.Add(controller);
            }
        }

        foreach (SerialController controller in toRemove)
        {
            GameObject.Destroy(spawedPortSubsells[controller].gameObject);
            spawedPortSubsells.Remove(controller);
            dirty = true;
        }

        foreach (SerialController controller in shouldExistControllers)
        {
            if (!spawedPortSubsells.ContainsKey(controller))
            {
                // The copy goes under the template's parent, so peer rows sit beside the template
                // in the same layout.
                HardwareMenuBridgeCell_PeerSubcell toSpawn = GameObject.Instantiate(peerSubcellTemplate, peerSubcellTemplate.transform.parent, true);
                toSpawn.Configure(controller);
                spawedPortSubsells.Add(controller, toSpawn);
                dirty = true;
            }
        }

        peerSubcellTemplate.gameObject.SetActive(false);

        if(dirty)
        {

            // Backgrounds are reassigned only when rows were added or removed, and in sibling
            // order so they match what is drawn; with three rows the result is top, center,
            // bottom.
            List<HardwareMenuBridgeCell_PeerSubcell> ordered = spawedPortSubsells.Values.ToList();
            ordered.Sort((HardwareMenuBridgeCell_PeerSubcell a, HardwareMenuBridgeCell_PeerSubcell b) =>
            {
                return a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex());
            });

            int count = ordered.Count;
            // A single peer gets the solo background; with no peers the loop body never runs.
            if(count == 1)
            {
                ordered[0].SetBGSolo();
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    HardwareMenuBridgeCell_PeerSubcell toUpdate = ordered[i];
                    if (i == 0)
                        toUpdate.SetBGTop();
                    else if (i == (count - 1))
                        toUpdate.SetBGBottom();
                    else
                        toUpdate.SetBGCenter();
                }
            }
        }
    }
}
