/*
 * Walks two serial controllers through a wireless pairing sequence as one stage of a modal. One
 * controller's metadata names the board "NOVA" and the other's names it "SOLAR". StartStage finds
 * both controllers and makes them live. Update then calls DrawState every frame, which advances
 * the State enum at most one step per call and shows at most one of the progress, success or error
 * notes. The nova controller is switched to bridge mode, solar is made a peer of nova, both are
 * taken offline and brought back, and success is declared once both handshake with solar reporting
 * relay peer mode. Timestamps on the SerialTime clock drive the waits, HandleEvent refreshes the
 * per-board status text, and CancelStage puts solar back on USB.
 */
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using JalveVio.Bottango;

/// <summary>
/// Implements the modal stage calls (Configure, StartStage, EndStage, CancelStage) and receives
/// controller events through IEventResponder while enabled.
/// </summary>
public class Menu_ProWirelessModal_Stage3 : MonoBehaviour, IProWirelessModalStage, IEventResponder
{

    [SerializeField] private TweenedTransitionableObject transition;
    /// <summary>
    /// Set by Configure and invoked once WaitingForConnectionV2 sees both boards handshaking.
    /// </summary>
    Action onReady;

    [SerializeField] TextMeshProUGUI connectionStatusTextSolar;
    [SerializeField] ControllerStatusIndicator statusIndicatorSolar;
    /// <summary>
    /// Assigned in StartStage by matching the metadata named board, like nova below.
    /// </summary>
    CalveVan.SerialController solar;

    [SerializeField] TextMeshProUGUI connectionStatusTextNova;
    [SerializeField] ControllerStatusIndicator statusIndicatorNova;
    CalveVan.SerialController nova;

    [SerializeField] TextMeshProUGUI progressNote;
    [SerializeField] TextMeshProUGUI successNote;
    [SerializeField] TextMeshProUGUI errorNote;

    /// <summary>
    /// Start of the 10000-unit timeout window; it is reset on entering WaitingForConnection and
    /// again on entering WaitingForConnectionV2.
    /// </summary>
    private long connectionTestStartTime;
    /// <summary>
    /// Deadline on the SerialTime clock that ends WaitingForSolarToReboot.
    /// </summary>
    private long solarRebootOverTime;
    /// <summary>
    /// Moment both controllers went offline in the Restart step; they go live again 1000 later.
    /// </summary>
    private long connectRestartStartTime;

    /// <summary>
    /// Steps in order; DrawState only ever moves forward, and only StartStage resets the state.
    /// </summary>
    enum State
    {
        Unstarted,
        SetNovaToBridge,
        WaitingForNovaAfterBridge,
        SettingSolarToPeer,
        WaitingForSolarToReboot,
        WaitingForConnection,
        Restart,
        WaitingForConnectionV2,
        Connected
    }

    State state = State.Unstarted;


