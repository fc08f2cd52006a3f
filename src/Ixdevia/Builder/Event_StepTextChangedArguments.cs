/*
 * Static relay for new step text and its styling; the arguments expose get-only properties, and
 * charAnimID and both colors are optional.
 */
using UnityEngine;
using System.IO.Ports;

using System;

namespace Ixdevia.Builder
{
    public static class Event_StepTextChanged
    {
        public static Action<Event_StepTextChangedArguments> onEvent_StepTextChanged;

        public static void CastEvent(Event_StepTextChangedArguments arguments)
        {
            if (onEvent_StepTextChanged != null)
            {
                onEvent_StepTextChanged(arguments);
            }
        }
    }

    public class Event_StepTextChangedArguments
    {
        public string newText { get; }
        public string charAnimID { get; }
        public Color textColor { get; }
        public Color bgColor { get; }

        public Event_StepTextChangedArguments(string newText, string charAnimID = null, Color textColor = default, Color bgColor = default)
        {
            this.newText = newText;
            // A null charAnimID becomes string.Empty, so Menu_StepText can compare it against
            // string.Empty alone to choose between the argument colors and its defaults.
            if(charAnimID != null)
            {
                this.charAnimID = charAnimID;
            }
            else
            {
                this.charAnimID = string.Empty;
            }
            // Omitted colors stay default(Color), with every channel zero; Menu_StepText applies
            // them only when charAnimID is non-empty.
            this.textColor = textColor;
            this.bgColor = bgColor;
        }
    }
}
