/*
 * Recolors a tab's labels, icons and background between an active and an inactive palette each
 * time SetActive is called.
 */
using DG.Tweening;

using ModeTabs = JalveVio.Bottango.UI.ModeTabs;
using JalveVio.Core.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class ModeTab : MonoBehaviour
    {
        public TextMeshProUGUI[] text;
        public Image[] image;
        public Image bg;

        public Color activeColor;
        public Color inactiveColor;

        public Color bgactiveColor;
        public Color bginactiveColor;

        public ModeTabs.ModeType modeType;

        private bool active = false;

        /// <summary>
        /// Texts and images share activeColor and inactiveColor, while bg uses its own pair. Null
        /// entries in either array, and a null bg, are skipped. The arrays themselves must be
        /// assigned, since their Length is read without a check.
        /// </summary>
        public void SetActive(bool active)
        {
            this.active = active;
            for (int i = 0; i < text.Length; i++)
            {
                if(text[i] != null) 
                {
                    text[i].color = active ? activeColor : inactiveColor;
                }
            }

            for (int i = 0; i < image.Length; i++)
            {
                if (image[i] != null) 
                {
                    image[i].color = active ? activeColor : inactiveColor;
                }
            }

            if(bg != null) 
            {
                bg.color = active ? bgactiveColor : bginactiveColor;
            }
        }
    }
}
