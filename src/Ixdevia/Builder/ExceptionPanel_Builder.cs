/*
 * Builds an error report, shows it in an input field, and lets the user copy it or quit. Copy
 * sends whatever Configure last stored, which is an empty string before the first Configure call.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;
using TMPro;

namespace Ixdevia.Builder
{
    public class ExceptionPanel_Builder : BaseMenuBuilder
    {
        [SerializeField]
        private TMP_InputField stackTraceText;
        [SerializeField]
        private CanvasGroup copyConfirmation;

        private string errorText = string.Empty;

        public void Configure(string condition, string stackTrace)
        {
            string versionText = "Ixdevia version: " + Application.version;
            string platformText = "Platform: ";
            platformText += "Windows";


            // Lines are joined with CRLF in this order: a help line, the version, the platform,
            // the log condition, then the stack trace.
            string errorDescription = "You can e-mail this error to " + 
                "errors@support.example" +
                " to help improve Ixdevia." + "\r\n" + 
                versionText + "\r\n" + 
                platformText + "\r\n" + 
                condition + "\r\n" + 
                stackTrace;
            
            errorText = errorDescription;

            stackTraceText.text = errorText;
        }

        public void OnQuit()
        {
            Application.Quit();
        }

        public void Copy()
        {
            TextEditor tE = new TextEditor();
            tE.text = errorText;
            tE.SelectAll();
            tE.Copy();

            // The confirmation appears at full opacity, and DOTween then fades it to zero over one
            // second.
            copyConfirmation.alpha = 1;
            copyConfirmation.DOFade(0, 1);
        }
    }

}
