// Stand-in for the UI Extensions colour picker: holds the current colour (also as R, G and B) and calls onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions.ColorPicker
{
    /// <summary>
    /// The colour is kept as hue, saturation and brightness plus alpha, and RGB is rebuilt on every
    /// read. The R, G and B setters each rebuild the whole colour through CurrentColor, whose
    /// setter fires onValueChanged only when the result differs exactly from the current one.
    /// </summary>
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color> { }

    public class ColorPickerControl : MonoBehaviour
    {
        private float _hue;
        private float _saturation;
        private float _brightness;
        private float _alpha = 1f;

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        public Color CurrentColor
        {
            get { return FromHsv(_hue, _saturation, _brightness, _alpha); }
            set
            {
                if (CurrentColor.Equals(value))
                {
                    return;
                }
                ToHsv(value, out _hue, out _saturation, out _brightness);
                _alpha = value.a;
                SendChangedEvent();
            }
        }

        public float R
        {
            get { return CurrentColor.r; }
            set { Color c = CurrentColor; CurrentColor = new Color(value, c.g, c.b, c.a); }
        }

        public float G
        {
            get { return CurrentColor.g; }
            set { Color c = CurrentColor; CurrentColor = new Color(c.r, value, c.b, c.a); }
        }

        public float B
        {
            get { return CurrentColor.b; }
            set { Color c = CurrentColor; CurrentColor = new Color(c.r, c.g, value, c.a); }
        }

        private void SendChangedEvent()
        {
            onValueChanged.Invoke(CurrentColor);
        }

        // Hue in 0..1.
        private static void ToHsv(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b));
            float min = Math.Min(c.r, Math.Min(c.g, c.b));
            float d = max - min;
            v = max;
            s = max > 0f ? d / max : 0f;
            if (d <= 0f)
            {
                h = 0f;
                return;
            }
            if (max == c.r) h = (c.g - c.b) / d + (c.g < c.b ? 6f : 0f);
            else if (max == c.g) h = (c.b - c.r) / d + 2f;
            else h = (c.r - c.g) / d + 4f;
            h /= 6f;
        }

        private static Color FromHsv(float h, float s, float v, float a)
        {
            float hh = (h - (float)Math.Floor(h)) * 6f;
            int sector = (int)Math.Floor(hh) % 6;
            float f = hh - (float)Math.Floor(hh);
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (sector)
            {
                case 0: return new Color(v, t, p, a);
                case 1: return new Color(q, v, p, a);
                case 2: return new Color(p, v, t, a);
                case 3: return new Color(p, q, v, a);
                case 4: return new Color(t, p, v, a);
                default: return new Color(v, p, q, a);
            }
        }
    }
}
