// Stand-in for Runtime Transform Gizmos: scene queries (is the pointer over UI).
using UnityEngine.EventSystems;

namespace RTG
{
    public class RTScene : MonoSingleton<RTScene>
    {
        public bool IsAnyUIElementHovered(bool checkForCanvasOnly = false)
        {
            EventSystem eventSystem = EventSystem.current;
            return eventSystem != null && eventSystem.IsPointerOverGameObject();
        }
    }
}
