/*
 * Shows the details panel for the selected driver: a live toggle, a delete button and a list of
 * section components that each configure from the chosen controller. When a different controller
 * is selected, the sections are paused and a refresh animation plays. The panel is rebuilt and the
 * sections resumed only when that animation raises its "refresh" event. Disabling the panel also
 * marks it for refresh, and OnEnable reconfigures it and resumes any sections left paused. Undo
 * and redo of driver creation or deletion are turned into selection events, so the panel moves to
 * a driver that still exists.
 */
using CalveVan;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango;

public class HardwareMenuDriverDetails : MonoBehaviour, IEventResponder, IAnimationEventResponder_Event
{
    /// <summary>
    /// Built once, from the matching component on each entry of sectionParents, in the same order.
    /// </summary>
    private List<IHardwareMenuDriverDetailsSection> combinedSections;
    [SerializeField] private List<GameObject> sectionParents;
    [SerializeField] GameObject advancedSectionParent;
    [SerializeField] GameObject deleteDriverButton;

    [SerializeField] JalveVioToggle liveToggle;
    [SerializeField] Animation refreshAnimation;

    private bool shouldRefresh;
    private bool sectionsPaused;
    private SerialController selectedController;
    private SerialControllerMetaData selectedMetaData;

    public void Configure(SerialController selectedController)
    {
        // In this project mode the advanced section and the delete button are hidden.
        if(ProjectDefaults.Instance.BoltProject)
        {
            advancedSectionParent.SetActive(false);
            deleteDriverButton.SetActive(false);
        }

        // A null argument falls back to the default controller; for example, the first OnEnable
        // passes the still-null field and ends up on the default.
        if(selectedController == null)
        {
            selectedController = SerialCommsManager.Instance.GetDefaultController();
        }
        
        this.selectedController = selectedController;
        selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);

        // The toggle reads as live when autoconnect is not disabled.
        liveToggle.SetState(!selectedMetaData.AutoconnectDisabled, false);

        // Only the first call builds the section list; later calls reuse it, so sectionParents
        // must be set before the first Configure.
        if(combinedSections == null)
        {
            combinedSections = new List<IHardwareMenuDriverDetailsSection>();
            foreach (GameObject g in sectionParents)
            {
                combinedSections.Add(g.GetComponent<IHardwareMenuDriverDetailsSection>());
            }
        }

        foreach(IHardwareMenuDriverDetailsSection section in combinedSections)
        {
            section.Configure(selectedController);
        }
    }

    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDisable()
    {
        // Marks the panel for refresh so a pending "refresh" animation event can complete the
        // rebuild; OnEnable clears the mark after reconfiguring.
        shouldRefresh = true;
    }

    private void OnEnable()
    {
        Configure(selectedController);
        // Resumes sections that a selection change paused but that the refresh animation never
        // resumed, for example because the panel was disabled in between.
        if (sectionsPaused)
        {
            foreach (IHardwareMenuDriverDetailsSection section in combinedSections)
            {
                section.Resume();
            }
            sectionsPaused = false;
        }
        shouldRefresh = false;
    }

    void OnDestroy()
    {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void HandleLiveToggle(bool isOn)
    {
        SerialCommsManager.Instance.SetControllerLive(selectedController, isOn);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerStatusChanged statusEvent && statusEvent.serialController == selectedController)
        {
            liveToggle.SetState(!selectedMetaData.AutoconnectDisabled, true);
        }
        else if (baseEvent is UIEvent_ControllerSelected controllerSelectedEvent)
        {
            // A new controller updates the stored fields at once, but the sections are only
            // reconfigured when the refresh animation event fires.
            if (selectedController != controllerSelectedEvent.controller)
            {
                selectedController = controllerSelectedEvent.controller;
                selectedMetaData = SerialCommsManager.Instance.GetMetaDataForController(selectedController);

                foreach (IHardwareMenuDriverDetailsSection section in combinedSections)
                {
                    section.Pause();
                }

                shouldRefresh = true;
                sectionsPaused = true;
                refreshAnimation.Play();
            }
            else
            {
                // Reselecting the same controller reconfigures immediately, with no animation.
                Configure(selectedController);
            }
        }
        else if(baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            // Applying a creation selects the new controller and reverting it goes back to the
            // default; deletion does the reverse.
            if(undoEvent.commandState is ControllerCreatedCommandState created)
            {
                if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(created.controller));
                }
                else if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));
                }
            }
            else if (undoEvent.commandState is ControllerDeletedCommandState deleted)
            {
                if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));
                }
                else if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(deleted.controller));
                }

            }
        }
    }

    public void OnAnimationEvent(AnimationClip clip, string animationEvent)
    {
        // The rebuild needs both this event name and a pending refresh, so the animation has no
        // effect unless a selection change or a disable marked the panel.
        if(animationEvent == "refresh" && shouldRefresh)
        {
            Configure(selectedController);
            foreach (IHardwareMenuDriverDetailsSection section in combinedSections)
            {
                section.Resume();
            }
            sectionsPaused = false;
            shouldRefresh = false;
        }
    }

    public void HandleDelete()
    {
        // At least two controllers must exist; otherwise the "Only Driver" notice is shown.
        if(SerialCommsManager.Instance.GetAllControllers().Count > 1)
        {
            List<IHardwareEffector> effectors = SerialCommsManager.Instance.GetMetaDataForController(selectedController).Effectors;
            bool needsNewController = false;

            // Stops at the first effector for which the default-controller lookup, given the
            // selected controller as its third argument, returns null. That case blocks the
            // deletion.
            foreach(IHardwareEffector effector in effectors)
            {
                if(SerialCommsManager.Instance.GetDefaultControllerForHardwareEffector(effector, false, selectedController) == null)
                {
                    needsNewController = true;
                    break;
                }
            }

            if(needsNewController)
            {
                GenericModalData modalData = new GenericModalData("Cannot delete driver", "You cannot delete this driver, as it is the only driver that has a compatible communication type of it's associated motors and effectors. Delete those effectors or assign them to a new compatible driver to delete this one.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                return;
            }

            GenericModalData genericModalData;

            genericModalData = new GenericModalData("Delete Driver?", "Are you sure you want to delete this driver? All associated motors will be assigned to the default driver.", () =>
            {
                // Runs when the user confirms. The index and metadata are read before
                // DeleteController, so the undo state can put the driver back in its old position.
                SerialController toDelete = selectedController;
                int indexDeleted = SerialCommsManager.Instance.GetAllControllers().IndexOf(toDelete);
                SerialControllerMetaData metaDataDeleted = SerialCommsManager.Instance.GetMetaDataForController(toDelete);
                List<IHardwareEffector> effectorsDeleted = SerialCommsManager.Instance.DeleteController(toDelete, true, true);

                // The panel moves to the default controller before the undo state is registered.
                EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));

                StudioUndo.Instance.RegisterCommandState(new ControllerDeletedCommandState(toDelete, indexDeleted, metaDataDeleted, effectorsDeleted));
            });

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
            return;
        }

        GenericModalData modalData2 = new GenericModalData();
        modalData2.titleText = "Only Driver";
        modalData2.bodyText = "This driver cannot be deleted because you must always have at least one driver.";
        modalData2.buttonType = GenericModalData.ButtonType.OneButton;
        modalData2.showClose = true;
        modalData2.buttonOneText = "OK";

        EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData2));
    }
}
