/*
 * A single subbeat indicator cell: clicking it jumps its step to this cell's subbeat, and each
 * beat pause recolors the cell to show whether it is the one at the step's desired subbeat.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Ixdevia.Builder
{
    public class ProceduralSubbeatCell : MonoBehaviour
    {
        [SerializeField]
        private Image cellImage;
        [SerializeField]
        private Color activeColor;
        [SerializeField]
        private Color inactiveColor;

        InstructionStep_ProceduralSubbeats step;
        int index;

        public void Configure(int index, InstructionStep_ProceduralSubbeats step, bool startActive)
        {
            this.index = index;
            this.step = step;
            cellImage.color = startActive ? activeColor : inactiveColor;
            Event_BeatPause.onEventFired += OnPause;
        }

        public void OnDestroy()
        {
            Event_BeatPause.onEventFired -= OnPause;
        }

        private void OnPause(Event_BeatPauseArguments args)
        {
            // The desired subbeat is floored, so any value from 2 up to just below 3 lights cell 2
            // and dims the rest.
            SetActive(Mathf.FloorToInt(step.desiredSubbeat) == index);
        }

        public void HandleClick()
        {
            step.GoToSubBeat(index);
        }

        private void SetActive(bool active)
        {
            // Skips the 0.3-second tween when the color already equals the target.
            if(cellImage.color != (active ? activeColor : inactiveColor))
            {
                cellImage.DOColor(active ? activeColor : inactiveColor, 0.3f);
            }
        }
    }
}
