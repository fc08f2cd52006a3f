/*
 * Binds a TMP input field to a string through delegates set in Configure. While focused, Update
 * creates or updates an optional undo state from the text. Unless onlySetOnFocusEnd is set, it
 * also pushes the text to the setter every frame. While unfocused, it registers any pending undo
 * state and reloads the text and colour from the getters. With onlySetOnFocusEnd, the setter runs
 * once, on the frame focus is lost.
 */
using System;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class StudioStringInputField : MonoBehaviour
{
    public TMP_InputField inputField;
    public bool paused = false;
    public Action OnFocusStart;
    public Action OnFocusEnd;

    /// <summary>
    /// When true, typing updates only the undo state, and the target string changes only when focus
    /// ends.
    /// </summary>
    public bool onlySetOnFocusEnd;

    private bool focusStarted = false;

    bool initialized = false;

    ICommandState commandState;

    Func<string> GetTargetString;
    Action<string> SetTargetString;
    Func<ICommandState> GetCommandState;
    Action<ICommandState, string> UpdateCommandState;
    Func<Color> GetTargetColor;

    /// <summary>
    /// True from the frame focus is noticed until the frame it is lost, so it can lag isFocused by
    /// one Update.
    /// </summary>
    public bool Focused { get { return focusStarted; } }


    public void Configure(Func<string> GetTargetString, Action<string> SetTargetString, Func<ICommandState> GetCommandState, Action<ICommandState, string> UpdateCommandState, Func<Color> GetTargetColor = null)
    {
        this.GetTargetString = GetTargetString;
        this.SetTargetString = SetTargetString;
        this.GetCommandState = GetCommandState;
        this.UpdateCommandState = UpdateCommandState;
        this.GetTargetColor = GetTargetColor;

        initialized = true;
    }

    public void Clear()
    {
        GetTargetString = null;
        SetTargetString = null;
        GetCommandState = null;
        UpdateCommandState = null;
        GetTargetColor = null;

        initialized = false;

        OnFocusStart = null;
        OnFocusEnd = null;
        paused = false;
    }

    private void Update()
    {
        if (inputField.isFocused && 
            !focusStarted)
        {
            focusStarted = true;
            if(OnFocusStart != null)
                OnFocusStart();
        }

        if (!inputField.isFocused &&
            focusStarted)
        {
            focusStarted = false;

            // This commit runs before the initialized and paused check, so it also happens while
            // paused.
            if (onlySetOnFocusEnd)
            {
                if (inputField.text.Length > 0)
                {
                    SetTargetString(inputField.text);
                }
                else
                {
                    SetTargetString(string.Empty);
                }
            }

            if (OnFocusEnd != null)
                OnFocusEnd();
        }

        if (!initialized || paused)
            return;

        if (!inputField.isFocused)
        {
            if(commandState != null)
            {
                StudioUndo.Instance.RegisterCommandState(commandState);
                commandState = null;
            }
            // Overwritten on every unfocused frame, so changes made to the target elsewhere show
            // up in the field.
            inputField.text = GetTargetString();
            if(GetTargetColor != null)
            {
                inputField.textComponent.color = GetTargetColor();
            }
            return;
        }

        //store current
        if (commandState == null && GetCommandState != null)
        {
            commandState = GetCommandState();
        }

        if (commandState != null)
        {
            // The undo state receives the text on every focused frame, even when onlySetOnFocusEnd
            // delays the setter.
            UpdateCommandState(commandState, inputField.text);
        }

        if (!onlySetOnFocusEnd)
        {
            if (inputField.text.Length > 0)
            {
                SetTargetString(inputField.text);
            }
            else
            {
                SetTargetString(string.Empty);
            }
        }
    }
}
