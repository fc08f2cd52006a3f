/*
 * Runs the editor flow for adding a live control map to a control scheme or rebinding one, and
 * records the current step in editState. BeginAddControl offers the parts that can still be
 * controlled. The chosen part opens an input-selection modal. Auto-detection or one of the direct
 * Set methods then creates the map if it is new, attaches an input provider at
 * rebindingBindingIndex, and finishes in ShowMapSettings. ShowMapSettings and Practice each build
 * an AnimationRecorder and jog the parts to their live input, and Update feeds that recorder once
 * the jog is over. The settings hint's Done action or Dispose registers a new map once on the
 * parent scheme, ends the recorder and sends the closing UI events.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Instance of editing a LiveControlMap in a ControlScheme
/// </summary>
public class LiveControlMapEditInstance
{
    /// <summary>
    /// The scheme that a new map is registered on. Only BeginAddControl sets it.
    /// </summary>
    public ControlScheme rebindingParentScheme = null;
    public ILiveControlMap rebindingControlMap = null;
    /// <summary>
    /// The binding slot that receives the input provider. It is reset to 0 whenever a new map is
    /// created.
    /// </summary>
    public int rebindingBindingIndex = 0;
    /// <summary>
    /// True while the map being configured does not exist yet. Each input-setting method then
    /// creates the map from the selected part before attaching a provider.
    /// </summary>
    public bool rebindingIsNew = false;
    /// <summary>
    /// Set together with rebindingIsNew, and cleared when the map is registered by the done
    /// delegate or Dispose, so the map is registered at most once. AbortBinding clears it so that a
    /// cancelled new map is never registered.
    /// </summary>
    bool registerOnComplete = false;

    AnimationRecorder practiceRecorder = null;
    /// <summary>
    /// True from the moment a jog is sent until it completes. Update does not drive the recorder
    /// during that time.
    /// </summary>
    bool joggingToLiveInput = false;

    ISelectable selectable = null;

    public enum EditState
    {
        SelectAnimatable, SelectInput, AutoBinding, MapSettings, Practice
    }

    public EditState editState = EditState.SelectAnimatable;

    /// <summary>
    /// True whenever a control map is held, whether it was set for rebinding or settings or created
    /// for a new control.
    /// </summary>
    public bool RebindingInProcess { get { return rebindingControlMap != null; } }

    public void Update()
    {
        // Feeds the practice recorder only when one exists and the jog to live input has finished.
        if (practiceRecorder != null && !joggingToLiveInput)
        {
            practiceRecorder.UpdateWhilePracticing();
        }
    }

    public void BeginAddControl(ControlScheme scheme)
    {
        editState = EditState.SelectAnimatable;

        List<ISelectable> selectableParts = new List<ISelectable>();

        rebindingParentScheme = scheme;
        List<IAnimatable> allAnimatables = PartDepot.Instance.GetAllAnimatables();
        // A part is offered only if it is animatable, no map in the scheme already drives it or
        // any of its sibling animatables, and no other animatable obscures it.
        foreach (Part part in PartDepot.Instance.GetAllParts())
        {
            if (part is IAnimatable)
            {
                bool hasSelfControlMap = false;
                bool hasSiblingControlMap = false;
                List<IAnimatable> alreadySelectedSiblings = ((IAnimatable)part).GetAnimatableDriver().GetAllSiblingAnimatables();
                foreach (ILiveControlMap controlMap in scheme.GetControlMaps())
                {
                    if (controlMap.animatable == part)
                    {
                        hasSelfControlMap = true;
                    }
                    if(alreadySelectedSiblings.Contains(controlMap.animatable))
                    {
                        hasSiblingControlMap = true;
                    }
                }

                bool blocked = ObscuredAnimatableUtility.GetAnimatableThatObscuresAnimatable(part as IAnimatable, allAnimatables) != null;
                if (!hasSelfControlMap && !blocked && !hasSiblingControlMap)
                {
                    selectableParts.Add(part);
                }
            }
        }

        rebindingIsNew = true;
        registerOnComplete = true;

        EventsManager.Instance.SendEvent(new UIEvent_HideEditControlSchemeModal());

        // The chosen part is passed to OnAddControlSelection. The hint's Cancel button calls the
        // same method with null.
        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectableParts, OnAddControlSelection);

        EventsManager.Instance.SendEvent(new UIEvent_ShowHint(new HintData("Select a part", "Select a part to add a control input.", "Cancel", delegate { OnAddControlSelection(null); })));
    }

    private void OnAddControlSelection(ISelectable selectable)
    {
        editState = EditState.SelectInput;
        // Null means the user cancelled. The indication stops and the scheme modal returns, with
        // no part stored.
        if(selectable == null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
            return;
        }
        this.selectable = selectable;

        EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlInputSelectionModal(this));
    }

    public void RebindInputOnMapAndBindingIndex(ILiveControlMap map, int bindingIndex)
    {
        editState = EditState.SelectInput;
        rebindingIsNew = false;

        // If a dimensional-movement map is already being edited and the map passed in is a
        // different one, it is treated as a submap. The dimensional map stays the target, and the
        // submap-local index is translated to an overall one. For example, if the submap's indexes
        // are [2, 3], a bindingIndex of 1 becomes 3.
        if(map != rebindingControlMap && rebindingControlMap is ControlMap_DimensionalMovement)
        {
            ControlMap_DimensionalMovement dimensionalMap = rebindingControlMap as ControlMap_DimensionalMovement;
            rebindingBindingIndex = dimensionalMap.GetOverallBindingIndexesForSubmap(map)[bindingIndex];
        }
        else
        {
            rebindingControlMap = map;
            rebindingBindingIndex = bindingIndex;
        }

        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlInputSelectionModal(this));
        EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
    }

    public void RunAutoDetect(InputDevice requiredDevice)
    {
        editState = EditState.AutoBinding;
        IControlMapInputProvider provider;

        // A new map is created from the selected part and starts with a fresh Input System
        // provider. An existing binding keeps its provider only if that provider is already an
        // Input System provider.
        if(rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
            provider = new ControlMapInputProvider_InputSystem();
            provider.Initialize();
        }
        else
        {
            provider = rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex);
            if(!(provider is ControlMapInputProvider_InputSystem))
            {
                provider = new ControlMapInputProvider_InputSystem();
                provider.Initialize();
            }
        }

        // Detection is limited to the map's exclusive control types for this binding, and the
        // result goes to OnRebindingOperationComplete. A null requiredDevice accepts input from
        // any device, which the two hints below reflect.
        LiveInputUtilities.RunRebindingOperation(provider, rebindingControlMap.GetExclusiveControlTypesForRebindIfAny(rebindingBindingIndex), OnRebindingOperationComplete, requiredDevice);
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());

        if (requiredDevice != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint(new HintData("Set Control", "Press or use the control you would like to control this part on " + requiredDevice.displayName, "Cancel", AbortBinding)));
        }
        else
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowHint(new HintData("Set Control", "Press or use the control you would like to control this part on any connected device.", "Cancel", AbortBinding)));
        }
    }

    /// <summary>
    /// Stores the detected provider in the current binding slot, then moves on to the settings
    /// step.
    /// </summary>
    public void OnRebindingOperationComplete(IControlMapInputProvider inputProvider)
    {
        rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        ShowMapSettings();
    }

    /// <summary>
    /// Skips detection and wraps the given control in a new Input System provider that replaces
    /// whatever the binding held.
    /// </summary>
    public void DirectSetInputControlOnMap(InputControl inputControl)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        ControlMapInputProvider_InputSystem inputProvider = new ControlMapInputProvider_InputSystem();
        inputProvider.Initialize();
        inputProvider.RecieveControl(inputControl);

        rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        ShowMapSettings();
    }
    

    public void SetAudioMediaPathOnMap(MediaPath mediaPath)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        // An audio provider already in the slot is kept, and only its media path changes. Any
        // other provider is replaced by a new audio provider.
        if(rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) is ControlMapInputProvider_Audio)
        {
            (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) as ControlMapInputProvider_Audio).RecieveMediaPath(mediaPath);
        }
        else
        {
            ControlMapInputProvider_Audio inputProvider = new ControlMapInputProvider_Audio();
            inputProvider.Initialize();
            inputProvider.RecieveMediaPath(mediaPath);

            rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        }
        ShowMapSettings();
    }

    public void SetMicrophoneDeviceOnMap(string microphoneDevice)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        // This follows the same reuse-or-replace rule as the media path, but sets the microphone
        // device instead.
        if (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) is ControlMapInputProvider_Audio)
        {
            (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) as ControlMapInputProvider_Audio).RecieveMicrophone(microphoneDevice);
        }
        else
        {
            ControlMapInputProvider_Audio inputProvider = new ControlMapInputProvider_Audio();
            inputProvider.Initialize();
            inputProvider.RecieveMicrophone(microphoneDevice);

            rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        }
        ShowMapSettings();
    }

    public void SetRestAPIOnMap()
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        // A REST API provider already in the slot is left untouched. A new one gets its
        // inputIdentifier before Initialize is called.
        if (!(rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) is ControlMapInputProvider_RestAPI))
        {
            ControlMapInputProvider_RestAPI inputProvider = new ControlMapInputProvider_RestAPI();
            inputProvider.inputIdentifier = "myIdentifier";
            inputProvider.Initialize();

            rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        }
        ShowMapSettings();
    }

    public void SetClosedLoopEffectorOnMap(EffectorPart effectorPart)
    {
        if (rebindingIsNew)
        {
            rebindingControlMap = (selectable as IAnimatable).CreateNewControlMap();
            rebindingBindingIndex = 0;
        }

        // An existing closed-loop provider is only retargeted to the new effector. A new one has
        // its effector assigned before Initialize.
        if (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) is ControlMapInputProvider_ClosedLoopEffector)
        {
            (rebindingControlMap.GetInputProviderAtBindingIndex(rebindingBindingIndex) as ControlMapInputProvider_ClosedLoopEffector).effectorToMonitor = effectorPart;
        }
        else
        {
            ControlMapInputProvider_ClosedLoopEffector inputProvider = new ControlMapInputProvider_ClosedLoopEffector();
            inputProvider.effectorToMonitor = effectorPart;
            inputProvider.Initialize();

            rebindingControlMap.RecieveInputProvider(inputProvider, rebindingBindingIndex);
        }
        ShowMapSettings();
    }

    /// <summary>
    /// Opens settings for a map that already exists. registerOnComplete is left as it is, so the
    /// Done action registers nothing unless an add flow is still pending.
    /// </summary>
    public void SettingsMap(ILiveControlMap map)
    {
        editState = EditState.SelectAnimatable;
        rebindingControlMap = map;
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_HideEditControlSchemeModal());
        ShowMapSettings();
    }

    void OnIndexRebindingCancel()
    {
        LiveInputUtilities.CancelActiveRebind();
        ShowMapSettings();
    }

    /// <summary>
    /// This is the cancel action for the auto-detect hint and the Done action of practice. The
    /// active rebind is cancelled only in the AutoBinding state. Clearing registerOnComplete keeps
    /// a new map from being registered, and the scheme modal is not shown again.
    /// </summary>
    void AbortBinding()
    {
        if (editState == EditState.AutoBinding)
        {
            LiveInputUtilities.CancelActiveRebind();
        }
        if (practiceRecorder != null)
        {
            practiceRecorder.EndNonRecordingRecordingSession();
            practiceRecorder = null;
        }
        registerOnComplete = false;
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
        EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapConfigurationCompleted());
    }

    public void ShowMapSettings()
    {
        editState = EditState.MapSettings;

        // Runs when the settings hint's Done button is pressed. It registers a pending new map
        // once, ends the practice session, and jogs the animation back to the current playtime. It
        // then finalizes the map and closes the configuration UI.
        Action done = delegate {
            if(registerOnComplete)
            {
                rebindingParentScheme.RegisterControlMap(rebindingControlMap);
                rebindingIsNew = false;
                registerOnComplete = false;
            }

            if (practiceRecorder != null)
            {
                practiceRecorder.EndNonRecordingRecordingSession();
                practiceRecorder = null;
                AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(false, true);
            }

            rebindingControlMap.FinalizeAtRecordingEnd();
                
            EventsManager.Instance.SendEvent(new UIEvent_EndHint());
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
            EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapConfigurationCompleted());
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
        };

        // With no active scheme, the recorder uses controlSchemes[0], so at least one scheme must
        // exist.
        if(ControlSchemeManager.Instance.activeControlScheme == null)
        {
            practiceRecorder = new AnimationRecorder(rebindingControlMap, ControlSchemeManager.Instance.controlSchemes[0]); //always first scheme for trigger
        }
        else
        {
            practiceRecorder = new AnimationRecorder(rebindingControlMap, ControlSchemeManager.Instance.activeControlScheme);
        }

        // The map is prepared for recording before the jog to live input starts.
        rebindingControlMap.InitializeForRecordingWillBegin();

        JogToInput();
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_ShowControlMapConfiguration(rebindingControlMap));
        EventsManager.Instance.SendEvent(new UIEvent_ShowHint(new HintData("Finish Configuring Control", "You can now finish configuring this control. While you are setting it up, you can practice it live as well.", "Done", done)));
    }

    /// <summary>
    /// Starts practice for the whole scheme. The recorder is built with 0 in place of a map, and
    /// recording is initialized right away with an empty target list. Done goes through
    /// AbortBinding, so nothing is registered.
    /// </summary>
    public void Practice()
    {
        editState = EditState.Practice;
        EventsManager.Instance.SendEvent(new UIEvent_HideEditControlSchemeModal());
        EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingBegan());
        EventsManager.Instance.SendEvent(new UIEvent_ShowHint(new HintData("Practice Controlling", "All the live inputs of the selected control scheme are enabled. You can now practice this control scheme.", "Done", AbortBinding)));

        if (ControlSchemeManager.Instance.activeControlScheme == null)
        {
            practiceRecorder = new AnimationRecorder(0, ControlSchemeManager.Instance.controlSchemes[0]); //always first scheme for trigger
        }
        else
        {
            practiceRecorder = new AnimationRecorder(0, ControlSchemeManager.Instance.activeControlScheme);
        }

        practiceRecorder.InitializeRecordingNow(new List<IAnimatableDriverTarget>());
        JogToInput();
    }

    /// <summary>
    /// Jogs every live driver target of the current recorder toward its input. The recorder must
    /// already exist; without one the method only logs a warning.
    /// </summary>
    void JogToInput()
    {
        if (practiceRecorder == null)
        {
            Debug.LogWarning("cant jog to current input, no active recorder");
            return;
        }

        Jogger.JogParams jog = new Jogger.JogParams(practiceRecorder.GetAllLiveDriverTargets());
        // The flag is cleared on completion whether or not the jog finished. It is set before
        // SendJog, so a jog that completes during the call still leaves it false.
        jog.onComplete += delegate (bool didFinish) { joggingToLiveInput = false;  };
        joggingToLiveInput = true;
        Jogger.SendJog(jog);
    }

    /// <summary>
    /// Ends the session from outside the hint buttons. Unlike AbortBinding, it registers a pending
    /// new map. It then closes whatever the current step has open: it cancels the rebind during
    /// AutoBinding, or finalizes the map and hides the configuration during MapSettings.
    /// </summary>
    public void Dispose(bool returnToEditSchemeModal)
    {
        if (practiceRecorder != null)
        {
            practiceRecorder.EndNonRecordingRecordingSession();
            practiceRecorder = null;
        }
        if(registerOnComplete && rebindingControlMap != null)
        {
            rebindingParentScheme.RegisterControlMap(rebindingControlMap);
            rebindingIsNew = false;
            registerOnComplete = false;
        }
        if(editState == EditState.AutoBinding)
        {
            LiveInputUtilities.CancelActiveRebind();
            EventsManager.Instance.SendEvent(new UIEvent_ControlMapEditingEnded());
        }
        else if(editState == EditState.MapSettings)
        {
            if (rebindingControlMap != null)
            {
                rebindingControlMap.FinalizeAtRecordingEnd();
            }
            EventsManager.Instance.SendEvent(new UIEvent_HideControlMapConfiguration());
        }
        EventsManager.Instance.SendEvent(new UIEvent_EndHint());

        if(returnToEditSchemeModal)
        {
            EventsManager.Instance.SendEvent(new UIEvent_ShowEditControlSchemeModal());
        }
        
    }

}
