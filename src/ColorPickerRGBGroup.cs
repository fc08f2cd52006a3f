/*
 * Binds three 0–255 integer fields and a hex text field to a ColorPickerControl. Awake configures
 * each field with getter and setter lambdas that convert between the picker's 0–1 channels or
 * current color and the field's value, and leaves the undo hooks empty. Each field keeps a
 * captured last value, which is set on focus start and on every read and cleared on focus end. A
 * write reaches the picker only when it differs from that value, so re-entering the same value
 * while focused does not reassign the picker. ColorToHex and HexToColor convert between Color32
 * and hex text.
 */
using System.Text.RegularExpressions;
using UnityEngine;


public class ColorPickerRGBGroup : MonoBehaviour
{
    public UnityEngine.UI.Extensions.ColorPicker.ColorPickerControl colorPicker;
    public StudioStringInputField inputHex;

    public StudioIntInputField inputR;
    public StudioIntInputField inputG;
    public StudioIntInputField inputB;

    public void Awake()
    {
        // lastR is a captured local shared by the getter, the setter and both focus handlers.
        int? lastR = null;
        inputR.Configure(
            GetTargetInt: () =>
            {
                // A channel of 0.5 gives 127.5, and RoundToInt returns 128.
                lastR = Mathf.RoundToInt(colorPicker.R * 255);
                return (int)lastR;
            },
            SetTargetInt: (int x) =>
            {
                // Entries are clamped before the comparison, so 300 becomes 255, and typing 300
                // when the last value was 255 writes nothing.
                x = Mathf.Clamp(x, 0, 255);
                if(lastR == null || (lastR != null && x != lastR) )
                {
                    // 128 is written back as 128/255 ≈ 0.502.
                    colorPicker.R = x / 255.0f;
                    lastR = x;
                }
            },
            () => null,
            (ICommandState cs, int x) => { },
            null);
        // Clearing on focus end makes the next write apply unconditionally.
        inputR.OnFocusEnd += () => { lastR = null; };
        inputR.OnFocusStart += () => { lastR = Mathf.RoundToInt(colorPicker.R * 255); };

        int? lastG = null;
        inputG.Configure(
            GetTargetInt: () =>
            {
                lastG = Mathf.RoundToInt(colorPicker.G * 255);
                return (int)lastG;
            },
            SetTargetInt: (int x) =>
            {
                x = Mathf.Clamp(x, 0, 255);
                if (lastG == null || (lastG != null && x != lastG))
                {
                    colorPicker.G = x / 255.0f;
                    lastG = x;
                }
            },
            () => null,
            (ICommandState cs, int x) => { },
            null);
        inputG.OnFocusEnd += () => { lastG = null; };
        inputG.OnFocusStart += () => { lastG = Mathf.RoundToInt(colorPicker.G * 255); };

        int? lastB = null;
        inputB.Configure(
            GetTargetInt: () =>
            {
                lastB = Mathf.RoundToInt(colorPicker.B * 255);
                return (int)lastB;
            },
            SetTargetInt: (int x) =>
            {
                x = Mathf.Clamp(x, 0, 255);
                if (lastB == null || (lastB != null && x != lastB))
                {
                    colorPicker.B = x / 255.0f;
                    lastB = x;
                }
            },
            () => null,
            (ICommandState cs, int x) => { },
            null);
        inputB.OnFocusEnd += () => { lastB = null; };
        inputB.OnFocusStart += () => { lastB = Mathf.RoundToInt(colorPicker.B * 255); };

        string lastHex = null;
        inputHex.Configure(
            GetTargetString: () =>
            {
                // The getter always produces six digits with a leading '#'; alpha is not shown.
                lastHex = ColorToHex(colorPicker.CurrentColor);
                return lastHex;
            },
            SetTargetString: (string x) =>
            {
                // Text that fails to parse leaves both the picker and lastHex unchanged.
                if (lastHex == null || (lastHex != null && x != lastHex))
                {
                    Color32 newColor;
                    if (HexToColor(x, out newColor))
                    {
                        colorPicker.CurrentColor = newColor;
                        lastHex = x;
                    }
                }
            },
            () => null,
            (ICommandState cs, string x) => { },
            null);
        inputHex.OnFocusEnd += () => { lastHex = null; };
        inputHex.OnFocusStart += () => { lastHex = ColorToHex(colorPicker.CurrentColor); };
    }

    private string ColorToHex(Color32 color)
    {
        // (255, 128, 0) formats as "#FF8000"; the alpha channel is dropped.
        return string.Format("#{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b); ;
    }

    /// <summary>
    /// The pattern accepts an optional '#' followed by 3, 4, 6, 7 or 8 hex digits, because a group
    /// of three or four digits may repeat once or twice.
    /// </summary>
    private const string hexRegex = "^#?(?:[0-9a-fA-F]{3,4}){1,2}$";
    private bool HexToColor(string hex, out Color32 color)
    {
        //if regex fails return false with a transparent color
        if (!Regex.IsMatch(hex, hexRegex))
        {
            color = new Color32();
            return false;
        };


        // The offset of 1 skips a leading '#', so "FF8000" and "#FF8000" read the same.
        int hexStartOffset = hex.StartsWith("#") ? 1 : 0;
        if (hex.Length == 6 + hexStartOffset)
        {
            //all normal
            color = new Color32(byte.Parse(hex.Substring(hexStartOffset + 0, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex.Substring(hexStartOffset + 2, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex.Substring(hexStartOffset + 4, 2), System.Globalization.NumberStyles.HexNumber),
                        255);
        }
        else if (hex.Length == 8 + hexStartOffset)
        {
            //full length values, and alpha
            color = new Color32(byte.Parse(hex.Substring(hexStartOffset + 0, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex.Substring(hexStartOffset + 2, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex.Substring(hexStartOffset + 4, 2), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex.Substring(hexStartOffset + 6, 2), System.Globalization.NumberStyles.HexNumber));
        }
        else if (hex.Length == 4 + hexStartOffset)
        {
            //half length values, and alpha
            color = new Color32(byte.Parse(hex[hexStartOffset + 0] + hex[hexStartOffset + 0].ToString(), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex[hexStartOffset + 1] + hex[hexStartOffset + 1].ToString(), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex[hexStartOffset + 2] + hex[hexStartOffset + 2].ToString(), System.Globalization.NumberStyles.HexNumber),
                        byte.Parse(hex[hexStartOffset + 3] + hex[hexStartOffset + 3].ToString(), System.Globalization.NumberStyles.HexNumber));
        }
        else
        {
            //half length values, no alpha
            color = new Color32(byte.Parse(hex[hexStartOffset + 0] + hex[hexStartOffset + 0].ToString(), System.Globalization.NumberStyles.HexNumber),
                       byte.Parse(hex[hexStartOffset + 1] + hex[hexStartOffset + 1].ToString(), System.Globalization.NumberStyles.HexNumber),
                       byte.Parse(hex[hexStartOffset + 2] + hex[hexStartOffset + 2].ToString(), System.Globalization.NumberStyles.HexNumber),
                       255);
        }
        return true;
    }
}
