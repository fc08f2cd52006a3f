// Stand-in for UnityEngine.UI: Dropdown, the legacy dropdown, which the program only tells apart from other selectables.
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
    }
}
