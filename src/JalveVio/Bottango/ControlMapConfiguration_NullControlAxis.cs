/*
 * Holds a control map so that Bind can ask ControlSchemeManager to rebind its input; Configure
 * must run first.
 */
using UnityEngine;

namespace JalveVio.Bottango
{
    public class ControlMapConfiguration_NullControlAxis : MonoBehaviour
    {
        ILiveControlMap subMap;
        public void Configure(ILiveControlMap subMap)
        {
            this.subMap = subMap;
        }

        public void Bind()
        { 
            ControlSchemeManager.Instance.RebindInputOnMapAndBindingIndex(subMap);
        }

    }
}
