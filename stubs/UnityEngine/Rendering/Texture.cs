// Stand-in for the Unity engine: base of the textures (size and sampling settings).
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        protected int textureWidth;
        protected int textureHeight;

        public virtual int width
        {
            get { return textureWidth; }
            set { textureWidth = value; }
        }

        public virtual int height
        {
            get { return textureHeight; }
            set { textureHeight = value; }
        }
        public FilterMode filterMode = FilterMode.Bilinear;
    }
}
