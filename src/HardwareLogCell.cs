/*
 * Renders one log message as a reusable UI row. It picks a source name and colour, adds a
 * direction or severity prefix and icon, and formats the timestamp. The row sizes itself once
 * layout has given its text a width. Configure can be called again on the same cell: it clears
 * every icon and marks the size stale, and LateUpdate then recomputes the preferred height on a
 * later frame. SetSoloed dims rows that don't match the current solo selection.
 */
using CalveVan;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

public class HardwareLogCell : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI logText;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Image nameBg;

    [SerializeField] private Color nameTextColor_System = Color.white;
    [SerializeField] private List<Color> nameTextColors = new List<Color>();

    [SerializeField] private Color logColor = Color.white;
    [SerializeField] private Color errColor = Color.white;
    [SerializeField] private Color inColor = Color.white;
    [SerializeField] private Color outColor = Color.white;
    [SerializeField] private Color warnColor = Color.white;

    [SerializeField] private GameObject errImage;
    [SerializeField] private GameObject logImage;
    [SerializeField] private GameObject inImage;
    [SerializeField] private GameObject outImage;
    [SerializeField] private GameObject warnImage;

    [SerializeField] private float nonSoloedAlpha = 0.5f;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private LayoutElement layoutElement;

    public LogMessage message;

    /// <summary>
    /// These hex strings are static and are built from the colours of whichever cell is configured
    /// first; later cells reuse them even if their inspector colours differ.
    /// </summary>
    static bool hexBuilt = false;
    static string warningColorHex = string.Empty;
    static string errorColorHex = string.Empty;

    /// <summary>
    /// False means the row height must be measured again. Configure sets it false, and LateUpdate
    /// sets it true once it has measured.
    /// </summary>
    bool sizeBuilt = false;
    public void Configure(LogMessage message)
    {
        if (!hexBuilt)
        {
            warningColorHex = ColorUtility.ToHtmlStringRGB(warnColor);
            errorColorHex = ColorUtility.ToHtmlStringRGB(errColor);
            hexBuilt = true;
        }

        this.message = message;

        errImage.SetActive(false);
        logImage.SetActive(false);
        inImage.SetActive(false);
        outImage.SetActive(false);
        warnImage.SetActive(false);

        timeText.text = GetTimeString(message);

        if (message.context == null)
        {
            nameText.text = "system";
            nameText.color = nameTextColor_System;
        }
        else
        {
            // The name colour comes from the controller's position in the controller list, cycling
            // through nameTextColors; with 4 colours, the controller at index 5 gets colour 1.
            // Messages whose controller is no longer in the list are labelled "system".
            int index = SerialCommsManager.Instance.GetAllControllers().IndexOf(message.context);
            if (index >= 0)
            {
                nameText.text = message.context.Name;
                int colorIndex = index % nameTextColors.Count;
                nameText.color = nameTextColors[colorIndex];
            }
            else
            {
                nameText.text = "system";
                nameText.color = nameTextColor_System;
            }
        }

        string fullString = message.message;

        switch (message.logLevel)
        {
            
            case LogLevel.Info:
               
                logText.color = logColor;
                logImage.SetActive(true);
                break;
            case LogLevel.Error:
                
                fullString = $"<color=#{errorColorHex}><b>ERROR</b></color> " + fullString;
                logText.color = logColor;

                errImage.SetActive(true);
                // Error text is cut at the first "trace" (case-sensitive), which drops that word
                // and everything after it.
                if(fullString.Contains("trace"))
                {
                    int traceIndex = fullString.IndexOf("trace");
                    fullString = fullString.Remove(traceIndex);
                }
                break;

            case LogLevel.Incoming:
            case LogLevel.SecondaryIncoming:
                fullString = "<b><<</b> " + fullString;
                logText.color = inColor;
                inImage.SetActive(true);
                break;
            case LogLevel.RelayIncoming:
                // When both are set, the bridge controller takes precedence over the peer, giving
                // a prefix like "<<via Name<<".
                if (message.peerController == null && message.bridgeController == null)
                {
                    fullString = "<b><<</b> " + fullString;
                }
                else if (message.bridgeController != null)
                {
                    fullString = "<b><<via " + message.bridgeController.Name + "<<</b> " + fullString;
                }
                else
                {
                    fullString = "<b><<relay from " + message.peerController.Name + "<<</b> " + fullString;
                }
                logText.color = inColor;
                inImage.SetActive(true);
                break;
            case LogLevel.Outgoing:
            case LogLevel.SecondaryOutgoing:
                fullString = "<b>>></b> " + fullString;
                logText.color = outColor;

                outImage.SetActive(true);
                break;
            case LogLevel.RelayOutgoing:
                if (message.peerController == null && message.bridgeController == null)
                {
                    fullString = "<b>>></b> " + fullString;
                }
                else if (message.bridgeController != null)
                {
                    fullString = "<b>>>via " + message.bridgeController.Name + ">></b> " + fullString;
                }
                else
                {
                    fullString = "<b>>>relay to " + message.peerController.Name + ">></b> " + fullString;
                }
                logText.color = outColor;
                outImage.SetActive(true);
                break;

            case LogLevel.Warning:
                fullString = $"<color=#{warningColorHex}><b>WARNING</b></color> " + fullString;
                logText.color = warnColor;
                warnImage.SetActive(true);
                break;
        }
        // Carriage returns and newlines are removed after prefixing, so the message carries no
        // hard line breaks into the text component.
        fullString = fullString.Replace("\r", "").Replace("\n", "");

        logText.text = fullString;
        sizeBuilt = false;
    }

    private void LateUpdate()
    {
        if (!sizeBuilt && this.gameObject != null && logText != null)
        {
            
            // A zero width means layout hasn't sized the text yet, so measuring is deferred and
            // retried each frame until a width exists.
            if (logText.rectTransform.rect.width > 0)
            {
                Vector2 preferredValues = logText.GetPreferredValues();

                layoutElement.preferredHeight = preferredValues.y;

                sizeBuilt = true;
            }

        }
    }

    public void SetSoloed(bool soloed)
    {
        canvasGroup.alpha = soloed ? 1f : nonSoloedAlpha;
    }

    string GetTimeString(LogMessage logMessage)
    {
        // Worked example: 3723045 ms gives 45 ms, 3723 s, so 3 s, 62 min, so 2 min, and 1 h,
        // formatted as "1h:02m:03s:045". Hours wrap at 24, and the hours part is omitted when it
        // is zero.
        int milliseconds = (int)(logMessage.timeMs % 1000);                // 0–999

        int seconds = (int)((logMessage.timeMs / 1000) % 60);              // 0–59
        int minutes =(int)(((logMessage.timeMs / 1000) / 60) % 60);
        int hours = (int)(((logMessage.timeMs / 1000) / 60) / 60 % 24);

        string timeString = "";
        if (hours > 0 )
        {
            timeString += hours + "h:";
        }
        
        
        if(minutes < 10)
        {
            timeString += "0";
        }
        timeString += minutes+"m:";

        if (seconds < 10)
        {
            timeString += "0";
        }
        timeString += seconds + "s:";
      
        // These two checks pad milliseconds to three digits, so 7 becomes "007" and 45 becomes
        // "045".
        if (milliseconds < 100)
        {
            timeString += "0";
        }
        if(milliseconds < 10)
        {
            timeString += "0";
        }

        timeString += milliseconds;

        return timeString;
    }
}
