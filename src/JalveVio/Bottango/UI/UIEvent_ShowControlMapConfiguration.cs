using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the control map to show the configuration for.
    /// </summary>
    public class UIEvent_ShowControlMapConfiguration : BaseEvent
    {
        public ILiveControlMap controlMap { get; }

        public UIEvent_ShowControlMapConfiguration(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;
        }
    }
}
