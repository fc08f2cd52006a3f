/*
 * Edits a caster's home behaviour, with one of two views. Curved casters get a float field for
 * HomeMovement; every other caster is cast to OnOffEventCaster and gets an on/off toggle. The
 * float edit is held in a local until focus ends, then it is applied, the driver is jogged to its
 * home target and an undo entry is registered. The toggle goes through SetOnAtHome, which commits
 * at once. HandleEvent resyncs the toggle when undo or redo touches that on/off state.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using UnityEngine.UI;

public class EventHomeConfigurationCell : BaseMenu
{
    [SerializeField]
    public GameObject homeMovementGroup = default;
    [SerializeField]
    public GameObject homeOnOffGroup = default;

    //curved
    [SerializeField]
    public StudioFloatInputField movementInputField = default;

    //anything else
    [SerializeField]
    public JalveVioToggle homeOnOffToggle = default;

    /// <summary>
    /// Kept for SetOnAtHome and HandleEvent, which run after Configure returns.
    /// </summary>
    private EventCaster eventCaster;
    /// <summary>
    /// Replaced at each focus start and completed at focus end.
    /// </summary>
    private CurvedEventCasterHomeMovementCommandState homeMovementCommandState;

    /// <summary>
    /// Precondition: a caster that is not curved must be an OnOffEventCaster, because the cast
    /// result is dereferenced.
    /// </summary>
    public void Configure(EventCaster eventCaster)
    {
        base.Configure();

        this.eventCaster = eventCaster;

        if (eventCaster is CurvedEventCaster)
        {
            // Only one of the two groups is shown, chosen by the caster's type.
            homeMovementGroup.SetActive(true);
            homeOnOffGroup.SetActive(false);

            // Buffer written by the field's setter; the caster changes only when focus ends.
            float holder = (eventCaster as CurvedEventCaster).HomeMovement;
            movementInputField.Configure(() =>
            {
                return (eventCaster as CurvedEventCaster).HomeMovement;
            },
            (float val) =>
            {
                holder = val;
            },
            () =>
            {
                return null;
            },
            (ICommandState cs, float val) =>
            {
                return;
            });

            movementInputField.OnFocusStart += () =>
            {
                // Built when editing begins, before HomeMovement is changed.
                homeMovementCommandState = new CurvedEventCasterHomeMovementCommandState(eventCaster as CurvedEventCaster);
            };

            movementInputField.OnFocusEnd += () =>
            {
                if (movementInputField.inputField.wasCanceled)
                {
                    // Reloads the buffer so a discarded entry is not committed on a later focus
                    // end.
                    holder = (eventCaster as CurvedEventCaster).HomeMovement;
                    return;
                }

                // An exact comparison: an unchanged value sends no jog and registers no undo.
                if ((eventCaster as CurvedEventCaster).HomeMovement != holder)
                {
                    (eventCaster as CurvedEventCaster).HomeMovement = holder;
                    // Jogs the driver to its home target after the new home value is set.
                    Jogger.SendJog(new List<IAnimatableDriverTarget>() { eventCaster.GetAnimatableDriver().GetHomeTarget() });
                    homeMovementCommandState.newHome = holder;
                    StudioUndo.Instance.RegisterCommandState(homeMovementCommandState);
                }
            };
            // The return keeps the on/off setup below from running for curved casters.
            return;
        }
        homeMovementGroup.SetActive(false);
        homeOnOffGroup.SetActive(true);

        // The initial toggle state is set without animation; the undo refresh passes true.
        homeOnOffToggle.SetState((eventCaster as OnOffEventCaster).onAtHome, false);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Guarded because the manager instance can be null at teardown.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void SetOnAtHome(bool onAtHome)
    {
        // Created before onAtHome is changed, then completed with newOn after the change.
        OnOffEventCasterHomeOnCommandState cs = new OnOffEventCasterHomeOnCommandState(eventCaster as OnOffEventCaster);

        (eventCaster as OnOffEventCaster).onAtHome = onAtHome;
        Jogger.SendJog(new List<IAnimatableDriverTarget>() { eventCaster.GetAnimatableDriver().GetHomeTarget() });

        cs.newOn = onAtHome;
        StudioUndo.Instance.RegisterCommandState(cs);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged eventAsUndo = baseEvent as UIEvent_UndoStackChanged;

            // Added entries come from this cell's own edits, which the toggle already shows; undo
            // and redo change onAtHome behind it, so the toggle is redrawn with animation.
            if (StudioUndo.CommandStateIsOrContainsType<OnOffEventCasterHomeOnCommandState>(eventAsUndo.commandState))
            {
                if (eventAsUndo.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Added)
                {
                    homeOnOffToggle.SetState((eventCaster as OnOffEventCaster).onAtHome, true);
                }
            }
        }
    }

}
