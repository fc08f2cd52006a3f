// Stand-in for UnityEngine.RectOffset: the four edge offsets used as layout padding.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }
    }
}
