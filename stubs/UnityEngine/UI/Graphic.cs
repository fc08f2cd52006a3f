// Stand-in for UnityEngine.UI: Graphic builds its mesh through OnPopulateMesh when dirty and answers raycasts against its rect.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public abstract class Graphic : UIBehaviour
    {
        protected static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private bool m_RaycastTarget = true;

        private CanvasRenderer m_CanvasRenderer;
        private bool m_VertsDirty = true;
        private bool m_MaterialDirty = true;
        private readonly VertexHelper m_VertexHelper = new VertexHelper();


        protected static Texture2D s_WhiteTexture { get { return Texture2D.whiteTexture; } }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color.Equals(value))
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material defaultMaterial { get { return s_DefaultUI; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Material materialForRendering { get { return material; } }

        public virtual Texture mainTexture { get { return s_WhiteTexture; } }

        // UI elements live on a RectTransform; a plain Transform is swapped for one on first use.
        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                if (rt == null && gameObject != null)
                {
                    rt = gameObject.AddComponent<RectTransform>();
                }
                return rt;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null && gameObject != null)
                    {
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                    }
                }
                return m_CanvasRenderer;
            }
        }

        // The built mesh, up to date with the last rebuild.
        public VertexHelper mesh
        {
            get
            {
                if (m_VertsDirty)
                {
                    Rebuild(CanvasUpdate.PreRender);
                }
                return m_VertexHelper;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Empty here; Unity's Graphic marks the layout for rebuild and raises its layout-dirty
        /// callback.
        /// </summary>
        public virtual void SetLayoutDirty()
        {
        }

        /// <summary>
        /// Only a flag here and no canvas rebuild is queued, so the mesh updates only when mesh is
        /// read or Rebuild(PreRender) is called; Unity registers the graphic for the next canvas
        /// rebuild.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
        }

        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetVerticesDirty();
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender)
            {
                return;
            }
            if (m_VertsDirty)
            {
                UpdateGeometry();
                m_VertsDirty = false;
            }
            if (m_MaterialDirty)
            {
                UpdateMaterial();
                m_MaterialDirty = false;
            }
        }

        protected virtual void UpdateGeometry()
        {
            OnPopulateMesh(m_VertexHelper);
            foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
            {
                if (!(modifier is Behaviour b) || b.enabled)
                {
                    modifier.ModifyMesh(m_VertexHelper);
                }
            }
            canvasRenderer.SetVertexCount(m_VertexHelper.currentVertCount);
        }

        protected virtual void UpdateMaterial()
        {
            canvasRenderer.SetMaterial(materialForRendering, mainTexture);
        }

        // The default mesh: one quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), color, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), color, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), color, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), color, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // A screen point hits when it lies in the rect and no CanvasGroup above blocks raycasts or filter refuses it.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            CanvasGroup.Evaluate(transform, out bool _, out bool blocks, out float _);
            if (!blocks)
            {
                return false;
            }
            // Only filters on this object are asked and the rect test is done here; Unity's
            // Graphic.Raycast walks up through the parents for filters and leaves the rect test to
            // GraphicRaycaster.
            foreach (ICanvasRaycastFilter filter in GetComponents<ICanvasRaycastFilter>())
            {
                if (!(filter is Behaviour b) || b.enabled)
                {
                    if (!filter.IsRaycastLocationValid(sp, eventCamera))
                    {
                        return false;
                    }
                }
            }
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        /// <summary>
        /// Sets the colour at once and ignores duration, ignoreTimeScale and useAlpha, where Unity
        /// tweens the renderer colour over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            canvasRenderer.SetColor(targetColor);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
