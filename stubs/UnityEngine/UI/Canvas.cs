// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer: they hold their values; CanvasGroups decide what is interactable and hit by rays.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = value;
                // A screen-space root canvas is scaled so its rect in units times the factor covers the screen.
                if (isRootCanvas && renderMode != RenderMode.WorldSpace && transform != null)
                {
                    transform.localScale = new Vector3(value, value, value);
                }
            }
        }

        public bool isRootCanvas
        {
            get { return transform == null || transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        // The groups from this object up to the first one that ignores its parents, as Selectables and raycasts see them.
        internal static void Evaluate(Transform start, out bool interactable, out bool blocksRaycasts, out float alpha)
        {
            interactable = true;
            blocksRaycasts = true;
            alpha = 1f;
            List<CanvasGroup> groups = new List<CanvasGroup>();
            for (Transform t = start; t != null; t = t.parent)
            {
                groups.Clear();
                t.GetComponents(groups);
                bool stop = false;
                foreach (CanvasGroup g in groups)
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    interactable &= g.interactable;
                    blocksRaycasts &= g.blocksRaycasts;
                    alpha *= g.alpha;
                    stop |= g.ignoreParentGroups;
                }
                if (stop)
                {
                    break;
                }
            }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = new Color(1f, 1f, 1f, 1f);

        public Material material { get; private set; }
        public Texture texture { get; private set; }
        public int vertexCount { get; private set; }

        public void SetColor(Color color) { m_Color = color; }
        public void SetMaterial(Material m, Texture t) { material = m; texture = t; }
        public void SetVertexCount(int count) { vertexCount = count; }
    }
}
