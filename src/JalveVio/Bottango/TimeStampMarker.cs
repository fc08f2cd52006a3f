/*
 * Sizes one timeline label: Configure sets its text, if a text component is assigned, and its
 * LayoutElement preferred width, which a layout group reads; UpdateSize changes only the width.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro; 

namespace JalveVio.Bottango
{
    namespace UI
    {
        public class TimeStampMarker : MonoBehaviour
        {
            [SerializeField] private LayoutElement layoutElement;
            [SerializeField] private TextMeshProUGUI timeText; 

            public void Configure(string time, float targetSize)
            {
                if (timeText != null)
                {
                    timeText.text = time;
                }
                layoutElement.preferredWidth = targetSize;
            }

            public void UpdateSize(float targetSize)
            {
                layoutElement.preferredWidth = targetSize;
            }
        }
    }
}
