/*
 * A toggle that tweens its Image color to the active or inactive color over 0.25 seconds, and that
 * passes each click to its ToolGroup, which decides what the click does.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalveVio.Bottango.UI
{
    [RequireComponent(typeof(Image))]
    public class ToolGroupToggle : MonoBehaviour
    {
        public Color activeColor;
        public Color inactiveColor;
        public ToolGroup toolGroup;
        Image toggleImage;

        void Awake()
        {
            toggleImage = GetComponent<Image>();
        }

        public void SetActive(bool active)
        {            
            toggleImage.DOColor(active ? activeColor : inactiveColor, 0.25f).SetEase(Ease.OutQuad);            
        }

        public void HandleClick()
        {
            toolGroup.HandleToggleClick(this);
        }
    }
}
