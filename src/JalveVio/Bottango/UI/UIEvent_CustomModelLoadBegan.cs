using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the custom model media that began loading.
    /// </summary>
    public class UIEvent_CustomModelLoadBegan : BaseEvent
    {
        public List<CustomModelMedia> mediasLoading { get; }

        public UIEvent_CustomModelLoadBegan(List<CustomModelMedia> mediasLoading)
        {
            this.mediasLoading = mediasLoading;
        }
    }
}
