/*
 * Creates one ProceduralSubbeatCell per subbeat container by cloning a template cell; cell 0
 * starts in the active color.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.CoreAnimation;
using DG.Tweening;

namespace Ixdevia.Builder
{
    public class Menu_ProceduralSubbeats : BaseMenuBuilder
    {
        [SerializeField]
        private ProceduralSubbeatCell cellTemplace;

        public void Configure (InstructionStep_ProceduralSubbeats step) 
        {
            // The template is activated before cloning so the clones start active, then
            // deactivated so only the copies show.
            cellTemplace.gameObject.SetActive (true);
            for (int i = 0; i < step.subBeatContainers.Count; i++)
            {
                GameObject cell = Instantiate (cellTemplace.gameObject, cellTemplace.transform.parent);
                cell.GetComponent<ProceduralSubbeatCell>().Configure(i, step, i==0);
            }

            cellTemplace.gameObject.SetActive (false);
        }
    }
}
