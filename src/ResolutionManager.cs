/*
 * On first launch, while the "init_res_set" preference is unset, the window is set to the
 * monitor's full width and 90% of its height, in windowed mode. The key is then stored so this
 * happens only once. On small screens nothing is stored, so the check repeats on every launch.
 */
using UnityEngine;

public class ResolutionManager : MonoBehaviour {

    const int MIN_RES_X = 1200;
    const int MIN_RES_Y = 800;
    
    bool ignoreEverything = false;

    void Start()
    {
        if (!PlayerPrefsHelper.GetSingleIntForKey("init_res_set").HasValue)
        {
            int height = Screen.currentResolution.height;
            // For example, a 1080-high monitor gives 972, which clears the 800 minimum.
            height = Mathf.RoundToInt(height * 0.9f);
            if(height <= MIN_RES_Y || Screen.currentResolution.width <= MIN_RES_X)
            {
                ignoreEverything = true;
            }
            else
            {
                ignoreEverything = false;
            }

            if (ignoreEverything)
            {
                return;
            }

            Screen.SetResolution(Screen.currentResolution.width, height, false);
            PlayerPrefsHelper.SetSingleIntForKey("init_res_set", 1);
        }
    }

    void Update () {

	}

    /// <summary>
    /// These context menu entries clear the stored key so the resize runs again on the next Start.
    /// </summary>
    [ContextMenu("Reset ResSet")]
    public void ResetResSet()
    {
        PlayerPrefsHelper.ResetKey("init_res_set");
    }

    [ContextMenu("Reset All")]
    public void ResetAll()
    {
        PlayerPrefsHelper.ResetAll();
    }
}
