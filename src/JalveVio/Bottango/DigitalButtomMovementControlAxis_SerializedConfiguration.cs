namespace JalveVio.Bottango
{
    /// <summary>
    /// Settings of a digital button movement. One button moves between min (released) and max
    /// (pressed); two buttons head for min, neutral or max, or move while held (incremental). speed
    /// is the percent of the range covered per second.
    /// </summary>
    public class DigitalButtomMovementControlAxis_SerializedConfiguration : ILiveControlAxisSerializedConfiguration
    {
        public enum ControlType
        {
            SingleButtonReturnToNeutral,
            TwoButtonReturnToNeutral,
            TwoButtonIncremental
        }

        public ControlType controlType = ControlType.SingleButtonReturnToNeutral;
        public float min = 0;
        public float max = 1;
        public float neutral = 0.5f;
        public float speed = 100;

        public ILiveControlAxisSerializedConfiguration Clone()
        {
            return (ILiveControlAxisSerializedConfiguration)MemberwiseClone();
        }

        public int GetNumberOfDisconnectedBindings()
        {
            return controlType == ControlType.SingleButtonReturnToNeutral ? 1 : 2;
        }

        public string GetBindingDescription(int binding)
        {
            if (GetNumberOfDisconnectedBindings() == 1)
            {
                return "";
            }
            return binding == 0 ? "Btn 1" : "Btn 2";
        }
    }
}
