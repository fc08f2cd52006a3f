/*
 * Status panel for the single selected effector part. It shows the part's indicator, a status
 * description and a live toggle, plus a resync button for live steppers. Configure and
 * UpdateSelectedMotor read the selection from StudioSelectionManager, and the handled events
 * refresh the view for this part or its controller. Each frame, Update moves the panel's left edge
 * to follow the hierarchy panel's width. SetLive tries to set the part live and either broadcasts
 * the change or explains the refusal in a modal. SynchronizeMotor jogs a motor instantly to its
 * home target and announces that synchronization has begun.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class MotorStatusPanel : BaseMenu
{
    [SerializeField] private EffectorStatusIndicator motorStatusIndicator;
    [SerializeField] private TextMeshProUGUI motorStatusText;
    [SerializeField] private GameObject resyncButton;
    [SerializeField] private GameObject resyncBadge;
    [SerializeField] private TextMeshProUGUI resyncText;
    [SerializeField] private JalveVioToggle liveToggle;
    [SerializeField] private Color studioColor;
    [SerializeField] private Color boltColor;
    [SerializeField] private Image bgImage;


    /// <summary>
    /// Keeps its previous value when the current selection is not an effector part; it is null
    /// before the first valid selection.
    /// </summary>
    private EffectorPart effectorPart;

    private RectTransform hierarchyPanelTransform;
    private UIPanelResizer hierarchyPanelResizer;

    public void SetHierarchyPanel(RectTransform hierarchyPanelTransform)
    {
        this.hierarchyPanelTransform = hierarchyPanelTransform;
        hierarchyPanelResizer = hierarchyPanelTransform.GetComponentInChildren<UIPanelResizer>();
        // The background colour depends on whether the project is a Bolt project.
        bgImage.color = ProjectDefaults.Instance.BoltProject ? boltColor : studioColor;
    }

    public override void Configure()
    {
        UpdateSelectedMotor();
        liveToggle.SetState(effectorPart.live, false);
    }

    public virtual void UpdateSelectedMotor()
    {
        bool newEffectorPart = false;
        // Only a selection that holds exactly one item counts; any other selection falls into the
        // error branch.
        ISelectable selectableItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if (selectableItem != null && selectableItem is EffectorPart)
        {
            // True only when the selection switched to a different part. It is passed negated as
            // SetState's second argument at the end of this method.
            newEffectorPart = effectorPart != selectableItem as EffectorPart;
            effectorPart = selectableItem as EffectorPart;
        }
        else
        {
            Debug.LogError("Motor status panel shown when effector part not selected");
        }

        motorStatusIndicator.Configure(effectorPart);
        // The indicator, text, resync button and toggle are all refreshed from effectorPart, which
        // may be the previous part if the selection was invalid.
        motorStatusText.text = effectorPart.GetEffectorStatusDescription();
        UpdateSyncButtonStatus();
        liveToggle.SetState(effectorPart.live, !newEffectorPart);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        // Until a part is known, no events are handled at all, including those meant for the base
        // menu.
        if (effectorPart == null)
            return;

        base.HandleEvent(baseEvent);

        switch (baseEvent)
        {
            case UIEvent_EffectorLiveChanged @event:
                if (@event.effector == effectorPart)
                {
                    UpdateSelectedMotor();
                    liveToggle.SetState(effectorPart.live, true);
                    UpdateSyncButtonStatus();
                }
                break;
            case UIEvent_MasterLiveStateChanged @_:
                UpdateSelectedMotor();
                UpdateSyncButtonStatus();
                break;
            case UIEvent_ControllerStatusChanged @event:
                if (@event.serialController == effectorPart.serialController)
                {
                    UpdateSelectedMotor();
                    UpdateSyncButtonStatus();
                }
                break;
            case UIEvent_BeginMotorSynchronization @_:
                // The resync button is hidden while synchronization runs; the end event rebuilds
                // it through UpdateSyncButtonStatus.
                resyncButton.SetActive(false);
                break;
            case UIEvent_EndMotorSynchronization @_:
                UpdateSyncButtonStatus();
                UpdateSelectedMotor();
                break;
        }
    }

    private void Update()
    {
        // If the spawner never provided the hierarchy panel, it is searched for every frame, and
        // the method returns until one exists.
        if(hierarchyPanelTransform == null)
        {
            HierarchyPanel hierarchyPanel = FindObjectOfType<HierarchyPanel>();
            if (hierarchyPanel != null)
            {
                SetHierarchyPanel(hierarchyPanel.transform as RectTransform);
            }
            else
                return;
        }

        // Example: hierarchy width 300 and resizer minSize 200 give 100, so this panel's left edge
        // moves 100 units right, by exactly the hierarchy's growth past its minimum.
        float width = hierarchyPanelTransform.sizeDelta.x - hierarchyPanelResizer.minSize;

        (transform as RectTransform).offsetMin = new Vector2(width, (transform as RectTransform).offsetMin.y);
    }

    public void SetLive(bool value)
    {
        // The part may refuse to go live, so the outcome is read back from effectorPart.live
        // rather than assumed from value.
        effectorPart.SetLive(value);
        if (effectorPart.live == value)
        {
            
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(effectorPart, effectorPart.live));
        }
        else if (value)
        {
            // The request failed, so the toggle is switched back off before the reason is shown.
            liveToggle.SetState(false, true);
            EffectorPart.CouldGoLiveResult couldGoLiveResult = effectorPart.GetCouldGoLiveResult();
            // Stays empty for any result other than the two collision kinds handled below.
            string description = "";
            if (couldGoLiveResult.result == EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision)
            {
                string name = "";
                // The colliding effector is named by its part name or its media path, depending on
                // its type; other types leave the name empty.
                if (couldGoLiveResult.collidedEffector is Part)
                {
                    name = (couldGoLiveResult.collidedEffector as Part).Name;
                }
                else if (couldGoLiveResult.collidedEffector is BotMediaEffector)
                {
                    name = (couldGoLiveResult.collidedEffector as BotMediaEffector).mediaPath.GetName();
                }
                description = "This effector cannot be set live. It has the same driver and configuration as another effector: " + name + ".";
            }
            else if (couldGoLiveResult.result == EffectorPart.CouldGoLiveResult.Result.SelfCollision)
            {
                description = "This effector cannot be set live. It has the the same pin used more than once.";
            }

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this effector live", description)));
            
        }
    }

    private void UpdateSyncButtonStatus()
    {
        // Only steppers that are live get the button. The badge shows only when desynced, and the
        // label reads "Synchronize" when desynced and "Resynchronize" when synced.
        if(effectorPart is Stepper)
        {
            EffectorStatus effectorStatus = effectorPart.GetEffectorStatus();
            if(effectorStatus == EffectorStatus.LiveAndDesynced || effectorStatus == EffectorStatus.LiveAndSynced)
            {
                resyncButton.SetActive(true);
                resyncBadge.SetActive(effectorStatus == EffectorStatus.LiveAndDesynced);
                resyncText.text = (effectorStatus == EffectorStatus.LiveAndDesynced) ? "Synchronize" : "Resynchronize";
            }
            else
            {
                resyncButton.SetActive(false);
            }
        }
        else
        {
            resyncButton.SetActive(false);
        }
    }

    public void SynchronizeMotor()
    {
        Motor motor = effectorPart as Motor;
        // The motor is marked unsynchronized before it is driven home.
        motor.SetSynchronized(false);

        if (motor.GetAnimatableDriver() is DirectMotorDriver driver)
        {
            // The home target ignores parent animatable drivers, and the jog is sent as instant.
            IAnimatableDriverTarget calibrateMin = driver.GetHomeTargetIgnoringParentAnimatableDrivers();
            Jogger.JogParams jogParams = new Jogger.JogParams(new List<IAnimatableDriverTarget>() { calibrateMin });
            jogParams.instant = true;
            Jogger.SendJog(jogParams);

            // Other listeners hear of the lost sync first, then the panel refreshes, and last the
            // begin event hides the resync button.
            EventsManager.Instance.SendEvent(new UIEVent_MotorSynchronizationChanged(motor, false));
            UpdateSelectedMotor();

            EventsManager.Instance.SendEvent(new UIEvent_BeginMotorSynchronization(motor));
        }
        else
        {
            Debug.LogError("Syncronizing motor's driver is not a direct motor driver!");
        }
    }

    
}
