/*
 * Searches serial ports for controllers waiting to be identified by opening a probe on each free
 * port and recording what it reports. BeginSearchControllers starts one probe per eligible port
 * and marks that port owned. Update ticks the probes and the shared callback handler.
 * ProcessSearchResults sorts fully closed probes into handshake, successful or invalid records,
 * releases their ports, and drops records for ports that are gone. Results are later matched to
 * controllers by UID, handshake or board name, but only on ports the search no longer owns, and
 * the Handle methods pass serial events to the matching probe.
 */
using System.Collections.Generic;
using System.Linq;
using CalveVan;
using UnityEngine;
using JalveVio.Bottango;


public class SerialUIDSearchHelper
{
    public SerialUIDSearchHelper()
    {
        // One callback handler, which points back to this helper, is shared by every probe created
        // later.
        callbacks = new SerialCallbacksHandler_Search(this);
    }

    /// <summary>
    /// Aborts the running probes but clears no collection, so CanDispose stays false until
    /// ProcessSearchResults has collected the closed probes and released their ports.
    /// </summary>
    public void Dispose()
    {
        foreach (var searchController in activeSearchControllers)
        {
            searchController.Abort();
        }
        callbacks.dispose = true;
    }

    public bool CanDispose()
    {
        return activeSearchControllers.Count == 0 && ownedSearchPorts.Count == 0;
    }

    public bool IsPortOwnedBySearch(string port)
    {
        // A null or empty port name always gives false.
        return !string.IsNullOrEmpty(port) && ownedSearchPorts.Contains(port);
    }

    public List<string> GetOwnedPorts()
    {
        // Returns a copy, so callers cannot change the owned set.
        return ownedSearchPorts.ToList();
    }

    private SerialCallbacksHandler_Search callbacks;
    /// <summary>
    /// Probes that have not yet been collected after closing.
    /// </summary>
    private List<FakeSearchController> activeSearchControllers = new List<FakeSearchController>();
    /// <summary>
    /// Closed probes that reported a UID, kept to one per port.
    /// </summary>
    private List<FakeSearchController> successfulSearchControllers = new List<FakeSearchController>();
    /// <summary>
    /// Closed probes that reported a handshake, kept to one per port.
    /// </summary>
    private List<FakeSearchController> handshakeSearchControllers = new List<FakeSearchController>();
    /// <summary>
    /// Ports whose probe closed with no UID and was not aborted. Later searches skip these ports.
    /// </summary>
    private List<string> invalidSearchPorts = new List<string>();
    /// <summary>
    /// Ports that a probe has opened and that are not yet released. Result lookups ignore these
    /// ports.
    /// </summary>
    private HashSet<string> ownedSearchPorts = new HashSet<string>();
    /// <summary>
    /// Probes aborted because no controller was waiting, so their missing UID does not mark the
    /// port invalid.
    /// </summary>
    private HashSet<FakeSearchController> abortedSearchControllers = new HashSet<FakeSearchController>();

    public void Update()
    {
        foreach (var searchController in activeSearchControllers)
        {
            searchController.Update();
        }

        callbacks.Update();
    }

