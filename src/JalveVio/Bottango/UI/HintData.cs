using System;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// What a hint shows: a header, a body, an optional image and up to two buttons with their actions.
    /// </summary>
    public class HintData
    {
        public string headerTitle;
        public string bodyText;
        public Sprite headerImage;
        public string button1Text;
        public Action onButton1;
        public string button2Text;
        public Action onButton2;
        // Button 1 also closes the hint after its action unless this is cleared.
        public bool hideOnCancel = true;

        public HintData(string headerTitle, string bodyText, string button1Text = null, Action onButton1 = null,
            string button2Text = null, Action onButton2 = null, Sprite headerImage = null)
        {
            this.headerTitle = headerTitle;
            this.bodyText = bodyText;
            this.button1Text = button1Text;
            this.onButton1 = onButton1;
            this.button2Text = button2Text;
            this.onButton2 = onButton2;
            this.headerImage = headerImage;
        }
    }
}
