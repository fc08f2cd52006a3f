// Stand-in for the Unity engine: a texture the GPU renders into (size only; nothing is rendered).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public int depth;

        public RenderTexture(int width, int height, int depth)
        {
            textureWidth = width;
            textureHeight = height;
            this.depth = depth;
        }

        /// <summary>Frees the GPU memory in the engine: here it only marks the texture as not created.</summary>
        public void Release()
        {
            created = false;
        }

        private bool created;
    }
}
