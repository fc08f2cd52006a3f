/*
 * Binds a TMP input field to an int that is read and written through delegates set in Configure.
 * Update reports focus changes and, once configured and not paused, works like the float field.
 * While unfocused it writes the value back and registers any pending undo state, and while focused
 * it pushes each parsed value to the setter. Undo tracking is optional here: with no
 * GetCommandState delegate, only the setter runs. Clear drops the delegates and focus callbacks
 * but leaves paused and the focus tracking unchanged.
 */
using System;
using System.Text;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class StudioIntInputField : MonoBehaviour
{
    public TMP_InputField inputField;
    public string overrideString = string.Empty;
    public bool paused = false;
    public bool useOverrideString;
    public Action OnFocusStart;
    public Action OnFocusEnd;

    private bool focusStarted = false;

    bool shouldReset = true;

    bool initialized = false;

    ICommandState commandState;

    Func<int> GetTargetInt;
    Action<int> SetTargetInt;
    Func<ICommandState> GetCommandState;
    Action<ICommandState, int> UpdateCommandState;
    Func<Color> GetTargetColor;

    public void Configure(Func<int> GetTargetInt, Action<int> SetTargetInt, Func<ICommandState> GetCommandState, Action<ICommandState, int> UpdateCommandState, Func<Color> GetTargetColor = null)
    {
        this.GetTargetInt = GetTargetInt;
        this.SetTargetInt = SetTargetInt;
        this.GetCommandState = GetCommandState;
        this.UpdateCommandState = UpdateCommandState;
        this.GetTargetColor = GetTargetColor;

        initialized = true;
    }

    public void Clear()
    {
        GetTargetInt = null;
        SetTargetInt = null;
        GetCommandState = null;
        UpdateCommandState = null;
        GetTargetColor = null;

        initialized = false;

        OnFocusStart = null;
        OnFocusEnd = null;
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
                // Losing focus ends the edit session, and the accumulated undo state is registered
                // once.
                StudioUndo.Instance.RegisterCommandState(commandState);
                commandState = null;
            }

            if (useOverrideString)
            {
                // "D" writes the plain integer with no group separators, for example "-42".
                inputField.text = string.Format(overrideString, GetTargetInt().ToString("D"));
            }
            else
            {
                inputField.text = GetTargetInt().ToString("D");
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
            // The plain number replaces any override-formatted text so that it parses on the
            // following frames.
            inputField.text = GetTargetInt().ToString("D");
            inputField.DeactivateInputField(false);
            inputField.ActivateInputField();
            shouldReset = false;
        }

        //parse result
        ParseResult parseResult = Parse();

        //store current
        if (parseResult.didParse)
        {
            // When GetCommandState is missing, commandState stays null, UpdateCommandState is
            // never called, and the setter still receives the value.
            if (commandState == null && GetCommandState != null)
            {
                commandState = GetCommandState();
            }
            if (commandState != null)
            {
                UpdateCommandState(commandState, parseResult.parsedVal);
            }
            
            SetTargetInt(parseResult.parsedVal);
        }
    }

    public ParseResult Parse()
    {
        int intVal = 0;

        // Text such as "3.5" or "1,000" fails int.TryParse, so the target keeps its last value
        // until the text parses.
        bool didParse = int.TryParse(inputField.text, out intVal);

        return new ParseResult()
        {
            didParse = didParse,
            parsedVal = intVal,
        };
    }

    public struct ParseResult
    {
        public bool didParse;
        public int parsedVal;
    }

    private string StripString(string s)
    {
        StringBuilder sb = new StringBuilder();

        char[] allowedChars = "0123456789-.,".ToCharArray();

        foreach (char c in s)
        {
            if (Array.IndexOf(allowedChars, c) >= 0)
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }
}
