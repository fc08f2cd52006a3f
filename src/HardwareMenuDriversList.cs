/*
 * Keeps one HardwareMenuDriverCell, cloned from a hidden template, for each controller
 * SerialCommsManager knows about. UpdateDriverList runs on enable, on Configure and on controller
 * created or destroyed events. It removes cells whose controller is gone, adds cells for new
 * controllers and chooses which new cell starts selected. In BoltProject mode the add-driver
 * button is hidden and one board's cell is moved to the end of the list.
 */
using CalveVan;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

public class HardwareMenuDriversList : MonoBehaviour, IEventResponder
{
    [SerializeField] private HardwareMenuDriverCell controllerCellTemplate;
    [SerializeField] private JalveVioButton addDriverButton;

    /// <summary>
    /// The keys are the controllers that already have a cell, which is how repeated rebuilds avoid
    /// making duplicates.
    /// </summary>
    private Dictionary<SerialController, HardwareMenuDriverCell> controllersToCells = new Dictionary<SerialController, HardwareMenuDriverCell>();

    /// <summary>
    /// False until the first UpdateDriverList finishes. The first build selects the default
    /// controller's cell; later builds follow the last UIEvent_ControllerSelected.
    /// </summary>
    private bool initialBuild = false;

    private void Awake()
    {
        controllerCellTemplate.gameObject.SetActive(false);
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDestroy()
    {
        if(EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    private void OnEnable()
    {
        UpdateDriverList();
    }

    public void Configure()
    {
        if (ProjectDefaults.Instance.BoltProject)
        {
            addDriverButton.gameObject.SetActive(false);
        }
        UpdateDriverList();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_ControllerCreated eCreated:
                UpdateDriverList();
                break;
            case UIEvent_ControllerDestroyed eDestroyed:
                UpdateDriverList();
                break;
            default: break;
        }
    }

    private void UpdateDriverList()
    {
        // Instantiate copies the template's active state, so the template is switched on while
        // cloning and off again at the end.
        controllerCellTemplate.gameObject.SetActive(true);

        //used to clean out controllers that get removed
        List<SerialController> controllersToMaybeDestroy = new List<SerialController>();
        // Removals are gathered first and applied after this loop, because changing a Dictionary
        // while enumerating its Keys throws.
        foreach (SerialController controller in controllersToCells.Keys)
        {
            if (!SerialCommsManager.Instance.GetAllControllers().Contains(controller))
            {
                controllersToMaybeDestroy.Add(controller);
            }
        }
        foreach (SerialController controller in controllersToMaybeDestroy)
        {
            GameObject.Destroy(controllersToCells[controller].gameObject);
            controllersToCells.Remove(controller);
        }

        UIEvent_ControllerSelected lastSelected = EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerSelected>();
        //create any new ones
        foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            if (!controllersToCells.ContainsKey(controller))
            {
                HardwareMenuDriverCell newController = Instantiate(controllerCellTemplate, controllerCellTemplate.transform.parent, true);
                newController.Configure(controller);
                controllersToCells.Add(controller, newController);
                // After the first build, a new cell is selected only if its controller matches the
                // last selected one. On the first build, or when no selection event was ever sent,
                // the default controller's cell is selected.
                if (lastSelected != null && initialBuild)
                {
                    if (lastSelected.controller == controller)
                    {
                        newController.SetSelected(true);
                    }
                }
                else
                {
                    if (controller == SerialCommsManager.Instance.GetDefaultController())
                    {
                        newController.SetSelected(true);
                    }
                }
            }
        }

        //for bolt, make sure the pump is last
        if (ProjectDefaults.Instance.BoltProject &&
            SerialCommsManager.Instance.GetAllControllers().Count > 1)
        {
            SerialController daughterbot = null;
            foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
            {
                // The first controller whose named board is "SOLAR" is moved to the last sibling.
                // With one controller, or none matching, the order is left as created.
                if (SerialCommsManager.Instance.GetMetaDataForController(controller).communicationTypeMetaData.sharedSerialAPIMetadata.namedBoard == "SOLAR")
                {
                    daughterbot = controller;
                    break;
                }
            }

            if (daughterbot != null)
            {
                controllersToCells[daughterbot].transform.SetAsLastSibling();
            }
        }

        initialBuild = true;
        controllerCellTemplate.gameObject.SetActive(false);
    }
}
