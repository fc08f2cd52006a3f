/*
 * Binds two numeric fields to a curved event caster. The max-speed field shows the reciprocal of
 * MaxNormalizedSpeed; the jog field shows JogSpeedMultiplier as a percentage. A speed edit is held
 * in a local while the field has focus, and it is written back with one undo entry only when focus
 * ends. A jog edit is written straight to the caster and no undo entry is made for it.
 */
using DG.Tweening;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;
using UnityEngine.UI;

public class CurvedEventSpeedConfigurationSubcell : BaseMenu
{
    [SerializeField]
    public StudioFloatInputField maxSpeedInput = default;
    [SerializeField]
    public StudioIntInputField jogSpeedInput = default;

    private CurvedEventCasterSpeedCommandState commandState;

    /// <summary>
    /// Precondition: part must be a CurvedEventCaster, because the cast result is used without a
    /// null check.
    /// </summary>
    public void Configure(Part part)
    {
        CurvedEventCaster eventCaster = part as CurvedEventCaster;
        // An input of 0 would become 1/0, which is infinity, so it is not applied.
        float cachedSpeed = (1f / eventCaster.MaxNormalizedSpeed);
        maxSpeedInput.Configure(() =>
        {
            // Getter: a MaxNormalizedSpeed of 0.5 displays as 2.
            return (1f / eventCaster.MaxNormalizedSpeed);
        },
        (float val) =>
        {
            // The setter only buffers the typed value, so the caster is untouched until focus
            // ends.
            cachedSpeed = val;
        },
        () =>
        {
            return null;
        },
        (ICommandState cs, float val) =>
        {
            return;
        });

        maxSpeedInput.OnFocusStart += () =>
        {
            // A new command state is made for each focus session, and the focus-end handler fills
            // it in.
            commandState = new CurvedEventCasterSpeedCommandState(eventCaster);
        };

        maxSpeedInput.OnFocusEnd += () =>
        {
            if (maxSpeedInput.inputField.wasCanceled || cachedSpeed == 0f)
            {
                // Resets the buffer to the caster's current value so a canceled or zero entry
                // cannot be applied later.
                cachedSpeed = (1f / eventCaster.MaxNormalizedSpeed);
                return;
            }

            // An approximate comparison avoids registering undo entries for float round-trip noise
            // in the reciprocal.
            if (!Mathf.Approximately((1f / eventCaster.MaxNormalizedSpeed), cachedSpeed))
            {
                // Example: entering 4 stores 0.25, which displays back as 4.
                eventCaster.MaxNormalizedSpeed = (1f / cachedSpeed);
                commandState.newSpeed = eventCaster.MaxNormalizedSpeed;               
                StudioUndo.Instance.RegisterCommandState(commandState);
            }
        };

        jogSpeedInput.Configure(() =>
        {
            // A multiplier of 1.5 shows as 150; entering 75 stores 0.75.
            return Mathf.RoundToInt(eventCaster.JogSpeedMultiplier * 100);
        },
        (int val) =>
        {
            eventCaster.JogSpeedMultiplier = val / 100f;
        },
        () =>
        {
            return null;
        },
        (ICommandState cs, int val) =>
        {
            return;
        });
    }

    
}
