/*
 * Event carrying a BaseMenuSpawner and a float desiredSize, both set once in the constructor and
 * read through get-only properties.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_TabContentFillSpawned : BaseEvent
    {
        public BaseMenuSpawner spawnedMenu { get; }
        public float desiredSize { get; }

        public UIEvent_TabContentFillSpawned(BaseMenuSpawner spawnedMenu, float desiredSize)
        {
            this.spawnedMenu = spawnedMenu;
            this.desiredSize = desiredSize;
        }
    }
}
