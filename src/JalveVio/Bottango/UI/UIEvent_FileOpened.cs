/*
 * Event carrying a file name in a public field that stays writable.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_FileOpened : BaseEvent
    {
        public string fileName;

        public UIEvent_FileOpened(string fileName)
        {
            this.fileName = fileName;
        }
    }
}
