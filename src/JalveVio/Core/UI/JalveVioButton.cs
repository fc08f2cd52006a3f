using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Button that callers enable or disable through desiredInteractableState; a disabled button
    /// takes no clicks and dims its tinted graphics.
    /// </summary>
    public class JalveVioButton : Button
    {
        [SerializeField] private List<Graphic> tintedGraphics = new List<Graphic>();
        [SerializeField] private float disabledAlpha = 0.4f;

        private bool desiredState = true;

        public bool desiredInteractableState
        {
            get { return desiredState; }
            set
            {
                desiredState = value;
                interactable = value;
                foreach (Graphic graphic in tintedGraphics)
                {
                    if (graphic != null)
                    {
                        Color color = graphic.color;
                        color.a = value ? 1f : disabledAlpha;
                        graphic.color = color;
                    }
                }
            }
        }
    }
}
