// Stand-in for the Unity engine: base of the renderers, holding their materials (draws nothing).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        [System.NonSerialized]
        private bool ownsInstances;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { sharedMaterials = new Material[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set
            {
                shared = value != null ? (Material[])value.Clone() : new Material[0];
                ownsInstances = false;
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use like the engine does.</summary>
        public Material material
        {
            get
            {
                MakeInstances();
                return shared.Length > 0 ? shared[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                MakeInstances();
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }

        private void MakeInstances()
        {
            if (ownsInstances)
            {
                return;
            }
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null)
                {
                    // The copy keeps the source material's name, unlike Unity, whose instanced
                    // materials get " (Instance)" added to their name.
                    shared[i] = new Material(shared[i]);
                }
            }
            ownsInstances = true;
        }
    }
}
