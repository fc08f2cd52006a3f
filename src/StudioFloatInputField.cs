/*
 * Binds a TMP input field to a float that is read and written through delegates set in Configure.
 * Each frame, Update first reports focus gains and losses. While unfocused, it registers any
 * pending undo state and writes the value back into the text, optionally through a format string
 * and a colour. While focused, it parses the text and pushes each valid value to the setter,
 * creating the undo state on the first valid edit and updating it on later ones. Nothing after the
 * focus callbacks runs before Configure or while paused.
 */
using System;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class StudioFloatInputField : MonoBehaviour
{
    public TMP_InputField inputField;
    /// <summary>
    /// A standard .NET numeric format. "F" uses the culture's default number of decimals, so 1.5
    /// becomes "1.50" in en-US.
    /// </summary>
    public string floatFormat = "F";
    /// <summary>
    /// A composite format in which {0} is replaced by the formatted value, used only when
    /// useOverrideString is set.
    /// </summary>
    public string overrideString = string.Empty;
    public bool paused = false;
    public Action OnFocusStart;
    public Action OnFocusEnd;

    public bool useOverrideString;

    private bool focusStarted = false;

    /// <summary>
    /// Set on unfocused frames, so the first focused frame reloads the text from the target once.
    /// </summary>
    bool shouldReset = true;

    public bool initialized = false;

    /// <summary>
    /// The undo state for the current focus session. It is created lazily and registered when focus
    /// is lost.
    /// </summary>
    ICommandState commandState;

    Func<float> GetTargetFloat;
    Action<float> SetTargetFloat;
    Func<ICommandState> GetCommandState;
    Action<ICommandState, float> UpdateCommandState;
    Func<Color> GetTargetColor;

    public void Configure(Func<float> GetTargetFloat, Action<float> SetTargetFloat, Func<ICommandState> GetCommandState, Action<ICommandState, float> UpdateCommandState, Func<Color> GetTargetColor = null)
    {
        this.GetTargetFloat = GetTargetFloat;
        this.SetTargetFloat = SetTargetFloat;
        this.GetCommandState = GetCommandState;
        this.UpdateCommandState = UpdateCommandState;
        this.GetTargetColor = GetTargetColor;

        initialized = true;
    }

    public void Clear()
    {
        GetTargetFloat = null;
        SetTargetFloat = null;
        GetCommandState = null;
        UpdateCommandState = null;
        GetTargetColor = null;

        initialized = false;

        OnFocusStart = null;
        OnFocusEnd = null;
        paused = false;
        // Resetting this means a field that is focused when Clear runs reports a new focus start
        // on the next frame.
        focusStarted = false;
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

            if (useOverrideString)
            {
                inputField.text = string.Format(overrideString, GetTargetFloat().ToString(floatFormat));
            }
            else
            {
                inputField.text = GetTargetFloat().ToString(floatFormat);
            }

            if(GetTargetColor != null)
            {
                inputField.textComponent.color = GetTargetColor();
            }
            shouldReset = true;

            return;
        }

        if(shouldReset)
        {
            // Replaces any override-formatted text with the plain number so that Parse can read
            // it, then restarts editing on the field.
            inputField.text = GetTargetFloat().ToString(floatFormat);
            inputField.DeactivateInputField(false);
            inputField.ActivateInputField();
            shouldReset = false;
        }

        //parse result
        ParseResult parseResult = Parse();

        //store current
        if (parseResult.didParse)
        {
            if (commandState == null)
                commandState = GetCommandState();

            UpdateCommandState(commandState, parseResult.parsedVal);
            // Every valid parse is applied at once, so the target changes while the user is still
            // typing.
            SetTargetFloat(parseResult.parsedVal);
        }
    }

    public ParseResult Parse()
    {
        float floatVal = 0f;
        // TryParse uses the current culture. On failure the value is 0 and didParse is false, so
        // Update pushes nothing.
        bool didParse = float.TryParse(inputField.text, out floatVal);

        return new ParseResult()
        {
            didParse = didParse,
            parsedVal = floatVal,
        };
    }

    public struct ParseResult
    {
        public bool didParse;
        public float parsedVal;
    }
}
