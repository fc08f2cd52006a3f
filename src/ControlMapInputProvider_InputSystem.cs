/*
 * Wraps a single Unity Input System action with one binding as a control value source. Only the
 * binding path is persisted: Initialize creates an unbound action, and Restore rebuilds the action
 * from the saved path. RecieveControl replaces any existing binding and copies its effective path
 * back into binding. Enable and Disable turn the action on and off, and ReadCurrent reads it as a
 * float, optionally smoothed. The first resolved control decides the display name and the control
 * value type.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using JalveVio.Bottango;
using UnityEngine;
using UnityEngine.InputSystem;

//Represents a binding between a physical device and a virtual control axes whose value we want to read and map
public class ControlMapInputProvider_InputSystem : IControlMapInputProvider
{
    public static readonly Vector2 rampRangeMin = new Vector2(0.02f, 10f);
    public static readonly Vector2 rampRangeMax = new Vector2(1, 50f);
    public static readonly Vector2 rampChangeRate = new Vector2(3, 125);

    [JsonProperty]
    public string binding;

    [JsonIgnore]
    public InputAction inputAction;

    [JsonIgnore]
    private InputSmoother smoother;

    public IControlMapInputProvider Clone()
    {
        ControlMapInputProvider_InputSystem newControlMapInputProvider = new ControlMapInputProvider_InputSystem();
        newControlMapInputProvider.binding = binding;
        newControlMapInputProvider.Restore();
        return newControlMapInputProvider;
    }

    //Is the device this controller is tied to currently available
    public bool Connected()
    {
        // A binding that resolves to no control counts as disconnected, the same as having no
        // action.
        if (inputAction == null)
        {
            return false;
        }

        if (inputAction.controls.Count == 0)
        {
            return false;
        }

        return true;
    }

    //temorpary stop tracking and reading input 
    public void Disable()
    {
        if (inputAction != null && inputAction.enabled)
        {
            inputAction.Disable();
        }
    }

    //permanent dispose of resoures
    public void Dispose()
    {
        if (inputAction != null)
        {
            inputAction.Disable();
            inputAction.Dispose();
        }
    }

    //start listening for and reading input
    public void Enable()
    {
        if (inputAction != null && !inputAction.enabled)
        {
            inputAction.Enable();
        }
    }

    public string GetDisplayName()
    {
        if (Connected())
        {
            var bindingDescription = inputAction.controls[0].path;
            // In the pattern, " -/" is a range from space to slash, so that punctuation survives
            // along with letters and digits, while angle brackets and other symbols are dropped.
            bindingDescription = new Regex("[^a-zA-Z0-9 -/]").Replace(bindingDescription, "");

            // Leading slashes are trimmed, then the path is cut back to its first segment.
            // Example: "<Gamepad>/leftStick/x" becomes "Gamepad/leftStick/x", then "Gamepad", so
            // the name ends with "[Gamepad]".
            while (bindingDescription.Length > 0 && (bindingDescription[0] == '/' || bindingDescription[0] == '\\'))
            {
                bindingDescription = bindingDescription.Remove(0, 1);
            }

            while (System.IO.Path.GetDirectoryName(bindingDescription) is string directory && !string.IsNullOrEmpty(directory))
            {
                bindingDescription = directory;
            }

            return inputAction.controls[0].displayName + " [" + bindingDescription + "]";
        }
        else if (inputAction.bindings.Count > 0)
        {
            return InputControlPath.ToHumanReadableString(inputAction.bindings[0].effectivePath);
        }
        return string.Empty;
    }

    //fill out the base data when a new instance is created
    public void Initialize()
    {
        inputAction = new InputAction("Generic Action", binding: null);
        inputAction.expectedControlType = "Axis";
        smoother = new InputSmoother();
    }

    //generate base data after deserialization
    public void Restore()
    {
        // A null or empty saved binding gives an unbound action, as Initialize does.
        if (binding == string.Empty || binding == null)
        {
            inputAction = new InputAction("Generic Action", binding: null);
        }
        else
        {
            inputAction = new InputAction("Generic Action", binding: binding);
        }
        inputAction.expectedControlType = "Axis";
        smoother = new InputSmoother();
    }

    public void RecieveControl(InputControl control)
    {
        // An action that already has a binding is disposed and replaced, so the action never holds
        // more than one binding and bindings[0] is the one just added.
        if (inputAction.bindings.Count > 0)
        {
            inputAction.Disable();
            inputAction.Dispose();

            inputAction = new InputAction("Generic Action", binding: null);
            inputAction.expectedControlType = "Axis";
        }
        inputAction.AddBinding(control);
        RefreshBinding();
    }

    public void RefreshBinding()
    {
        binding = inputAction.bindings[0].effectivePath;
    }

    public float ReadCurrent(IControlMapInputProviderProcessingConfig processingConfig = null)
    {
        if (!Connected())
        {
            return 0;
        }

        if (processingConfig != null)
        {
            if (processingConfig is InputSystemProcessingConfig)
            {
                // Smoothing applies only to an InputSystemProcessingConfig. Any other config, or
                // none, returns the raw value.
                return smoother.Update(inputAction.ReadValue<float>(), (processingConfig as InputSystemProcessingConfig).smoothingMaster, 
                    rampChangeRate, rampRangeMin, rampRangeMax, (processingConfig as InputSystemProcessingConfig).smoothingClampRange);
            }
        }
        return inputAction.ReadValue<float>();
    }

    public void InitializeForRecordingWillBegin(long? expectedRecordingTime)
    {
       
    }

    public void FinalizeAtRecordingEnd()
    {
       
    }

    public LiveInputUtilities.ControlValueType GetControlValueType()
    {
        // Returns Invalid when no control has resolved; otherwise the type comes from the first
        // control.
        if (inputAction == null || inputAction.controls.Count == 0)
        {
            return LiveInputUtilities.ControlValueType.Invalid;
        }
        return LiveInputUtilities.GetControlValueTypeForControl(inputAction.controls[0]);
    }

    public bool ImmediateReadable()
    {
        return true;
    }
}