    /// <summary>
    /// Meant to run repeatedly. Only probes that report fullyClosed are collected, and the others
    /// wait for a later call.
    /// </summary>
    public void ProcessSearchResults()
    {
        List<string> allPorts = SerialPortsUtility.GetAllPossiblePorts();

        if (activeSearchControllers.Count > 0)
        {
            // The closed probes are gathered into a separate list first, because the active list
            // is pruned only after all records are updated.
            List<FakeSearchController> completedControllers = activeSearchControllers
                .Where(c => c.fullyClosed)
                .ToList();
            foreach (FakeSearchController completedController in completedControllers)
            {
                ownedSearchPorts.Remove(completedController.port);
                Utils.Log("Search released owned port and marked handoff ready: " + completedController.port, LogLevel.Info);
                // The first probe recorded for a port wins, and later ones on the same port are
                // ignored.
                if (completedController.handshake && !handshakeSearchControllers.Any(c => c.port == completedController.port))
                {
                    handshakeSearchControllers.Add(completedController);
                }

                if (completedController.uid != null && !successfulSearchControllers.Any(c => c.port == completedController.port))
                {
                    successfulSearchControllers.Add(completedController);
                }
            }


            // An aborted probe that closed without a UID leaves its port eligible for the next
            // search.
            var badControllers = completedControllers.Where(c => c.uid == null && !abortedSearchControllers.Contains(c)).ToList();
            foreach (FakeSearchController badController in badControllers)
            {
                if (!invalidSearchPorts.Contains(badController.port))
                {
                    invalidSearchPorts.Add(badController.port);
                }
            }

            activeSearchControllers.RemoveAll(c => c.fullyClosed);
            abortedSearchControllers.RemoveWhere(c => c.fullyClosed);
        }

        // Drops records for ports that are no longer listed, such as an unplugged board. An
        // invalid port therefore becomes searchable again if it comes back.
        if (handshakeSearchControllers.Count > 0)
        {
            handshakeSearchControllers.RemoveAll(c => !allPorts.Contains(c.port));
        }
        if (successfulSearchControllers.Count > 0)
        {
            successfulSearchControllers.RemoveAll(c => !allPorts.Contains(c.port));
        }
        if (invalidSearchPorts.Count > 0)
        {
            invalidSearchPorts.RemoveAll(s => !allPorts.Contains(s));
        }
    }

    /// <summary>
    /// When no controller is waiting, the running probes are aborted instead. The aborted set makes
    /// sure each probe is aborted only once across calls.
    /// </summary>
    public void BeginSearchControllers(List<SerialController> controllersWaitingForUID, SerialCommsStoppingPorts stoppingPorts, string driverVersion, int apiVersion)
    {
        if (controllersWaitingForUID.Count > 0)
        {
            List<string> newSearchingPorts = new List<string>();
            foreach (string port in SerialPortsUtility.GetAllPossiblePortsForAutoSearch())
            {
                //no controller currently on port
                if (SerialCommsManager.Instance.GetLiveControllerForUSBPortName(port) != null) continue;
                //port not currently stopping
                if (stoppingPorts.GetAllStoppingPortStrings().Contains(port)) continue;
                // Ports that have only a handshake result are not skipped, so they are probed
                // again.
                if (invalidSearchPorts.Contains(port)) continue;

                bool completed = false;
                foreach (FakeSearchController searchController in successfulSearchControllers)
                {
                    if (searchController.port == port)
                    {
                        completed = true;
                        break;
                    }
                }
                if (completed) continue;

                bool active = false;
                foreach (FakeSearchController searchController in activeSearchControllers)
                {
                    if (searchController.port == port)
                    {
                        active = true;
                        break;
                    }
                }
                if (active) continue;
                newSearchingPorts.Add(port);
            }

            // Each new probe's port becomes owned, and it stays owned until ProcessSearchResults
            // sees that probe fully closed.
            foreach (string newPort in newSearchingPorts)
            {
                FakeSearchController fakeSearchController = new FakeSearchController(newPort, driverVersion, apiVersion, callbacks);
                activeSearchControllers.Add(fakeSearchController);
                ownedSearchPorts.Add(newPort);
            }
        }
        else if (activeSearchControllers.Count > 0)
        {
            foreach (FakeSearchController fakeSearchController in activeSearchControllers)
            {
                if (abortedSearchControllers.Add(fakeSearchController))
                {
                    fakeSearchController.Abort();
                }
            }
        }
    }

    /// <summary>
    /// Returns the port of the single successful result whose UID matches on an allowed port that
    /// the search does not own. It returns an empty string when uid is null, when nothing matches,
    /// or when two results match, because an ambiguous match is rejected.
    /// </summary>
    public string GetPortForUID(byte[] uid, List<string> possiblePorts)
    {
        FakeSearchController foundController = null;
        List<FakeSearchController> currentSuccessfulSearchControllers = new List<FakeSearchController>();
        currentSuccessfulSearchControllers.AddRange(successfulSearchControllers);
        foreach (FakeSearchController searchController in currentSuccessfulSearchControllers)
        {
            if (uid != null && possiblePorts.Contains(searchController.port) && !IsPortOwnedBySearch(searchController.port) && SerialCommunicationType_USBSerial_MetaData.UIDMatch(uid, searchController.uid))
            {
                if (foundController != null)
                {
                    Utils.Log("Multiple matches on UID found, this is not supported", LogLevel.Error);
                    return string.Empty;
                }
                foundController = searchController;
            }

        }

        if (foundController != null)
        {
            return foundController.port;
        }

        return string.Empty;
    }

