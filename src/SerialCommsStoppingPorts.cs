/*
 * Tracks serial controllers whose ports are being closed, pairing each controller with its port
 * name and the time stopping began. AddStoppingPort refuses a controller or a port name that is
 * already listed, so entries added through it stay unique on both. ClearStoppingPort removes an
 * entry once closing is finished. The query helpers build fresh lists from the entries on every
 * call.
 */
using CalveVan;
using System.Collections.Generic;
using UnityEngine;



public class SerialCommsStoppingPorts
{
    /// <summary>
    /// Public, so code outside this class can also change it directly.
    /// </summary>
    public List<StoppingPortInProgress> stoppingPortInProgresses = new List<StoppingPortInProgress>();
    public class StoppingPortInProgress
    {
        public SerialController controller;
        public string portName;
        /// <summary>
        /// Taken from SerialTime.Now when the entry is added.
        /// </summary>
        public long stoppingStartTime;
    }

    public void AddStoppingPort(SerialController controller)
    {
        if (ControllerIsStopping(controller))
        {
            Debug.LogWarning("Adding a stopping controller that is already stopping");
            return;
        }

        if (PortIsStopping(controller.Port))
        {
            Debug.LogWarning("Adding a stopping port name that is already stopping");
            return;
        }

        Debug.LogWarning("Adding a stopping controller " + controller.Name + " with port " + controller.Port);
        StoppingPortInProgress newStoppingPortInProgress = new StoppingPortInProgress();
        newStoppingPortInProgress.controller = controller;
        // The port name is stored at add time, so the entry keeps that name even if the
        // controller's port changes later.
        newStoppingPortInProgress.portName = controller.Port;
        newStoppingPortInProgress.stoppingStartTime = SerialTime.Now;
        stoppingPortInProgresses.Add(newStoppingPortInProgress);

    }

    /// <summary>
    /// Finds the entry by controller, not by port name. A different portName only logs a warning,
    /// and the entry is removed anyway.
    /// </summary>
    public void ClearStoppingPort(SerialController controller, string portName)
    {
        if (!ControllerIsStopping(controller))
        {
            Debug.LogWarning("Removing a stopping controller that is not already stopping");
            return;
        }

        // The check above ensures the loop finds an entry, so this is non-null after the loop.
        StoppingPortInProgress stoppingPortInProgress = null;

        for (int i = 0; i < stoppingPortInProgresses.Count; i++)
        {
            if (stoppingPortInProgresses[i].controller == controller)
            {
                stoppingPortInProgress = stoppingPortInProgresses[i];
                break;
            }
        }

        if (stoppingPortInProgress.portName != portName)
        {
            Debug.LogWarning("Removing a stopping controller with a mismatched port: " + portName + " in and found " + stoppingPortInProgress.portName);
        }

        Debug.LogWarning("Closing out and finalizing a closed controller: " + stoppingPortInProgress.controller.Name + " on port " + stoppingPortInProgress.portName);
        stoppingPortInProgresses.Remove(stoppingPortInProgress);
    }

    public bool ControllerIsStopping(SerialController serialController)
    {
        List<SerialController> controllers = GetAllStoppingPortControllers();

        // Rebuilds the controller list on every call, so each lookup scans all entries.
        return controllers.Contains(serialController);
    }

    public bool PortIsStopping(string portName)
    {
        List<string> allPorts = GetAllStoppingPortStrings();

        return allPorts.Contains(portName);
    }

    public List<string> GetAllStoppingPortStrings()
    {
        List<string> ports = new List<string>();

        foreach (var port in stoppingPortInProgresses)
        {
            ports.Add(port.portName);
        }

        return ports;
    }

    public List<SerialController> GetAllStoppingPortControllers()
    {
        List<SerialController> controllers = new List<SerialController>();

        foreach (var port in stoppingPortInProgresses)
        {
            controllers.Add(port.controller);
        }

        return controllers;
    }
}
