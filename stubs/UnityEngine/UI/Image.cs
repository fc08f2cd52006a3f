// Stand-in for UnityEngine.UI: Image and RawImage hold what they show; the mesh is a quad, cut to the fill amount when filled.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ICanvasRaycastFilter
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        [SerializeField] private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;

        public FillMethod fillMethod = FillMethod.Radial360;
        public int fillOrigin;
        public float alphaHitTestMinimumThreshold;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; SetAllDirty(); }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_FillAmount)
                {
                    return;
                }
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                Sprite s = overrideSprite;
                if (s == null)
                {
                    return m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : s_WhiteTexture;
                }
                return s.texture;
            }
        }

        /// <summary>
        /// Tests the colour's alpha, not the sprite's alpha under the point as Unity does, so the
        /// whole rect passes or fails together.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            return alphaHitTestMinimumThreshold <= 0f || color.a >= alphaHitTestMinimumThreshold;
        }

        /// <summary>
        /// Sliced, tiled and radial types all give a plain quad here, empty only at zero fill, with
        /// UVs from 0 to 1 rather than the sprite's rect.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            float xMin = r.xMin, xMax = r.xMax, yMin = r.yMin, yMax = r.yMax;
            if (m_Type == Type.Filled && fillMethod == FillMethod.Horizontal)
            {
                if (fillOrigin == 1) xMin = xMax - r.width * m_FillAmount; else xMax = xMin + r.width * m_FillAmount;
            }
            else if (m_Type == Type.Filled && fillMethod == FillMethod.Vertical)
            {
                if (fillOrigin == 1) yMin = yMax - r.height * m_FillAmount; else yMax = yMin + r.height * m_FillAmount;
            }
            vh.Clear();
            if (m_Type == Type.Filled && m_FillAmount <= 0f)
            {
                return;
            }
            vh.AddVert(new Vector3(xMin, yMin, 0f), color, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(xMin, yMax, 0f), color, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(xMax, yMax, 0f), color, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(xMax, yMin, 0f), color, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                {
                    return;
                }
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public override Texture mainTexture { get { return m_Texture != null ? m_Texture : s_WhiteTexture; } }
    }
}
