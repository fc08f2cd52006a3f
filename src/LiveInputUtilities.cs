using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Classifies input controls by the kind of value they give, and runs the listen-for-input rebind.
/// </summary>
public static class LiveInputUtilities
{
    /// <summary>
    /// Digital: 0 or 1 (keys, buttons). Analog: 0..1 (triggers, stick directions). SignedDigital:
    /// -1, 0 or 1 (d-pad axes). SignedAnalog: -1..1 (stick axes, twist). Audio: a volume level.
    /// </summary>
    public enum ControlValueType
    {
        Invalid,
        Digital,
        Analog,
        SignedDigital,
        SignedAnalog,
        Audio
    }

    static InputActionRebindingExtensions.RebindingOperation activeRebind;

    public static ControlValueType GetControlValueTypeForControl(InputControl control)
    {
        if (control == null)
        {
            return ControlValueType.Invalid;
        }
        if (control is ButtonControl)
        {
            // Stick directions and trigger buttons report how far they are pushed.
            if ((control.parent is StickControl && !(control.parent is DpadControl)) || control.name.ToLowerInvariant().Contains("trigger") && control.device is Gamepad)
            {
                return ControlValueType.Analog;
            }
            return ControlValueType.Digital;
        }
        if (control is AxisControl)
        {
            return control.parent is DpadControl ? ControlValueType.SignedDigital : ControlValueType.SignedAnalog;
        }
        return ControlValueType.Invalid;
    }

    /// <summary>
    /// Waits for a control to be actuated and hands it to the provider. With exclusiveTypes set, only
    /// controls of those value types are taken; with requiredDevice set, only controls of that
    /// device. Any rebind already waiting is cancelled first.
    /// </summary>
    public static void RunRebindingOperation(IControlMapInputProvider provider, List<ControlValueType> exclusiveTypes,
        Action<IControlMapInputProvider> onComplete, InputDevice requiredDevice)
    {
        CancelActiveRebind();

        var inputSystemProvider = provider as ControlMapInputProvider_InputSystem;
        if (inputSystemProvider == null)
        {
            Debug.LogWarning("Rebinding needs an Input System provider");
            return;
        }

        activeRebind = new InputActionRebindingExtensions.RebindingOperation()
            .WithControlsExcluding("<Mouse>/position")
            .WithControlsExcluding("<Mouse>/delta")
            .OnComplete(operation =>
            {
                InputControl control = operation.selectedControl;
                operation.Dispose();
                activeRebind = null;

                bool wrongDevice = requiredDevice != null && control.device != requiredDevice;
                bool wrongType = GetControlValueTypeForControl(control) == ControlValueType.Invalid
                    || (exclusiveTypes != null && !exclusiveTypes.Contains(GetControlValueTypeForControl(control)));
                if (wrongDevice || wrongType)
                {
                    // Keep listening until a fitting control moves.
                    RunRebindingOperation(provider, exclusiveTypes, onComplete, requiredDevice);
                    return;
                }

                inputSystemProvider.RecieveControl(control);
                onComplete?.Invoke(provider);
            })
            .OnCancel(operation =>
            {
                operation.Dispose();
                activeRebind = null;
            })
            .Start();
    }

    public static void CancelActiveRebind()
    {
        if (activeRebind != null)
        {
            var rebind = activeRebind;
            activeRebind = null;
            rebind.Cancel();
            rebind.Dispose();
        }
    }
}
