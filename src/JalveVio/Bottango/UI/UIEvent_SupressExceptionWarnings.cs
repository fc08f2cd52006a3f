/*
 * Event carrying one boolean, supress, set once in the constructor and exposed read-only.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_SupressExceptionWarnings : BaseEvent
    {
        public bool supress { get; }

        public UIEvent_SupressExceptionWarnings(bool supress)
        {
            this.supress = supress;
        }
    }
}
