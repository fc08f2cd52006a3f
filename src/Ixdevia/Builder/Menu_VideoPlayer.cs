/*
 * Shows a scrubbable video step by pointing a RawImage at the target texture of that step's video
 * player.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixdevia.Builder
{
    public class Menu_VideoPlayer : BaseMenuBuilder
    {
        [SerializeField]
        private RawImage imageTexture;

        public void Configure(InstructionStep_ScrubbableVideo step)
        {
            imageTexture.texture = step.videoPlayer.targetTexture;
        }
    }
}
