/*
 * Checks every frame and shows the panel while the window is narrower than 800 or shorter than
 * 600, hiding it once both dimensions fit; for example, 1024 by 500 shows it.
 */
using JalveVio.Core.UI;
using UnityEngine;

public class ResolutionPanelSpawner : BaseMenuSpawner
{
    const int MIN_RES_X = 800;
    const int MIN_RES_Y = 600;

    public void Update()
    {
        if (Screen.height < MIN_RES_Y || Screen.width < MIN_RES_X)
        {
            if (!IsShown)
            {
                Show();
            }
        }
        else if (IsShown)
        {
            Hide();
        }
    }
}