    /// <summary>
    /// Undoes the pairing: removes nova from the manager, switches solar back to USB and resets its
    /// port search to the first available port with an empty named-board list.
    /// </summary>
    public void CancelStage()
    {
        //and clean up
        SerialCommsManager.Instance.DeleteController(nova, false, true);
        SerialControllerCommunicationSwitcherUtil commSwitcher = new SerialControllerCommunicationSwitcherUtil(null);
        commSwitcher.SetUSB(solar);
        SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.portConnectionMetaData.portStrategy = USBPortConnectionMetaData.PortStrategy.FirstAvailable;
        SerialCommsManager.Instance.GetMetaDataForController(solar).communicationTypeMetaData.portConnectionMetaData.searchNamedBoards = new List<string>();
    }

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this);
    }


    /// <summary>
    /// Skips unregistering when the manager instance is null.
    /// </summary>
    private void OnDisable()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Must be called before the stage reaches Connected, or the callback is never invoked.
    /// </summary>
    public void Configure(Action onReady)
    {
        this.onReady = onReady;
    }

    public void EndStage()
    {
        transition.Hide();
    }

    /// <summary>
    /// Resets the notes, locates the controllers, and jumps ahead when nova is already a
    /// handshaking relay bridge, so a reopened modal does not reissue the bridge command.
    /// </summary>
    public void StartStage()
    {
        transition.Show();
        errorNote.transform.parent.gameObject.SetActive(false);
        successNote.transform.parent.gameObject.SetActive(false);
        progressNote.transform.parent.gameObject.SetActive(false);
        state = State.SetNovaToBridge;

        //find the right communication objects to work with
        foreach(CalveVan.SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "SOLAR")
            {
                solar = controller;
                if (!solar.IsLive)
                {
                    SerialCommsManager.Instance.SetControllerLive(controller, true);
                }
            }
            else if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "NOVA")
            {
                nova = controller;
                if (!nova.IsLive)
                {
                    SerialCommsManager.Instance.SetControllerLive(controller, true);
                }
            }
        }
        statusIndicatorNova.Configure(nova);
        statusIndicatorSolar.Configure(solar);
        connectionStatusTextNova.text = DriverStatusDescriptionUtil.GetDriverStatus(nova);
        connectionStatusTextSolar.text = DriverStatusDescriptionUtil.GetDriverStatus(solar);

        //check status to pick up where we left off.
        if (nova.IsHandshake && SerialCommsManager.Instance.GetMetaDataForController(nova).IsRelayBridge())
        {
            state = State.SettingSolarToPeer;
        }
        // Draws at once, so the first step runs now rather than on the next frame.
        DrawState();
    }
    public void OnDocs()
    {
        Application.OpenURL("https://docs.animator.example/captainCogbrow/Wireless.html");
    }


    /// <summary>
    /// Each call hides all notes, evaluates the current state once, may move to the next state, and
    /// re-shows the matching note; a new state's own checks run on the following call.
    /// </summary>
    private void DrawState()
    {
        errorNote.transform.parent.gameObject.SetActive(false);
        successNote.transform.parent.gameObject.SetActive(false);
        progressNote.transform.parent.gameObject.SetActive(false);

        switch (state)
        {
            case State.Unstarted:
                break;
            case State.SetNovaToBridge:
                // Sends the bridge command and leaves this state in the same call, so the command
                // is not repeated on the next frame.
                SerialControllerCommunicationSwitcherUtil commSwitcher0 = new SerialControllerCommunicationSwitcherUtil(null);
                commSwitcher0.SetBridge(nova);
                state = State.WaitingForNovaAfterBridge;
                progressNote.text = "Setting up wireless on Bottango Nova...";
                progressNote.transform.parent.gameObject.SetActive(true);
                break;
            case State.WaitingForNovaAfterBridge:
                // Advances only when nova handshakes again and its metadata reports relay bridge
                // mode.
                if(nova.IsHandshake && SerialCommsManager.Instance.GetMetaDataForController(nova).IsRelayBridge())
                {
                    state = State.SettingSolarToPeer;
                }
                else
                {
                    progressNote.text = "Reconnecting to Bottango Nova...";
                }
                progressNote.transform.parent.gameObject.SetActive(true);
                break;
            case State.SettingSolarToPeer:
                // The peer commands need a handshaking solar; otherwise the stage waits here and
                // asks for a USB connection.
                if (solar.IsHandshake)
                {
                    SerialControllerCommunicationSwitcherUtil commSwitcher1 = new SerialControllerCommunicationSwitcherUtil(null);
                    // Peer setup is two calls, begin and then finalize with nova as the partner.
                    commSwitcher1.BeginSetPeer(solar);
                    commSwitcher1.FinalizeSetPeer(solar, nova);
                    
                    state = State.WaitingForSolarToReboot;
                    progressNote.text = "Setting up wireless on Bottango Solar...";
                    // Fixed wait before connection testing; for example, Now at 50000 gives a
                    // deadline of 52000.
                    solarRebootOverTime = CalveVan.SerialTime.Now + 2000;
                }
                else
                {
                    progressNote.text = "Not connected To Bottango Solar... Is it plugged in via USB?";
                }
                progressNote.transform.parent.gameObject.SetActive(true);
                break;
            case State.WaitingForSolarToReboot:

                // Once the deadline passes, the connection-test timeout window starts from the
                // current time.
                if(CalveVan.SerialTime.Now >= solarRebootOverTime)
                {
                    connectionTestStartTime = CalveVan.SerialTime.Now;
                    state = State.WaitingForConnection;
                }
                else
                {
                    progressNote.text = "Setting up wireless on Bottango Solar...";
                }
                progressNote.transform.parent.gameObject.SetActive(true);
                break;

            case State.WaitingForConnection:

                // Success needs both handshakes plus solar's metadata reporting relay peer mode.
                if(solar.IsHandshake && nova.IsHandshake && SerialCommsManager.Instance.GetMetaDataForController(solar).IsRelayPeer())
                {
                    state = State.Restart;
                    // Both controllers go offline together and share one restart timestamp.
                    SerialCommsManager.Instance.SetControllerLive(solar, false);
                    SerialCommsManager.Instance.SetControllerLive(nova, false);
                    connectRestartStartTime = CalveVan.SerialTime.Now;
                    progressNote.text = "Rebooting both boards...";
                    progressNote.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    // After 10000 without success only the error note shows, but the state stays
                    // the same, so a late handshake still advances; started at 52000, the error
                    // appears from 62000.
                    if(CalveVan.SerialTime.Now - connectionTestStartTime >= 10000)
                    {
                        errorNote.transform.parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        progressNote.text = "Testing wireless connection...";
                        progressNote.transform.parent.gameObject.SetActive(true);
                    }
                }
                break;

            case State.Restart:

                // After 1000 offline, nova is set live before solar and a fresh timeout window
                // begins.
                if(CalveVan.SerialTime.Now >= connectRestartStartTime + 1000)
                {
                    SerialCommsManager.Instance.SetControllerLive(nova, true);
                    SerialCommsManager.Instance.SetControllerLive(solar, true);
                    connectionTestStartTime = CalveVan.SerialTime.Now;
                    state = State.WaitingForConnectionV2;
                }
                else
                {
                    progressNote.text = "Rebooting both boards...";
                }
                progressNote.transform.parent.gameObject.SetActive(true);
                break;

            case State.WaitingForConnectionV2:
                // Same test as WaitingForConnection, now after the restart.
                if (solar.IsHandshake && nova.IsHandshake && SerialCommsManager.Instance.GetMetaDataForController(solar).IsRelayPeer())
                {
                    onReady?.Invoke();
                    state = State.Connected;
                    successNote.transform.parent.gameObject.SetActive(true);
                    onReady?.Invoke();
                }
                else
                {
                    // Same 10000 window, measured from when both controllers went live again.
                    if (CalveVan.SerialTime.Now - connectionTestStartTime >= 10000)
                    {
                        errorNote.transform.parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        progressNote.text = "Finalizing wireless connection...";
                        progressNote.transform.parent.gameObject.SetActive(true);
                    }
                }
                break;
            // Terminal state: each redraw re-shows only the success note.
            case State.Connected:
                successNote.transform.parent.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Polling drives the whole sequence, so nothing advances while this component is disabled.
    /// </summary>
    private void Update()
    {
        DrawState();
    }

    /// <summary>
    /// Both event types refresh only the status text of the board they name; events for other
    /// controllers are ignored.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if(baseEvent is UIEvent_ControllerStatusChanged statusChangedEvent)
        {
            if (statusChangedEvent.serialController == solar)
            {
                connectionStatusTextSolar.text = DriverStatusDescriptionUtil.GetDriverStatus(solar);
            }
            else if (statusChangedEvent.serialController == nova)
            {
                connectionStatusTextNova.text = DriverStatusDescriptionUtil.GetDriverStatus(nova);
            }
        }
        else if (baseEvent is UIEvent_ControllerModulesUpdated modulesUpdatedEvent)
        {
            if (modulesUpdatedEvent.serialController == solar)
            {
                connectionStatusTextSolar.text = DriverStatusDescriptionUtil.GetDriverStatus(solar);
            }
            else if (modulesUpdatedEvent.serialController == nova)
            {
                connectionStatusTextNova.text = DriverStatusDescriptionUtil.GetDriverStatus(nova);
            }
        }
    }
}
