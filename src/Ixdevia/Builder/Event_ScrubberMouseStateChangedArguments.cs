/*
 * Holds one flag, set by the constructor, telling whoever receives it whether scrubbing has begun.
 */
using UnityEngine;
using System.IO.Ports;


namespace Ixdevia.Builder
{
    public class Event_ScrubberMouseStateChangedArguments
    {


        public Event_ScrubberMouseStateChangedArguments(bool scrubBegan)
        {
            this.scrubBegan = scrubBegan;
        }

        public bool scrubBegan;
    }

}