    /// <summary>
    /// Looks in active probes first, then in successful results. A probe kept only in the handshake
    /// list is not found.
    /// </summary>
    public FakeSearchController GetSearchControllerForController(SerialController controller)
    {
        foreach (FakeSearchController searchController in activeSearchControllers)
        {
            if (searchController.controller == controller)
            {
                return searchController;
            }
        }

        foreach (FakeSearchController searchController in successfulSearchControllers)
        {
            if (searchController.controller == controller)
            {
                return searchController;
            }
        }

        return null;
    }

    /// <summary>
    /// Removing the result means GetPortForUID no longer returns that port and later searches no
    /// longer skip it for that reason.
    /// </summary>
    public void MarkSearchingControllerComplete(SerialController controller)
    {
        var searchController = GetSearchControllerForController(controller);
        if (searchController != null && successfulSearchControllers.Contains(searchController))
        {
            successfulSearchControllers.Remove(searchController);
        }
    }

    public void HandleSearchControllerModules(SerialController controller, SerialControllerModules modules)
    {
        FakeSearchController searchController = GetSearchControllerForController(controller);
        if (searchController != null)
        {
            // Only a non-null UID or a non-empty board name overwrites the earlier value, and
            // RecieveModules is called either way.
            if (modules.uID != null)
            {
                searchController.uid = modules.uID;
            }

            if (modules.namedBoard != string.Empty)
            {
                searchController.namedBoard = modules.namedBoard;
            }

            searchController.RecieveModules();
        }
    }

    public void HandleSearchControllerError(SerialController controller)
    {
        FakeSearchController searchController = GetSearchControllerForController(controller);
        if (searchController != null)
        {
            searchController.Abort();
        }
    }

    public void HandleControllerFullyStopped(SerialController source)
    {
        // Only running probes are checked, and the first match handles the close.
        if (activeSearchControllers.Count > 0) //purely for the search process
        {
            foreach (FakeSearchController searchController in activeSearchControllers)
            {
                if (searchController.controller == source)
                {
                    searchController.HandlePortClosed();
                    return;
                }
            }
        }
    }

    public void HandleControllerHandshake(SerialController source)
    {
        FakeSearchController searchController = GetSearchControllerForController(source);
        if (searchController != null)
        {
            searchController.RecieveHandshake();
        }
    }

    /// <summary>
    /// Returns the first handshake result, in list order, on an allowed port the search does not
    /// own, or an empty string if there is none.
    /// </summary>
    public string GetFirstUnushedHandshakePort(List<string> possiblePorts)
    {
        FakeSearchController foundController = null;
        List<FakeSearchController> currentHandshakeControllers = new List<FakeSearchController>();
        currentHandshakeControllers.AddRange(handshakeSearchControllers);
        foreach (FakeSearchController searchController in currentHandshakeControllers)
        {
            if (possiblePorts.Contains(searchController.port) && !IsPortOwnedBySearch(searchController.port))
            {
                foundController = searchController;
                break;
            }
        }

        if (foundController != null)
        {
            return foundController.port;
        }

        return string.Empty;
    }

    public string GetFirstUnushedNamedBoardPort(List<string> possiblePorts, List<string> validBoardNames)
    {
        FakeSearchController foundController = null;
        List<FakeSearchController> currentHandshakeControllers = new List<FakeSearchController>();
        currentHandshakeControllers.AddRange(handshakeSearchControllers);
        foreach (FakeSearchController searchController in currentHandshakeControllers)
        {
            // Same as the handshake lookup, but the probe's reported board name must also appear
            // in validBoardNames.
            if (possiblePorts.Contains(searchController.port) && !IsPortOwnedBySearch(searchController.port) && validBoardNames.Contains(searchController.namedBoard))
            {
                foundController = searchController;
                break;
            }
        }

        if (foundController != null)
        {
            return foundController.port;
        }

        return string.Empty;
    }
}
