using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Status light: the light takes the colour of the current status, fading to it unless told
    /// not to, and a ping flashes a colour over it and fades out. Subclasses say where the status
    /// comes from in Refresh.
    /// </summary>
    public class StatusIndicator : MonoBehaviour
    {
        [SerializeField] protected Image lightImage;
        [SerializeField] protected Image pingImage;

        [SerializeField] protected Color redColor = new Color(0.91f, 0.27f, 0.27f);
        [SerializeField] protected Color yellowColor = new Color(0.96f, 0.78f, 0.26f);
        [SerializeField] protected Color greenColor = new Color(0.33f, 0.82f, 0.42f);
        [SerializeField] protected Color purpleColor = new Color(0.62f, 0.42f, 0.93f);

        [SerializeField] protected float tweenTime = 0.25f;
        [SerializeField] protected float pingTime = 0.6f;

        public StatusIndicatiorColor CurrentStatus { get; private set; }

        private Tween statusTween;
        private Tween pingTween;

        public Color GetColor(StatusIndicatiorColor status)
        {
            switch (status)
            {
                case StatusIndicatiorColor.Yellow:
                    return yellowColor;
                case StatusIndicatiorColor.Green:
                    return greenColor;
                case StatusIndicatiorColor.Purple:
                    return purpleColor;
                default:
                    return redColor;
            }
        }

        public void UpdateStatus(StatusIndicatiorColor status, bool animated = true)
        {
            CurrentStatus = status;
            KillTween(ref statusTween);
            if (lightImage == null)
            {
                return;
            }

            if (animated)
            {
                statusTween = lightImage.DOColor(GetColor(status), tweenTime).SetEase(Ease.OutQuad);
            }
            else
            {
                lightImage.color = GetColor(status);
            }
        }

        public void UpdateStatusNonAnimated(StatusIndicatiorColor status)
        {
            UpdateStatus(status, false);
        }

        /// <summary>
        /// Starts the flash from full colour each time, so quick pings keep it lit.
        /// </summary>
        public void ShowPing(StatusIndicatiorColor status)
        {
            KillTween(ref pingTween);
            if (pingImage == null)
            {
                return;
            }

            Color color = GetColor(status);
            pingImage.color = color;
            color.a = 0f;
            pingTween = pingImage.DOColor(color, pingTime).SetEase(Ease.OutQuad);
        }

        /// <summary>
        /// Reads the status again from its source; the base indicator has none.
        /// </summary>
        public virtual void Refresh()
        {
        }

        private static void KillTween(ref Tween tween)
        {
            if (tween != null)
            {
                tween.Kill();
                tween = null;
            }
        }
    }
}
