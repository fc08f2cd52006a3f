// Stand-in for UnityEngine.UI: CanvasScaler passes its scale factor on to the Canvas; GraphicRaycaster finds the Graphics of its canvas under a screen point.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                // Here the factor reaches the Canvas as soon as it is set, in any scale mode;
                // Unity's CanvasScaler applies it from its own update according to its scale mode.
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Canvas canvas = GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.scaleFactor = m_ScaleFactor;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            scaleFactor = m_ScaleFactor;
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }
                // A world-space canvas with no world camera gives null here, where Unity falls
                // back to Camera.main.
                return canvas.worldCamera;
            }
        }

        // Every raycast-target Graphic under this canvas that contains the point; later in the hierarchy is drawn on top.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            Camera cam = eventCamera;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.Raycast(eventData.position, cam))
                {
                    continue;
                }
                // Hits are appended in hierarchy order with i as depth; Unity also sorts them by
                // drawing depth and drops those behind the camera or blocking objects.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = 0f,
                    index = resultAppendList.Count,
                    depth = i,
                    sortingOrder = canvas != null ? canvas.sortingOrder : 0,
                    screenPosition = eventData.position,
                });
            }
        }
    }
}
