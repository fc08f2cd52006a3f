/*
 * Represents one USB serial port by name and shows which live controller, if any, uses it, along
 * with its name, relay-peer flag and status. UpdateView re-reads this from SerialCommsManager on
 * enable, after Configure, and on status events touching this port or its controller. During a
 * port indication the cell holds a callback, and a click passes the port name to it. When the
 * indication ends, the cell plays a different transition depending on whether it was the one
 * clicked.
 */
using CalveVan;
using System;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;


public class HardwareMenuPortCell : MonoBehaviour, IEventResponder
{
    [SerializeField] private string portName;
    [SerializeField] private TextMeshProUGUI portNameText;
    [SerializeField] private GameObject connectedDriverParent;
    [SerializeField] private GameObject relayBackupFlag;
    [SerializeField] private TextMeshProUGUI connectedDriverText;
    [SerializeField] private ControllerStatusIndicator statusIndicator;
    [SerializeField] private TransitionableObject indcationAnimation;

    /// <summary>
    /// Set by ShowIndication and cleared when the indication ends. While it is null, clicks do
    /// nothing.
    /// </summary>
    private Action<string> onIndication;

    /// <summary>
    /// Marks this cell as the one picked during the current indication, so the end transition can
    /// differ from other cells.
    /// </summary>
    private bool clicked = false;

    /// <summary>
    /// Holds the result of the last lookup and is used to match status and name events to this
    /// cell.
    /// </summary>
    private SerialController associatedController;

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnEnable()
    {
        UpdateView();
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Configure(string portName)
    {
        this.portName = portName;
        portNameText.text = portName;
        
        UpdateView();
    }

    private void UpdateView()
    {
       
        // The controller is looked up again on each refresh, so the cell follows controllers
        // arriving at or leaving this port. A null result hides the driver details.
        associatedController = SerialCommsManager.Instance.GetLiveControllerForUSBPortName(portName);
        if (associatedController != null)
        {
            connectedDriverParent.gameObject.SetActive(true);
            connectedDriverText.text = SerialCommsManager.Instance.GetMetaDataForController(associatedController).Name;
            relayBackupFlag.SetActive(SerialCommsManager.Instance.GetMetaDataForController(associatedController).IsRelayPeer());
            statusIndicator.Configure(associatedController, SerialCommsManager.Instance.GetMetaDataForController(associatedController).IsRelayPeer());
        }
        else
        {
            connectedDriverParent.gameObject.SetActive(false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_ControllerStatusChanged eStatus:
                // Refreshes if the changed controller's last opened port is this one, since it may
                // have just arrived. It also refreshes if that controller was the one shown, since
                // it may have left.
                if(SerialCommsManager.Instance.GetMetaDataForController(eStatus.serialController).LastOpenedPort == portName)
                {
                    UpdateView();
                }
                else if(associatedController != null && associatedController == eStatus.serialController)
                {
                    UpdateView();
                }
                break;
            case UIEvent_SecondarySerialPortStatusChanged eSPStatus:
                // Secondary-port events are matched the same way, by port name or by the peer
                // controller currently shown.
                if(eSPStatus.portName == portName)
                {
                    UpdateView();
                }
                else if(eSPStatus.peerController == associatedController)
                {
                    UpdateView();
                }
                break;
            case UIEvent_ControllerNameChanged ePeerControllerNameChanged:
                if (associatedController == ePeerControllerNameChanged.controller)
                {
                    connectedDriverText.text = ePeerControllerNameChanged.Name;
                }
                break;
            case UIEvent_PortIndicationBegun eIndication:
                // Every cell receives this, so all ports become clickable at the same time.
                ShowIndication(eIndication.onIndication);
                break;
            case UIEvent_PortIndicationEnd eIndication:
                indcationAnimation.IgnoreNextSetInactive();
                indcationAnimation.Hide();
                onIndication = null;
                // The clicked cell ends in "SetAsIndicated" and resets its flag; every other cell
                // plays "ReturnFromIndication".
                if (clicked)
                {
                    indcationAnimation.TransitionTo("SetAsIndicated");
                    clicked = false;
                }
                else
                {
                    indcationAnimation.TransitionTo("ReturnFromIndication");
                }                
                break;
            default: break;
        }
    }

    public void HandleClick()
    {
        // Clicks count only while an indication callback is held.
        if(onIndication != null)
        {
            clicked = true;
            onIndication(portName);
        }
    }

    public void ShowIndication(Action<string> onIndicationAction)
    {
        onIndication = onIndicationAction;
        indcationAnimation.TransitionTo("BeginIndication");
    }
}
