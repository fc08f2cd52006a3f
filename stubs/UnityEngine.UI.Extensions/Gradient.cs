// Stand-in for the UI Extensions package: Gradient blends the vertex colours of its Graphic from Vertex1 to Vertex2.
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public enum GradientDir { Vertical = 0, Horizontal = 1, DiagonalLeftToRight = 2, DiagonalRightToLeft = 3 }

    public class Gradient : BaseMeshEffect
    {
        [SerializeField] private Color m_Vertex1 = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private Color m_Vertex2 = new Color(0f, 0f, 0f, 1f);

        public GradientDir gradientDir = GradientDir.Vertical;
        public bool overwriteAllColor;

        public Color Vertex1
        {
            get { return m_Vertex1; }
            set { m_Vertex1 = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public Color Vertex2
        {
            get { return m_Vertex2; }
            set { m_Vertex2 = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        // Vertical runs from Vertex1 at the top to Vertex2 at the bottom; horizontal from Vertex1 at the left to Vertex2 at the right.
        public override void ModifyMesh(VertexHelper vh)
        {
            int count = vh.currentVertCount;
            if (!IsActive() || count == 0)
            {
                return;
            }
            UIVertex v = default(UIVertex);
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                minX = Mathf.Min(minX, v.position.x);
                maxX = Mathf.Max(maxX, v.position.x);
                minY = Mathf.Min(minY, v.position.y);
                maxY = Mathf.Max(maxY, v.position.y);
            }
            float w = maxX - minX, h = maxY - minY;
            for (int i = 0; i < count; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                float tx = w > 0f ? (v.position.x - minX) / w : 0f;
                float ty = h > 0f ? (maxY - v.position.y) / h : 0f;
                float t;
                switch (gradientDir)
                {
                    case GradientDir.Horizontal: t = tx; break;
                    case GradientDir.DiagonalLeftToRight: t = (tx + ty) * 0.5f; break;
                    case GradientDir.DiagonalRightToLeft: t = (1f - tx + ty) * 0.5f; break;
                    default: t = ty; break;
                }
                Color c = Color.Lerp(m_Vertex1, m_Vertex2, t);
                if (!overwriteAllColor)
                {
                    Color original = v.color;
                    c = new Color(c.r * original.r, c.g * original.g, c.b * original.b, c.a * original.a);
                }
                v.color = c;
                vh.SetUIVertex(v, i);
            }
        }
    }
}
